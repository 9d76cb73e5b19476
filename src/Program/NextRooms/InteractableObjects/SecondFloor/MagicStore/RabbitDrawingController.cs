/*
 * Handles the rabbit drawing on a table: the player picks it up through a get-item animation and
 * dialogue, then the pick is saved and the object destroyed. No puzzle gates InteractAction; it
 * checks only the saved picked state. Start binds the PickupDrawing, LeaveDrawing and Ok choices
 * into dialogueActions, which goes out with each conversation event.
 */
using System;
using System.Collections.Generic;
using Progress;
using Progress.Puzzles;
using Event.NextRooms;
using FMODUnity;
using Models;
using Models.NextRooms;
using SODefinitions.Puzzle;
using Progress.SaveData;
using Program.Mall;
using Program.NextRooms.Player;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.SecondFloor.MagicStore
{
    public class RabbitDrawingController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "RabbitTable_InitialDialogue";

        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        /// <summary>
        /// A localization key. PickupDrawing appends ".skt" to its resolved name.
        /// </summary>
        [SerializeField] private string rabbitDrawingLocKey = "filename_max_rabbit";
        
        [SerializeField] private ActionContainer interactionActionContainer;

        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Pickup;
        protected override string InteractableID => "XMagicStore_rabbitDrawing";
        
        private void Start()
        {
            BindDialogueActions();
        }

        public override void Initialize()
        {
            var persistenceRepo = NextRoomsPersistenceRepository.Instance;

            // An exact match against "XMagicStore_rabbitDrawing_picked". Any other stored value
            // keeps the drawing in the scene.
            bool hasPicked = persistenceRepo.GetInteractableState(InteractableID) == $"{InteractableID}_picked";

            if (hasPicked)
            {
                // Destroying the whole object keeps a picked drawing from reappearing after a
                // reload. Unity defers Destroy to the end of the frame.
                Destroy(gameObject);
            }
        }

        private void BindDialogueActions()
        {
            var pickupDrawingDialogue = InteractableDialogues.GetDialogueById("PickupDrawing");
            dialogueActions.Add(pickupDrawingDialogue, PickupDrawing);
            
            var leaveDrawingDialogue = InteractableDialogues.GetDialogueById("LeaveDrawing");
            dialogueActions.Add(leaveDrawingDialogue, DismissInteractable);
            
            var okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, ClaimDrawing);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            var isPickedUp =
                NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) ==
                $"{InteractableID}_picked";

            // Shows the empty-table dialogue instead of offering the drawing again.
            if (isPickedUp)
            {
                var pickedUpDrawingDialogue = InteractableDialogues.GetDialogueById("RabbitTable_EmptyTable");
                DEMallEvent.Sender.SendConversationEvent(pickedUpDrawingDialogue, dialogueActions);
                return;
            }


            var initialDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);
            DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
        }

        private async void ClaimDrawing()
        {
            await playerAnimationController.FinishGetItemAnimation();
            // The configured actions are awaited, so the state is saved and the conversation ended
            // only after they complete.
            await interactionActionContainer.RunActionsAsUniTask();

            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, $"{InteractableID}_picked");
            DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: true);
            
            OnInteractionDismissed();
            // Destroyed last, after the state is saved and the interaction dismissed, so those
            // steps still run on a live object.
            Destroy(gameObject);
        }

        private async void PickupDrawing()
        {
            DismissInteractable(false);
            // Hides the drawing's renderer at once. The object itself stays until ClaimDrawing
            // destroys it.
            vmRenderer.enabled = false;

            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            string key = await LocalizationUtils.GetLocalizedFileNamesString(rabbitDrawingLocKey);

            // With a localized name N, the inserted text is "N.skt".
            List<(string, IList<object>)> replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new[] { key + ".skt" })
            };

            // The get-item conversation is sent only after this animation call returns.
            // ClaimDrawing finishes the animation when Ok is chosen.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.SKT, false);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }
    }
}
