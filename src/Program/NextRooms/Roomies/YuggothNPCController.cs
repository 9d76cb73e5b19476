/*
 * Drives the Yuggoth roomie, which converses where it stands. Interaction freezes player movement,
 * then sends the first conversation the save repository lists for Yuggoth, or the default one, as
 * a notification, and plays the talk animation. FinishRoomieConversation, given as the end
 * callback, dismisses the interaction, re-enables movement and updates the name-tag icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models.NextRooms;
using Program.NextRooms.Player;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public class YuggothNPCController : RoomieNPCController
    {
        [SerializeField]
        private string defaultConversationId = "YuggothDefaultDialogue";

        private Transform player;
        private Dictionary<DENextRoomsDialogue, Action>
            dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override string InteractableID => "Yuggoth";

        protected override void OnAwake()
        {
            InteractableDialogues = Files.FileIO.LoadNextRoomsRoomieDialogueList(InteractableID);

            BindDialogueActions();

            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Yuggoth);

            tagController.SetHasCutscenesIcon(availableConversations.Any());
        }

        /// <summary>
        /// Caches the movement controller from the MallPlayer-tagged object; if none exists it
        /// stays unset.
        /// </summary>
        private void Start()
        {
            var playerGo = GameObject.FindGameObjectWithTag("MallPlayer");
            if (!playerGo)
            {
                return;
            }

            player = playerGo.transform;
            playerMovementController =
                player.GetComponent<Program.NextRooms.Player.PlayerMovementController>();
        }

        /// <summary>
        /// Associates the Leave dialogue with DismissInteractable; since Dictionary.Add rejects a
        /// key already present, this is called once, from OnAwake.
        /// </summary>
        private void BindDialogueActions()
        {
            DENextRoomsDialogue dialogueDismiss = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(dialogueDismiss, DismissInteractable);
        }

        public override void InteractAction()
        {
            // A second interaction is ignored until FinishRoomieConversation resets the flag.
            if (IsInteracting)
            {
                return;
            }

            base.InteractAction();
            IsInteracting = true;

            playerMovementController.DisablePlayerManualMovement();

            // Get available conversations
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Yuggoth);
            // Marks the dialogue persistent only when it came from the repository list.
            bool isNewConversation = availableConversations.Any();
            string newConversationId = availableConversations.Any() ? availableConversations.First() : defaultConversationId;

            DENextRoomsDialogue initialConversation = InteractableDialogues.GetDialogueById(newConversationId);
            initialConversation.isPersistant = isNewConversation;
            initialConversation.roomie = DERoomie.Yuggoth;
            // Sent as a notification, without header replacements, teleport or rotation.
            Event.NextRooms.DEMallEvent
                .Sender.SendConversationEvent(
                    initialConversation,
                    endConversationCallback: FinishRoomieConversation, isNotification: true);

            // The roomie's talk animation starts right after the conversation event.
            animationController.PlayAnimation(DENextRoomsPlayerAnimation.Talk);
        }

        public void FinishRoomieConversation()
        {
            // No tag was hidden for this roomie, so restoring movement, the flag and the icon is
            // enough.
            DismissInteractable();
            playerMovementController.EnablePlayerManualMovement();
            IsInteracting = false;

            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Yuggoth);

            tagController.SetHasCutscenesIcon(availableConversations.Any());
        }
    }
}
