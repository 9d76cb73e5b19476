/*
 * Runs the elevator ride between the two mall floors. UpdateElevatorLights sets a shader flag for
 * the travel direction from the scene the player came from. SetupElevator picks the other floor as
 * the destination and, on the first ride during the first floor outro puzzle, waits for a cutscene
 * to finish first. It then waits out the ride time and raises the scene-load event for the
 * destination.
 */
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using OS;
using Progress;
using Progress.Puzzles;
using Progress.Puzzles.Maximus.Introduction;
using Progress.SaveData;
using UnityEngine;

namespace Program.NextRooms.Scene
{
    public class ElevatorSceneController : MonoBehaviour
    {
        /// <summary>
        /// Ride length in seconds; set to 1 after the first-ride cutscene, and it stays 1 for the
        /// rest of this instance's life.
        /// </summary>
        private float timeWaitingInElevator = 4f;
        private static readonly int GoingDown = Shader.PropertyToID("_Going_Down");

        [SerializeField] private Renderer elevatorRenderer;

        public void UpdateElevatorLights(DEScene lastVisitedScene)
        {
            if (lastVisitedScene == DEScene.NextRoomsMallFirstFloor)
            {
                // Writing to sharedMaterial changes every renderer using that material, not just
                // this elevator; scenes other than the two floors leave the value untouched.
                elevatorRenderer.sharedMaterial.SetFloat(GoingDown, 0);
            }
            else if (lastVisitedScene == DEScene.NextRoomsMallSecondFloor)
            {
                elevatorRenderer.sharedMaterial.SetFloat(GoingDown, 1);
            }
        }

        public async UniTask SetupElevator(DEScene lastVisitedScene, string spawnPoint)
        {
            DEScene nextRoomScene;
            if (lastVisitedScene == DEScene.NextRoomsMallFirstFloor)
            {
                nextRoomScene = DEScene.NextRoomsMallSecondFloor;
            }
            else if (lastVisitedScene == DEScene.NextRoomsMallSecondFloor)
            {
                nextRoomScene = DEScene.NextRoomsMallFirstFloor;
                // Arriving on the first floor always uses the "Elevator" spawn point, whatever was
                // passed in; going up keeps the caller's spawnPoint.
                spawnPoint = "Elevator";
            }
            else
            {
                Debug.LogWarning(
                    $"[{nameof(ElevatorSceneController)}]: Invalid scene for elevator [{lastVisitedScene}] Defaulting to Mall Second Floor");
                nextRoomScene = DEScene.NextRoomsMallSecondFloor;
            }

            // Wait for cutscene to finish on first transition
            if (NextRoomsPersistenceRepository.Instance.HasWrittenElevatorGuppyEntry() == 0 &&
                ProgressController.Instance.IsPuzzleActive(DEPuzzleId.FirstFloorOutro))
            {
                // The notification is sent only if the active puzzle really is the first floor
                // outro type; the wait below happens either way.
                if (ProgressController.Instance.GetPuzzle(DEPuzzleId.FirstFloorOutro) is DEPuzzleMaxFirstFloorOutro
                    puzzle)
                {
                    puzzle.SendElevatorChronologNotification();
                }

                // Polled on every Update until the save data reports the elevator cutscene as
                // finished.
                await UniTask.WaitUntil(() =>
                        NextRoomsPersistenceRepository.Instance.HasFinishedChronologElevatorCutscene(),
                    PlayerLoopTiming.Update);
                timeWaitingInElevator = 1f;
            }

            // For example, a normal ride from the first floor waits 4 seconds and then loads the
            // second floor with the given spawn point.
            await WaitInElevator(nextRoomScene, spawnPoint).ToUniTask(PlayerLoopTiming.Update);
        }

        private System.Collections.IEnumerator WaitInElevator(DEScene nextRoomScene, string spawnPoint)
        {
            yield return new WaitForSeconds(timeWaitingInElevator);
            DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("Elevator", nextRoomScene, spawnPoint);
        }
    }
}
