using OS.ScreenSaver.Maze;
using OS.ScreenSaver.Maze.Player;
using Audio;
using UnityEngine;
using Utils;

namespace OS.ScreenSaver.Maze.Interactables {
    /// <summary>
    /// Basic Maze Pull Script. Rotates the player to look at the parent object (faster than turning manually), moves
    /// them to a position, then unlocks movement.
    /// </summary>
    public class PullTriggerController : MonoBehaviour {
        /// <summary>
        /// World-space target for the player; its position is read when the trigger fires.
        /// </summary>
        [SerializeField] private Transform pullPlayerPosition;
        [SerializeField] private MazePlayerController playerController;
        [SerializeField] private MazePlayerMovementController playerMovementController;

        /// <summary>
        /// Any collider entering fires the pull. The move coroutine runs on DECoroutineRunner, so
        /// it keeps going even if this object is disabled.
        /// </summary>
        private void OnTriggerEnter(Collider other) {
            // Stop the player from doing anything else
            playerMovementController.SetPlayerCanLookAround(false);
            // This component never re-enables these, so the player stays locked unless something
            // else restores them.
            playerMovementController.SetPlayerCanMove(false);
            playerMovementController.SetPlayerCanRotate(false);

            // Make sure the player body doesn't rotate as well
            playerMovementController.ResetHeadRotation();

            // Play a voice line to solidify the escape from the Maze
            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_ExitMaze, this.transform);

            // Start a coroutine to move the player through the player controller
            DECoroutineRunner.Instance.StartCoroutine(playerController.PullPlayerToPosition(pullPlayerPosition.position));
        }
    }
}
