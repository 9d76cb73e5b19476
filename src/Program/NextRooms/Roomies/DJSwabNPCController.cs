/*
 * Drives the DJ Swab roomie NPC. On awake it loads the dialogue list and sets the cutscene icon
 * from saved state. On interaction it freezes the player in place, opens the first pending saved
 * conversation or a default one, and plays the roomie's talk animation. FinishRoomieConversation
 * is passed to the conversation event as its end callback; it restores movement, clears
 * IsInteracting and refreshes the icon. Unlike the CJ controller it does not move the player or
 * turn the roomie.
 */
using System;
using System.Linq;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress.SaveData;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public class DJSwabNPCController : RoomieNPCController
    {
        
        /// <summary>
        /// Serialized, so the scene can set a different fallback conversation; this ID is used only
        /// when nothing is pending in the save data.
        /// </summary>
        [SerializeField] private string defaultConversationId = "DJSwabDefaultDialogue";
        
        private Transform player;
        private System.Collections.Generic.Dictionary<DENextRoomsDialogue, System.Action> dialogueActions =
            new System.Collections.Generic.Dictionary<DENextRoomsDialogue, System.Action>();

        protected override string InteractableID => "DJSwab";

        protected override void OnAwake()
        {
            InteractableDialogues = FileIO.LoadNextRoomsRoomieDialogueList(InteractableID);

            BindDialogueActions();

            var availableDialogueIDs =
                NextRoomsPersistenceRepository.Instance.GetAvailableConversationsByRoomie(DERoomie.DJSwab);
            tagController.SetHasCutscenesIcon(availableDialogueIDs.Any());
        }

        private void BindDialogueActions()
        {
            // Maps the dialogue with ID "Leave" to DismissInteractable; Dictionary.Add throws if
            // that same dialogue object is added twice.
            var leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        public override void InteractAction()
        {
            // Blocks re-entry until FinishRoomieConversation clears IsInteracting.
            if (IsInteracting)
            {
                return;
            }

            base.InteractAction();

            IsInteracting = true;
            Debug.Log("Interacting with Roomie");

            playerMovementController.DisablePlayerManualMovement();

            var availableDialogueIDs =
                NextRoomsPersistenceRepository.Instance.GetAvailableConversationsByRoomie(DERoomie.DJSwab);
            var hasAvailableDialogue = availableDialogueIDs.Any();
            // For example, pending IDs ["X"] open "X" marked persistent; no pending IDs open the
            // default dialogue, not persistent.
            var initialDialogueId = hasAvailableDialogue ? availableDialogueIDs.First() : defaultConversationId;

            var initialConversation = InteractableDialogues.GetDialogueById(initialDialogueId);
            initialConversation.isPersistant = hasAvailableDialogue;
            initialConversation.roomie = DERoomie.DJSwab;
            DEMallEvent.Sender.SendConversationEvent(initialConversation,
                null,
                null,
                FinishRoomieConversation,
                true);

            // The talk animation starts right after the conversation is sent.
            this.animationController.PlayAnimation(DENextRoomsPlayerAnimation.Talk);
        }

        public void FinishRoomieConversation()
        {
            DismissInteractable();

            playerMovementController.EnablePlayerManualMovement();
            IsInteracting = false;

            // The pending list is read again after the conversation, so the icon goes off once
            // nothing is left.
            var availableDialogueIDs =
                NextRoomsPersistenceRepository.Instance.GetAvailableConversationsByRoomie(DERoomie.DJSwab);
            tagController.SetHasCutscenesIcon(availableDialogueIDs.Any());
        }
    }
}
