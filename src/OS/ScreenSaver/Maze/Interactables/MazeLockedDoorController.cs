/*
 * Opens a locked door once, when a player holding the key enters its trigger, by firing the
 * animator's open trigger and playing the door sound here.
 */
using Audio;
using OS.ScreenSaver.Maze.Player;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class MazeLockedDoorController : MonoBehaviour
    {
        private Animator lockedDoorAnimator;
        
        private bool hasOpenedDoor;
        
        private static readonly int OpenDoor = Animator.StringToHash("OpenDoor");

        private void Awake()
        {
            TryGetComponent<Animator>(out lockedDoorAnimator);
            hasOpenedDoor = false;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!hasOpenedDoor && other.gameObject.TryGetComponent<MazePlayerController>(out MazePlayerController playerStateController) && playerStateController.HasKey())
            {
                // Set first so later entries neither retrigger the animation nor replay the sound.
                // A player without the key leaves the flag false and can come back later.
                hasOpenedDoor = true;
                
                lockedDoorAnimator.SetTrigger(OpenDoor);
                
                AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_OpenDoorMaze, transform);
            }
        }
    }
}
