/*
 * Acts as a trigger volume that, once the player enters it with movement enabled, starts a scene
 * change. It locks the mall window against minimize and close, shows a loading cursor, disables
 * manual movement, sends the scene-loaded event and walks the player to an exit point. Entries are
 * ignored until one physics step has passed after the volume is enabled.
 */
using System.Collections;
using DG.Tweening;
using Event.NextRooms;
using OS;
using Program.NextRooms.Player;
using Program.NextRooms.Scene;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.General
{
    public class NextRoomVolumeSceneLoader : MonoBehaviour
    {
        [SerializeField] private DEScene sceneToGo;
        [SerializeField] private string desiredSpawnPoint;
        [SerializeField] private Transform nextRoomExitPoint;
        [SerializeField] private PlayerMovementController playerMovementController;
        [SerializeField] private NextRoomVolumeIndicator volumeIndicator;
        
        /// <summary>
        /// Reset on every enable and disable, so each activation waits for its own physics step
        /// again.
        /// </summary>
        private bool isReady = false;
        
        private void OnEnable()
        {
            isReady = false;
            StartCoroutine(BecomeReady());
        }

        private void OnDisable()
        {
            isReady = false;
        }

        /// <summary>
        /// Waits one fixed update, so trigger entries from the step in which the volume was enabled
        /// don't count.
        /// </summary>
        private IEnumerator BecomeReady()
        {
            yield return new WaitForFixedUpdate();
            isReady = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Checking movement lets a player who is already walking out under script control,
            // with manual movement off, enter without starting the exit twice.
            if (isReady && playerMovementController.IsMovementEnabled())
            {
                DEInterruptableCoroutine.RunCoroutine(ExitRoom());
            }
        }

        /// <summary>
        /// The window is locked before the scene event is sent, so it can't be minimized or closed
        /// during the move. The player then walks to the exit point, and the indicator is hidden
        /// only after that walk finishes.
        /// </summary>
        private IEnumerator ExitRoom()
        {
            var nextRoomsWindow = Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            nextRoomsWindow.SetCanMinimizeWindow(false);
            nextRoomsWindow.SetCanCloseWindow(false);
            DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Loading);
            
            playerMovementController.DisablePlayerManualMovement();
            
            DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("NextRoomVolumeSceneLoader", sceneToGo, desiredSpawnPoint, false);
            
            yield return playerMovementController.MoveToLocation(nextRoomExitPoint.position, true);

            if (volumeIndicator != null)
            {
                volumeIndicator.HideIndicator();
            }
        }
    }
}
