/*
 * Drives a pickup object that, once claimed, is removed from the scene for good. InteractAction
 * opens the initial dialogue with the dialogueActions map, whose bound options route to
 * PickupTornManual, DismissInteractable or ClaimTornManual. PickupTornManual plays the get-item
 * animation and shows a dialogue naming tornNoteFilePath. Its Ok option claims the item and
 * persists a "_picked" state, which Initialize checks on later loads to destroy the object.
 */
using System;
using System.Collections.Generic;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Progress.SaveData;
using Program.NextRooms.Player;
using SODefinitions.Puzzle;
using StringConstants;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects
{
    public class TornManualController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "VendingMachineTornManual_InitialDialogue";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string tornNoteFilePath = "inventory/tornNote.img";
        [SerializeField] private ActionContainer interactionActionContainer;
        
        /// <summary>
        /// Maps each dialogue object to the callback run when that option is chosen; both
        /// conversations this object sends pass the same map.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Pickup;
        protected override string InteractableID => "XVendingMachine_tornManual";
        
        #region Initialization

        private void Start()
        {
            BindDialogueActions();
        }
        
        public override void Initialize()
        {
            // The expected state is the ID plus "_picked", e.g.
            // "XVendingMachine_tornManual_picked", as written by ClaimTornManual; a match means
            // the item was already taken.
            if(NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked")
            {
                Destroy(gameObject);
            }
        }

        private void BindDialogueActions()
        {
            // Dictionary.Add throws on a duplicate key, so the three ids must resolve to distinct
            // dialogue objects and binding must run only once.
            DENextRoomsDialogue pickupTornManualDialogue = InteractableDialogues.GetDialogueById("PickupTornManual");
            dialogueActions.Add(pickupTornManualDialogue, PickupTornManual);
            
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
            
            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, ClaimTornManual);
        }
        #endregion
        
        #region Interaction

        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
        
     
        private async void ClaimTornManual()
        {
            // Waits for the get-item animation started in PickupTornManual to finish before the
            // item's actions run.
            await playerAnimationController.FinishGetItemAnimation();

            interactionActionContainer.RunActions();
            
            // Persisted before Destroy so a later Initialize sees the picked state and removes the
            // object again.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_picked");
            
            DEMallEvent.Sender.SendEndConversationEvent(true, true);
            OnInteractionDismissed();
            Destroy(gameObject);
        }

        private async void PickupTornManual()
        {
            DismissInteractable();
            
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            // Pairs the dialogue id with its substitution values; the single value here is the
            // note's path, e.g. inventory/tornNote.img.
            var replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new[] { tornNoteFilePath })
            };
            
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }
        #endregion
    }
}
