/*
 * Shows a painting piece that the player can pick up once, through a short dialogue sequence.
 * Start binds dialogue entries to handlers. InteractAction opens the initial conversation unless
 * the saved state for InteractableID is InteractableID + "_picked". The pick-up choice hides
 * paintingRef, plays the get-item animation and shows the new-item dialogue with the localized
 * name plus ".img". Ok finishes the animation, runs the action container, saves the picked state
 * and deactivates this object; Initialize hides the object on load once it has been picked.
 */
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress.SaveData;
using SODefinitions.Puzzle;
using System;
using System.Collections.Generic;
using UnityEngine;
using Event.NextRooms;
using Cysharp.Threading.Tasks;
using Utils;

namespace Program.NextRooms.InteractableObjects.FirstFloor.ArtStore
{
    public class PaintingPieceController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "PaintingPiece_InitialDialogue";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";

        [SerializeField] private ActionContainer interactionActionContainer;
        [SerializeField] private GameObject paintingRef;
        /// <summary>
        /// Passed to GetLocalizedFileNamesString as a localization key, not used as a file path.
        /// </summary>
        [SerializeField] private string paintingPieceFilePath = "PaintingPieceFilePath";

        /// <summary>
        /// Keyed by dialogue entries; Add throws if two ids resolve to the same entry.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Pickup;
        protected override string InteractableID => "XArtStore_PaintingPiece";

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue pickUpObjectDialogue = InteractableDialogues.GetDialogueById("PickupPaintingPiece");
            dialogueActions.Add(pickUpObjectDialogue, AttemptPickupPaintingPiece);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);

            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, PickupPaintingPiece);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // A picked piece still runs base.InteractAction; only the conversation is skipped.
            if (NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked") return;

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        private async void PickupPaintingPiece()
        {
            // Ends the animation that AttemptPickupPaintingPiece left running before the actions
            // and state changes run.
            await playerAnimationController.FinishGetItemAnimation();

            interactionActionContainer.RunActions();
            DEMallEvent.Sender.SendEndConversationEvent();
            OnInteractionDismissed();
            // Saved before deactivation, so Initialize hides the piece on later loads.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_picked");
            gameObject.SetActive(false);
        }

        private async void AttemptPickupPaintingPiece()
        {
            DismissInteractable(false);
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(paintingPieceFilePath);
            List<(string dialogueId, IList<object> replacements)> replacements = new()
            {
                ( getItemDialogueId, new object[] { fileName + ".img" } )
            };

            // Hides paintingRef as soon as pick-up is chosen, before the animation plays.
            paintingRef.SetActive(false);

            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, false);

            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        public override void Initialize()
        {
            // Only switches visibility from the saved picked state; a picked piece stays inactive.
            bool isPaintingOpened = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_picked";
            this.gameObject.SetActive(!isPaintingOpened);
        }
    }
}
