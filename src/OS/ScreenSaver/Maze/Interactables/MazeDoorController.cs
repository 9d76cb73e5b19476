/*
 * Drives the maze's exit door. Each frame it sets the animator's open amount from the player's
 * squared distance. The first time the player's movement controller enters the trigger, an async
 * exit sequence runs: it freezes the player, awaits closing all windows, clears the locked-in-maze
 * flag, deactivates and reloads the screen saver, stops the music and marks the maze puzzle
 * complete.
 */
using Audio;
using Cysharp.Threading.Tasks;
using OS.MusicManagement;
using OS.ScreenSaver.Maze.Player;
using Progress;
using Progress.SaveData;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class MazeDoorController : MonoBehaviour
    {
        [SerializeField] OS._3D.Player.MazeScreenSaverController mazeScreenSaverController;

        [SerializeField] float distanceToFullyOpen;
        [SerializeField] float distanceToFullyClose;

        [SerializeField] Animator animator;
        [SerializeField] Transform playerTransform;

        /// <summary>
        /// Set before the first await in HandleDoorTrigger, so repeated trigger entries during the
        /// async exit are ignored.
        /// </summary>
        private bool hasEnter;
        /// <summary>
        /// Hash is computed once and reused for every SetFloat call.
        /// </summary>
        private static readonly int OpenAmount = Animator.StringToHash("OpenAmount");

        private void Awake()
        {
            hasEnter = false;
        }

        private void Update()
        {
            // Squared distance avoids a square root and is compared directly against the two
            // serialized thresholds.
            float sqrDitanceToPlayer = (playerTransform.position - transform.position).sqrMagnitude;

            if (sqrDitanceToPlayer < distanceToFullyClose)
            {
                // InverseLerp maps distanceToFullyClose to 0 and distanceToFullyOpen to 1; e.g.
                // with thresholds 20 and 4, a squared distance of 12 gives 0.5.
                float openAmount = Mathf.Clamp01(Mathf.InverseLerp(distanceToFullyClose, distanceToFullyOpen, sqrDitanceToPlayer));
                
                animator.SetFloat(OpenAmount, openAmount);
            }
            else
            {
                animator.SetFloat(OpenAmount, 0);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!hasEnter && other.gameObject.TryGetComponent<MazePlayerMovementController>(out MazePlayerMovementController playerMovementController))
            {
                // Forget runs the UniTaskVoid from this Unity callback without awaiting it.
                HandleDoorTrigger(playerMovementController).Forget();
            }
        }

        private async UniTaskVoid HandleDoorTrigger(MazePlayerMovementController playerMovementController)
        {
            hasEnter = true;

            playerMovementController.SetPlayerCanMove(false);
            playerMovementController.SetPlayerCanRotate(false);

            // Awaited so all windows are closed before the screen saver is deactivated and
            // reloaded.
            await new DECloseAllWindowsAction().Execute();

            NextRoomsPersistenceRepository.Instance.SetPlayerLockedInScreenSaverMaze(false);
            ControlPanelController.Instance.DeActivateScreenSaver();
            
            await ControlPanelController.Instance.ReloadScreenSaver();

            MusicManager.Instance.StopPlayingCurrentTrack(false);
            
            DEPuzzle puzzle = ProgressController.Instance.GetPuzzle(Progress.Puzzles.DEPuzzleId.M_MazeScreenSaver);
            ProgressController.Instance.SelfCompletePuzzle(puzzle, false);
        }
    }
}
