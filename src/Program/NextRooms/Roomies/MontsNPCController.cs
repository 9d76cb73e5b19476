/*
 * Drives the roomie whose dialogues load under the id MontsMovie, while its saved conversations,
 * the dialogue's roomie and the header name all use Kamarena. Awake shows the name tag and sets
 * its icon from the repository. Interaction freezes and teleports the player, turns the body
 * toward the conversation spot, and sends the first available or default conversation with a
 * localized header. FinishRoomieConversation, passed as the end callback, restores the tag,
 * rotation and movement. Start caches the movement controller that both methods need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Models.NextRooms;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public class MontsNPCController : RoomieNPCController
    {
        [SerializeField]
        private Transform montsConversationTransform;

        [SerializeField]
        private string defaultConversationId = "KamarenaDefaultDialogue";

        private Transform player;
        private Quaternion initialRotation;
        private Dictionary<DENextRoomsDialogue, Action>
            dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override string InteractableID => "MontsMovie";

        protected override void OnAwake()
        {
            // Loads with the MontsMovie id, so the default id KamarenaDefaultDialogue must exist
            // in that list.
            InteractableDialogues = Files.FileIO.LoadNextRoomsRoomieDialogueList(InteractableID);
            

            // Shows the tag before its icon is set.
            tagController.gameObject.SetActive(true);
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Kamarena);
            tagController.SetHasCutscenesIcon(availableConversations.Any());
            
            // Rotation Data
            initialRotation = transform.rotation;
        }

        private async void Start()
        {
            var playerGo = GameObject.FindGameObjectWithTag("MallPlayer");
            // If no MallPlayer-tagged object exists, the movement controller stays unset and the
            // name is not applied.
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
            // Re-entry is blocked until FinishRoomieConversation clears the flag, which is set
            // before the await below.
            if (IsInteracting)
            {
                return;
            }
            base.InteractAction();
            IsInteracting = true;
            Debug.Log("Interacting with Roomie");

            playerMovementController.DisablePlayerManualMovement();
            playerMovementController.TeleportTo(conversationTransform);

            // Not awaited, so the turn runs alongside the rest of this method over several frames.
            RotateTowardsQuaternionSmooth(montsConversationTransform.rotation).Forget();

            // Get available conversations
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Kamarena);
            // Only a repository-listed conversation is persistent; the fallback default is not.
            bool isNewConversation = availableConversations.Any();
            string newConversationId = availableConversations.Any() ? availableConversations.First() : defaultConversationId;

            DENextRoomsDialogue initialConversation = InteractableDialogues.GetDialogueById(newConversationId);
            initialConversation.isPersistant = isNewConversation;
            initialConversation.roomie = DERoomie.Kamarena;
            initialConversation.roomieCharacterAnimatorController = animationController;
            initialConversation.playerCharacterAnimatorController = playerAnimationController;
            
            string roomieName = await global::Utils.LocalizationUtils.GetLocalizedNextRoomsString(
                StringConstants.OSStringConstants.NextRooms.RoomieNameLocKeys[DERoomie.Kamarena]);
            // Whitespace or missing dates skip localization and are forwarded as they are.
            string conversationDate = string.IsNullOrWhiteSpace(initialConversation.roomieConversationDate) ? 
                initialConversation.roomieConversationDate : 
                global::Utils.LocalizationUtils.GetLocalizedRoomieDate(initialConversation.roomieConversationDate);
            
            // The header key receives the name and then the date.
            List<(string key, IList<object> parameters)> headerParams = new List<(string, IList<object>)>
            {
                ("Generic_RoomieConversation_Header", new[] {roomieName, conversationDate})
            };

            Event.NextRooms.DEMallEvent
                .Sender.SendConversationEvent(
                    initialConversation,
                    endConversationCallback: FinishRoomieConversation,
                    replacements:headerParams);
            
            // Hidden while talking and shown again when the conversation ends.
            tagController.gameObject.SetActive(false);
        }

        public void FinishRoomieConversation()
        {
            DismissInteractable();
            tagController.gameObject.SetActive(true);
            RotateTowardsQuaternionSmooth(initialRotation).Forget();
            
            playerMovementController.EnablePlayerManualMovement();
            IsInteracting = false;
            // Recomputes the icon because the finished conversation may have changed what the
            // repository lists for Kamarena.
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Kamarena);
            tagController.SetHasCutscenesIcon(availableConversations.Any());
        }
    }
}
