/*
 * Shows a key object that the player can pick up once, through a short dialogue sequence. Start
 * maps dialogue entries to handlers. InteractAction opens the initial conversation with that map,
 * unless the saved state for InteractableID already reads InteractableID + "_picked". The pick-up
 * choice hides the key model, plays the get-item animation and shows a new-item dialogue that
 * names the localized file. Ok then finishes the animation, runs the configured actions, saves the
 * picked state and deactivates the object; Initialize does the same deactivation on later loads.
 */
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress.SaveData;
using SODefinitions.Puzzle;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.FirstFloor.ArtStore
{
    public class MagicKeyController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "MagicKey_InitialDialogue";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";

        [SerializeField] private ActionContainer interactionActionContainer;
        private string magicKeyFileName = "filename_max_magicKey";

        [SerializeField] private GameObject magicKeyRef;

        /// <summary>
        /// Keyed by the dialogue entry objects that GetDialogueById returns; Dictionary.Add throws
        /// if two ids resolve to the same entry.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XArtStore_MagicKey";

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue pickUpObjectDialogue = InteractableDialogues.GetDialogueById("PickUpMagicKey");
            dialogueActions.Add(pickUpObjectDialogue, AttemptToPickUpMagicKey);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);

            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, PickUpMagicKey);
        }

        private async void AttemptToPickUpMagicKey()
        {
            DismissInteractable(false);
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            // Awaited before the replacements are built, so the new-item dialogue shows the
            // localized name with ".img" appended.
            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(magicKeyFileName);
            List<(string dialogueId, IList<object> replacements)> replacements = new()
            {
                ( getItemDialogueId, new object[] { fileName + ".img" } )
            };

            magicKeyRef?.SetActive(false);

            // The get-item animation is left running here; PickUpMagicKey ends it with
            // FinishGetItemAnimation once Ok is chosen.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, false);

            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        private async void PickUpMagicKey()
        {
            await playerAnimationController.FinishGetItemAnimation();

            interactionActionContainer.RunActions();
            DEMallEvent.Sender.SendEndConversationEvent();
            OnInteractionDismissed();
            // Saved before the object is deactivated, so Initialize and InteractAction both see
            // the picked state on later loads and calls.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_picked");
            gameObject.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();
            // The flag compares against the key's picked state; a picked key is hidden at load.
            bool isPaintingOpened = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked";
            this.gameObject.SetActive(!isPaintingOpened);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // base.InteractAction still runs for a picked key; only the conversation is skipped.
            if (NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked") return;

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
    }
}
