/*
 * Controls the art store's inner door, which the player can open once; the unlock is stored in
 * persistent save data. On Initialize, a saved unlock jumps the door straight to its open pose.
 * Choosing OpenDoor saves the unlock, locks player and cutscene input, plays the door sound and
 * animation, and then shows a one-button notification. Only confirming that notification gives
 * control back, saves the notification flag and enables the exit volume.
 */
using System;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event.NextRooms;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.FirstFloor.ArtStore
{
    public class ArtStoreInsideDoorController : NextRoomsInteractable
    {
        /// <summary>
        /// Stays inactive until the player confirms the unlock notification.
        /// </summary>
        [SerializeField] private GameObject exitVolume;
        [SerializeField] private NextRoomsSceneController artShopSceneController;
        
        /// <summary> Specific Dialogues </summary>
        [SerializeField] private string insideDoorDialogueId = "InsideDoor_InitialDialogue";
        [SerializeField] private string artStoreDoorUnlocked = "Notification_ArtStore_Door_Unlocked";
        
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        private Animator insideDoorAnimator;
        
        /// <summary>
        /// Set in OpenArtStoreDoor and used later by the OK action. The OK path depends on the door
        /// having been opened first in the same session.
        /// </summary>
        private NextRoomWindowController nextRoomWindowController;

        /// <summary> Ok Dialogue </summary>
        private string okDialogueOption = "Generic_Ok_Option";
        
        protected override NextRoomsInteractableType InteractableType
        {
            get => NextRoomsInteractableType.Directional;
        }

        protected override NextRoomsInteractableAnimationType InteractableAnimationType
        {
            get => NextRoomsInteractableAnimationType.Interact;
        }

        protected override string InteractableID
        {
            get => "XArtStore_InsideDoor";
        }

        /// <summary>
        /// TryGetComponent leaves the animator null if none is attached. The Play call below relies
        /// on one being present.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            TryGetComponent(out insideDoorAnimator);
            
            // Check if the door has been unlocked
            if (Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetHasUnlockedArtStoreDoor())
            {
                // Normalized time 1 starts the OpenDoor state at its end, so a door unlocked
                // earlier shows as fully open with no animation.
                insideDoorAnimator.Play("OpenDoor", 0, 1);
            }
        }

        private void Start()
        {
            BindDialogueActions();
        }
        
        /// <summary>
        /// Runs once from Start. A second call would throw on duplicate keys.
        /// </summary>
        private void BindDialogueActions()
        {
            DENextRoomsDialogue openDoorDialogue = InteractableDialogues.GetDialogueById("OpenDoor");
            dialogueActions.Add(openDoorDialogue, OpenArtStoreDoor);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }
        
        /// <summary>
        /// The unlock is saved before the animation, so it persists even if the sequence is cut
        /// short. Player controls stay disabled until the notification's OK action turns them back
        /// on.
        /// </summary>
        private async void OpenArtStoreDoor()
        {
            Progress.SaveData.NextRoomsPersistenceRepository.Instance.SetHasUnlockedArtStoreDoor(true);
            var nextRoomsWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            nextRoomWindowController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
            nextRoomWindowController.DisableNextRoomPlayerControls();
            DEInput.InputController.Instance.SetCutsceneInput(true);

            // Open the door
            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_rollingMetalDoor, transform);
            // Awaits the OpenDoor trigger's animation, so cutscene input stays on for the whole
            // animation.
            await insideDoorAnimator.TriggerAndWaitForAnimation("OpenDoor");

            DEInput.InputController.Instance.SetCutsceneInput(false);
            SendOKDialogueToNextRooms(artStoreDoorUnlocked);
        }

        /// <summary>
        /// Builds the notification dialogue at runtime instead of looking it up. Its single option,
        /// the OK dialogue's id and its action binding all use okDialogueOption, and the OK
        /// dialogue is the only key in the action map sent with it.
        /// </summary>
        private void SendOKDialogueToNextRooms(string locKey)
        {
            var interactDialogue = new DENextRoomsDialogue
            {
                dialogueId = locKey,
                dialogueLocKeys = new[] { locKey },
                options = new[] { okDialogueOption }
            };

            var okDialogue = new DENextRoomsDialogue
            {
                dialogueId = okDialogueOption,
                dialogueLocKeys = new[] { okDialogueOption },
                actionBinding = okDialogueOption
            };

            // Confirming does the rest of the unlock, in this order: close the interaction, give
            // controls back, save that the notification was seen, and activate the exit volume.
            var okDialogueActions = new Dictionary<DENextRoomsDialogue, Action>
            {
                { okDialogue, () => 
                    {
                        DismissInteractable();
                        nextRoomWindowController.EnableNextRoomPlayerControls();
                        Progress.SaveData.NextRoomsPersistenceRepository.Instance.SetHasUnlockedArtStoreDoorNotification(true);
                        exitVolume.SetActive(true);
                    }
                }
            };
            
            DEMallEvent.Sender.SendConversationEvent(interactDialogue, okDialogueActions);
        }

        public override void InteractAction()
        {
            base.InteractAction();
            // Always shows the same dialogue. Opening the door again is handled by the OpenDoor
            // action, not here.
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(insideDoorDialogueId), dialogueActions);
        }
    }
}
