/*
 * Keeps a collectible key bobbing and facing the player, and hands it over on contact. Start
 * launches an endless yoyo tween of bounceHeight. Update turns the key toward the referenced
 * player. The trigger gives the key, plays a sound at this position and destroys the object.
 */
using Audio;
using DG.Tweening;
using OS.ScreenSaver.Maze.Player;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class MazeKeyController : MonoBehaviour
    {
        [SerializeField] MazePlayerController playerController;
        [SerializeField] float bounceHeight = 0.5f;
        [SerializeField] float bounceDuration = 0.5f;

        private void Start()
        {
            transform.DOLocalMoveY(transform.localPosition.y + bounceHeight, bounceDuration)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        private void Update()
        {
            transform.LookAt(playerController.transform);
        }

        private void OnTriggerEnter(Collider other)
        {
            // This local playerController shadows the field and refers to whichever collider
            // entered.
            if (!other.TryGetComponent<MazePlayerController>(out MazePlayerController playerController)) { return; }
            playerController.TakeKey();
            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_mazeKeyTaken, transform);
            Destroy(gameObject);
        }
    }
}
