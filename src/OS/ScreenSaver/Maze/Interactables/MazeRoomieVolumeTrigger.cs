/*
 * Shows an interactable object for one second the first time the maze player's collider enters
 * this trigger volume.
 */
using OS.ScreenSaver.Maze.Player;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace OS.ScreenSaver.Maze.Interactables {

    public class MazeRoomieVolumeTrigger : MonoBehaviour {

        [SerializeField] private GameObject interactableGO;
        
        private bool hasTriggered;

        private void Awake() {
            this.hasTriggered = false;
        }

        private void OnTriggerEnter(Collider other) {
            // Colliders without a MazePlayerController are ignored, and after the first player
            // entry the flag stops any repeat for this object's lifetime.
            if (!this.hasTriggered && other.gameObject.TryGetComponent(out MazePlayerController mazeController)) {
                hasTriggered = true;
                StartCoroutine(this.TriggerInteractableCoroutine());
            }
        }

        private IEnumerator TriggerInteractableCoroutine() {
            interactableGO.SetActive(true);
            // The interactable is visible for one second and then hidden again.
            yield return new WaitForSeconds(1f);
            interactableGO.SetActive(false);
        }

    }
}
