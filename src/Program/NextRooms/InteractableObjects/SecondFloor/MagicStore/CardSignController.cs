/*
 * Drives the card sign in the magic store: a dialogue gated on the BrokenCircuitsA puzzle offers
 * the card, and taking it runs a get-item animation and dialogue before the pick is saved and the
 * card hidden. Start binds dialogue choices to AttemptPickupCard, DismissInteractable or
 * PickupCard in dialogueActions, and that dictionary is passed with every conversation event.
 * Initialize, InteractAction and PickupCard share the saved interactable state string, so once it
 * reads as picked the card stays hidden after a reload.
 */
using System;
using System.Collections.Generic;
using Audio;
using Program.Mall;
using Event.NextRooms;
using FMODUnity;
using Models;
using Models.NextRooms;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Program.NextRooms.InteractableObjects.SecondFloor.MagicStore
{
    public class CardSignController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "CardSign_InitialDialogue";
        [SerializeField] private string lightsOffDialogueId = "CardSign_LightsOff";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        /// <summary>
        /// Holds a localization key, not a path. AttemptPickupCard resolves it to a file name and
        /// appends ".folder".
        /// </summary>
        private string cardSignFilePath = "filename_max_cardDeck";

        [SerializeField] private GameObject cardRef;
        
        [SerializeField] private ActionContainer interactionActionContainer;

        /// <summary>
        /// Filled once in Start. Dictionary.Add throws if two bound ids resolve to the same
        /// dialogue.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XMagicStore_cardSign";
        
        private void Start()
        {
            BindDialogueActions();
        }

        public override void Initialize()
        {
            base.Initialize();
            var persistenceRepo = NextRoomsPersistenceRepository.Instance;

            // Each interactable has one state string. Picked means it equals
            // "XMagicStore_cardSign_picked", so any other stored value, or none, leaves the card
            // visible.
            bool hasPicked = persistenceRepo.GetInteractableState(InteractableID) == $"{InteractableID}_picked";

            if (hasPicked)
            {
                cardRef.SetActive(false);
            }
        }

        private void BindDialogueActions()
        {

            var pickUpCardDialogue = InteractableDialogues.GetDialogueById("PickupCard");
            dialogueActions.Add(pickUpCardDialogue, AttemptPickupCard);

            var leaveCardDialogue = InteractableDialogues.GetDialogueById("LeaveCard");
            dialogueActions.Add(leaveCardDialogue, DismissInteractable);

            var okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, PickupCard);
        }

        private async void AttemptPickupCard()
        {
            // First half of the pickup: it hides the interactable's own renderer now. cardRef is
            // only deactivated in PickupCard, after the player confirms with Ok.
            DismissInteractable(false);
            vmRenderer.enabled = false;

            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            string key = await LocalizationUtils.GetLocalizedFileNamesString(cardSignFilePath);

            // The replacement is keyed by the dialogue id. With a localized name N, the inserted
            // text is "N.folder".
            List<(string, IList<object>)> replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new[] { key + ".folder" })
            };

            // The get-item conversation is sent only after this animation call completes.
            // PickupCard later awaits FinishGetItemAnimation to close it out.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.Folder, false);

            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        private async void PickupCard()
        {
            await playerAnimationController.FinishGetItemAnimation();
            interactionActionContainer.RunActions();
            
            // The state is written before the conversation ends, so Initialize and InteractAction
            // treat the card as picked from here on.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, $"{InteractableID}_picked");
            DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: true);
            
            OnInteractionDismissed();
            cardRef.SetActive(false);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            bool hasCrystalBeenCleared =
                SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);

            var hasPicked = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) ==
                            $"{InteractableID}_picked";

            // The BrokenCircuitsA check runs before the picked check. While that puzzle reads as
            // not cleared, the lights-off dialogue wins even for a card already taken.
            if (!hasCrystalBeenCleared)
            {
                var lightsOffDialogue = InteractableDialogues.GetDialogueById(lightsOffDialogueId);
                DEMallEvent.Sender.SendConversationEvent(lightsOffDialogue, dialogueActions);
                return;
            }

            if (hasPicked)
            {
                var hasInvestigatedDialogue = InteractableDialogues.GetDialogueById("CardSign_PickedCardDialogue");
                DEMallEvent.Sender.SendConversationEvent(hasInvestigatedDialogue, dialogueActions);
                return;
            }


            var initialDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);
            DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
        }
    }
}
