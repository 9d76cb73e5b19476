/*
 * On the player's first entry into this trigger, shows the assigned object for one second and then
 * hides it. hasTriggered stops it from ever repeating.
 */
using System.Collections;
using Audio;
using OS._3D.Player;
using OS.ScreenSaver.Maze.Player;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class MazeMonsterVolumeTrigger : MonoBehaviour
    {
        [SerializeField] GameObject interactableGO;
        
        private bool hasTriggered;

        private void Awake()
        {
            hasTriggered = false;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!hasTriggered && other.gameObject.TryGetComponent<MazePlayerController>(out MazePlayerController playerController))
            {
                hasTriggered = true;
                StartCoroutine(TriggerInteractableCoroutine());
            }
        }

        private IEnumerator TriggerInteractableCoroutine()
        {
            interactableGO.SetActive(true);
            // WaitForSeconds uses scaled time, so a lower Time.timeScale makes the object stay
            // visible longer.
            yield return new WaitForSeconds(1);
            interactableGO.SetActive(false);
        }
    }
}
