/*
 * Drives the Femur roomie. On awake it loads Femur's dialogue list and shows a new-conversation
 * icon when the save repository still lists conversations for Femur. On interaction it freezes and
 * teleports the player, turns the body toward the conversation spot, and starts either the first
 * available conversation or a default one. FinishRoomieConversation is passed as the end callback
 * and undoes those steps. Both methods use the movement controller that Start caches from the
 * MallPlayer-tagged object, so Start must have found the player first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Models.NextRooms;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public class FemurNPCController : RoomieNPCController
    {
        [SerializeField]
        private Transform femurConversationTransform;

        [SerializeField]
        private string defaultConversationId = "FemurDefaultDialogue";

        private Transform player;
        private Quaternion initialRotation;
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override string InteractableID => "Femur";

        /// <summary>
        /// Captures the body's starting rotation so that FinishRoomieConversation can turn it back
        /// after a conversation.
        /// </summary>
        protected override void OnAwake()
        {
            InteractableDialogues = Files.FileIO.LoadNextRoomsRoomieDialogueList(InteractableID);

            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Femur);

            tagController.SetHasCutscenesIcon(availableConversations.Any());

            initialRotation = roomieBodyTransform.rotation;
        }

        /// <summary>
        /// If no object carries the MallPlayer tag, nothing is cached and the name tag is not set.
        /// </summary>
        private async void Start()
        {
            var playerGo = GameObject.FindGameObjectWithTag("MallPlayer");
            if (!playerGo)
            {
                return;
            }

            player = playerGo.transform;
            playerMovementController =
                player.GetComponent<Program.NextRooms.Player.PlayerMovementController>();

            await tagController.SetRoomieName(roomie);
        }

        public override async void InteractAction() 
        {
            // Guards against a second interaction while one is running; the flag is set before the
            // first await, so repeated calls during localization also return here.
            if (IsInteracting)
            {
                return;
            }
            base.InteractAction();
            IsInteracting = true;
            Debug.Log("Interacting with Roomie");

            playerMovementController.DisablePlayerManualMovement();
            playerMovementController.TeleportTo(conversationTransform);

            // Not awaited, so the body keeps turning over later frames while the conversation
            // starts.
            RotateTowardsQuaternionSmooth(femurConversationTransform.rotation).Forget() ;
            // Get available conversations
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Femur);
            // Only a conversation taken from the repository list is marked persistent; the
            // fallback default dialogue is not.
            bool isNewConversation = availableConversations.Any();
            string newConversationId = availableConversations.Any() ? availableConversations.First() : defaultConversationId;

            DENextRoomsDialogue initialConversation = InteractableDialogues.GetDialogueById(newConversationId);
            initialConversation.isPersistant = isNewConversation;
            initialConversation.roomie = DERoomie.Femur;
            initialConversation.roomieCharacterAnimatorController = animationController;
            initialConversation.playerCharacterAnimatorController = playerAnimationController;
            
            string roomieName = await global::Utils.LocalizationUtils.GetLocalizedNextRoomsString(
                StringConstants.OSStringConstants.NextRooms.RoomieNameLocKeys[DERoomie.Femur]);
            // A blank date is passed through as it is; only a filled date is localized.
            string conversationDate = string.IsNullOrWhiteSpace(initialConversation.roomieConversationDate) ? 
                initialConversation.roomieConversationDate : 
                global::Utils.LocalizationUtils.GetLocalizedRoomieDate(initialConversation.roomieConversationDate);
            
            // The header key takes the roomie name and the date, in that order, as its parameters.
            List<(string key, IList<object> parameters)> headerParams = new List<(string, IList<object>)>
            {
                ("Generic_RoomieConversation_Header", new[] {roomieName, conversationDate})
            };

            Event.NextRooms.DEMallEvent
                .Sender.SendConversationEvent(
                    initialConversation,
                    endConversationCallback: FinishRoomieConversation,
                    replacements:headerParams);
            
            
            // The tag stays hidden for the conversation and is shown again in
            // FinishRoomieConversation.
            tagController.gameObject.SetActive(false);
        }

        public void FinishRoomieConversation()
        {
            DismissInteractable();
            tagController.gameObject.SetActive(true);
            RotateTowardsQuaternionSmooth(initialRotation).Forget();
            
            playerMovementController.EnablePlayerManualMovement();
            IsInteracting = false;
            
            // The finished conversation may have changed what the repository reports, so the icon
            // is recomputed.
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Femur);
            tagController.SetHasCutscenesIcon(availableConversations.Any());
        }
    }
}
