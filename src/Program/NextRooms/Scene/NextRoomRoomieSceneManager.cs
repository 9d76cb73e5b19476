/*
 * Plays the entry sequence for a roomie room. On start it hides the exit volume, then runs a
 * coroutine that freezes the player and walks them to the spawn point. Once they arrive the roomie
 * waves and the exit volume is turned back on. After a short pause the player gets control again.
 */
using System.Collections;
using System.Collections.Generic;
using Program.NextRooms.Player;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Program.NextRooms.Scene
{
    public class NextRoomRoomieSceneManager : MonoBehaviour
    {
        [SerializeField] private DENextRoomSection nextRoomSection;
        [SerializeField] private Transform nextRoomSpawningPoint;
        [SerializeField] private GameObject exitRoomVolume;
        [SerializeField] private string defaultCameraId;
        [SerializeField] private NextRoomsCharacterAnimationController roomieAnimationController;
        [SerializeField] private PlayerMovementController playerMovementController;
        [SerializeField] private GameObject playerRef;
        [OdinSerialize] private Dictionary<string, Transform> spawningPoints;
        [SerializeField] private string defaultSpawnPoint;

        [SerializeField] private string backgroundTrackName = "NextRooms_Test";

        private Program.NextRooms.CameraZones.CameraZoneManager cameraZoneManager;

        private void Start()
        {
            // Hidden first so the walk in from the doorway cannot trigger the exit before the
            // player reaches the spawn point.
            exitRoomVolume?.SetActive(false);

            DEInterruptableCoroutine.RunCoroutine(EnterRoom());
        }

        private IEnumerator EnterRoom()
        {
            playerMovementController.DisablePlayerManualMovement();

            yield return new WaitForSeconds(1);

            // Yielding on the move makes the rest of the sequence wait until the player has
            // reached the spawn point.
            yield return playerMovementController.MoveToLocation(nextRoomSpawningPoint.position, true);

            roomieAnimationController?.PlayAnimation(DENextRoomsPlayerAnimation.Wave);

            // The exit comes back only after the player is inside, and control follows one second
            // later.
            exitRoomVolume?.SetActive(true);
            yield return new WaitForSeconds(1);

            playerMovementController.EnablePlayerManualMovement();
        }
    }
}
