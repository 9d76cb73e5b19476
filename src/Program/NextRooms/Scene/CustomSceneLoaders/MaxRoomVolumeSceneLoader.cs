/*
 * Guards the exit volume of Max's room. The player may leave only once the Max computer
 * interactable's saved state is "<computer id>_printedFile", and until then they are walked back
 * into the room. A trigger is honoured only after the component has been enabled for one physics
 * step and while player movement is enabled. The exit path raises a scene-load event and walks the
 * player out. The blocked path locks movement and interaction checks and shows a one-line "cannot
 * leave" dialogue with a single OK option. It plays a not-allowed sound and walks the player back
 * to the enter point. Choosing OK runs EnablePlayerControls, which returns control to the player.
 */
using Audio;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Models.NextRooms;
using OS;
using Program.NextRooms.Player;
using Progress.SaveData;
using UnityEngine;

namespace Program.NextRooms.Scene.CustomSceneLoaders
{
    public class MaxRoomVolumeSceneLoader : MonoBehaviour
    {
        
        /// <summary>
        /// Localization key used as both the dialogue ID and its only line when the player is
        /// turned back.
        /// </summary>
        [SerializeField] private string cannotExitDialogueId = "MaxRoom_CannotLeave";
        [SerializeField] private DEScene sceneToGo;
        [SerializeField] private string desiredSpawnPoint;
        [SerializeField] private Transform nextRoomExitPoint;
        [SerializeField] private Transform nextRoomEnterPoint;
        [SerializeField] private PlayerMovementController playerMovementController;
        [SerializeField] private PlayerInteractionController interactionController;
        [SerializeField] private NextRoomVolumeIndicator volumeIndicator;
        /// <summary>
        /// Its saved state decides whether the room can be left; for example the state must equal
        /// "XMaxIntro_maxComputer_printedFile" with the default ID.
        /// </summary>
        [SerializeField] private string maxComputerInteractableId = "XMaxIntro_maxComputer";
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        [SerializeField] private string maxCorkboardInteractableId = "XMaxIntro_corkBoard";

        /// <summary>
        /// Stays false from enable until the first fixed update has passed, so a collider the
        /// player is already overlapping on enable (for example right after a teleport) is ignored.
        /// </summary>
        private bool isReady = false;
        
        private string okDialogueOption = "Generic_Ok_Option";

        private void OnEnable()
        {
            isReady = false;
            StartCoroutine(BecomeReady());
        }

        private void OnDisable()
        {
            isReady = false;
        }

        private System.Collections.IEnumerator BecomeReady()
        {
            // Waiting one physics step lets any trigger caused by the enable itself fire while
            // isReady is still false.
            yield return new WaitForFixedUpdate();
            isReady = true;
        }

        private async void OnTriggerEnter(Collider other)
        {
            if (!isReady)
            {
                // Ignore all triggers until we are properly enabled to mask against teleports
                return;
            }

            // The allowed state is built from the computer ID plus "_printedFile".
            string printedFileState = maxComputerInteractableId + "_printedFile";
            if (NextRoomsPersistenceRepository.Instance.GetInteractableState(maxComputerInteractableId) == printedFileState)
            {
                // Both branches act only while movement is enabled, so a trigger that arrives
                // while movement is already off does nothing.
                if (playerMovementController.IsMovementEnabled())
                {
                    await ExitRoom();
                }
            }
            else
            {
                if (playerMovementController.IsMovementEnabled())
                {
                    await EnterRoom(nextRoomEnterPoint);
                }
            }
        }

        private async UniTask ExitRoom()
        {
            // The scene load event is raised before the walk out, so the move runs alongside the
            // load.
            DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("NextRoomVolumeSceneLoader", sceneToGo, desiredSpawnPoint);
            
            await playerMovementController.MoveToLocation(nextRoomExitPoint.position).ToUniTask(PlayerLoopTiming.Update);
            
            // Runs only after the move finishes, removing the exit hint once the player has left
            // the volume.
            volumeIndicator.HideIndicator();
        }
        
        private async UniTask EnterRoom(Transform endPoint)
        {
            // Manual movement and interaction checks stay off until the OK option runs
            // EnablePlayerControls.
            playerMovementController.DisablePlayerManualMovement();
            interactionController.DeactivateCheckForInteractions();

            SendOKDialogueToNextRooms(cannotExitDialogueId);

            AudioController.PlayOneShot(FMODEvents.Instance.nr_NotAllowed, 0.1f);

            await playerMovementController.MoveToLocation(endPoint.position).ToUniTask(PlayerLoopTiming.Update);

            // Waits for the walk back to end before the player is turned to face the enter point's
            // rotation.
            await playerMovementController.RotateTowardsQuaternionSmooth(endPoint.rotation, 5f, 0.1f);
        }
        
        private void SendOKDialogueToNextRooms(string locKey)
        {
            // A one-line dialogue whose single option is the OK key.
            DENextRoomsDialogue dialogue = new DENextRoomsDialogue
            {
                dialogueId = locKey,
                dialogueLocKeys = new[] { locKey },
                options = new[] { okDialogueOption }
            };
            // The OK option's target dialogue; its actionBinding carries the same key and is
            // paired with EnablePlayerControls in the map below.
            DENextRoomsDialogue returnDialogue = new DENextRoomsDialogue
            {
                dialogueId = okDialogueOption,
                dialogueLocKeys = new[] { okDialogueOption },
                actionBinding = okDialogueOption,
            };
            var dialogueActions = new System.Collections.Generic.Dictionary<DENextRoomsDialogue, System.Action>
            {
                { returnDialogue, EnablePlayerControls }
            };
            DEMallEvent.Sender.SendConversationEvent(dialogue, dialogueActions);
        }

        private void EnablePlayerControls()
        {
            playerMovementController.EnablePlayerManualMovement();
            interactionController.ActivateCheckForInteractions();
            // Ends the conversation after control is restored, closing the dialogue opened in
            // SendOKDialogueToNextRooms.
            DEMallEvent.Sender.SendEndConversationEvent();
        }
    }
}
