/*
 * A chronolog pickup driven by a dialogue with three bound options. Initialize runs the base
 * setup, then destroys the object when the saved state equals the marker built from InteractableID
 * and the serialized interactableChronologId. The pickup option hides the renderer, starts the RES
 * get-item animation and opens the new-item dialogue with the localized date. That dialogue's Ok
 * option finishes the animation, awaits the configured actions, saves the marker, ends the
 * conversation and destroys the object. Bindings are made in Start, so they must exist before the
 * first interaction.
 */
using System;
using System.Collections.Generic;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress.SaveData;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects
{
    public class InteractableChronologController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "Chronolog_InitialDialogue";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string chronologLocKey = "MallFirstFloor_Chronolog_Name";
        
        [SerializeField] private ActionContainer chronologActionContainer;

        [SerializeField] private string interactableChronologId;

        private Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();

        #region Base Startup

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;

        #endregion
        
        protected override string InteractableID => "XMax_chronolog";

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            // Add throws on a repeated key, so "Pickup", "Leave" and "Ok" must resolve to distinct
            // dialogues and binding must happen only once.
            var pickupDialogue = InteractableDialogues.GetDialogueById("Pickup");
            dialogueActions.Add(pickupDialogue, PickupChronolog);

            var leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
            
            var okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, ClaimChronolog);
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // With interactableChronologId "A" the marker is "XMax_chronolog_A_picked"; the state
            // is read under InteractableID alone, so only that exact stored value removes the
            // object.
            if (NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_" + interactableChronologId + "_picked")
            {
                Destroy(this.gameObject);
            }
        }

        private async void ClaimChronolog()
        {
            await playerAnimationController.FinishGetItemAnimation();
            
            // Awaited, so the picked state is saved and the object destroyed only after every
            // action has completed.
            await chronologActionContainer.RunActionsAsUniTask();
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_" + interactableChronologId + "_picked");
            DEMallEvent.Sender.SendEndConversationEvent();
            OnInteractionDismissed();
            Destroy(this.gameObject);
        }

        private async void PickupChronolog()
        {
            // The interactable is dismissed, with false, before the get-item sequence starts. The
            // renderer is hidden below, but the object itself stays alive until ClaimChronolog.
            DismissInteractable(false);
            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            // Resolved synchronously and suffixed with ".res", so a date text "D" appears as
            // "D.res" in the new-item dialogue.
            var chronologReplacementText = LocalizationUtils.GetLocalizedChronologDate(chronologLocKey);

            var replacements = new List<(string dialogueId, IList<object> parameters)>
            {
                (this.getItemDialogueId, new object[] { chronologReplacementText + ".res" })
            };

            vmRenderer.enabled = false;

            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.RES);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
    }
}
