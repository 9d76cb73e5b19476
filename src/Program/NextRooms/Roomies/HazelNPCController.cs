/*
 * Drives the Hazel roomie. On awake it loads Hazel's dialogue list and sets the name-tag icon from
 * whether the save repository still lists conversations for Hazel. Interaction freezes and
 * teleports the player, turns the body, and starts the first available conversation or the default
 * one with a localized header. FinishRoomieConversation runs as the end callback and reverses
 * those steps. The movement controller it relies on is cached in Start from the MallPlayer-tagged
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Models.NextRooms;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public class HazelNPCController : RoomieNPCController
    {
        [SerializeField]
        private Transform hazelConversationTransform;

        [SerializeField]
        private string defaultConversationId = "HazelDefaultDialogue";

        private Transform player;
        private Quaternion initialRotation;
        private Dictionary<DENextRoomsDialogue, Action>
            dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override string InteractableID => "Hazel";

        /// <summary>
        /// Dialogues must be loaded before anything looks up conversations by id.
        /// </summary>
        protected override void OnAwake()
        {
            InteractableDialogues = Files.FileIO.LoadNextRoomsRoomieDialogueList(InteractableID);

            BindDialogueActions();

            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Hazel);

            tagController.SetHasCutscenesIcon(availableConversations.Any());
            
            // Stores this object's rotation for FinishRoomieConversation to restore.
            initialRotation = transform.rotation;
        }

        private async void Start()
        {
            var playerGo = GameObject.FindGameObjectWithTag("MallPlayer");
            // Without a MallPlayer-tagged object, the movement controller and the tag name are
            // left unset.
            if (!playerGo)
            {
                return;
            }

            player = playerGo.transform;
            playerMovementController =
                player.GetComponent<Program.NextRooms.Player.PlayerMovementController>();

            await tagController.SetRoomieName(roomie);
        }

        private void BindDialogueActions()
        {
        }
        public override async void InteractAction()
        {
            // A running conversation blocks re-entry; the flag is raised before the await below,
            // so calls made during localization are rejected too.
            if (IsInteracting)
            {
                return;
            }

            base.InteractAction();
            IsInteracting = true;

            playerMovementController.DisablePlayerManualMovement();
            playerMovementController.TeleportTo(conversationTransform);

            // Fire-and-forget: the turn continues over following frames rather than delaying the
            // conversation.
            RotateTowardsQuaternionSmooth(hazelConversationTransform.rotation).Forget();
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Hazel);
            // The dialogue is persistent only when its id came from the repository list.
            bool isNewConversation = availableConversations.Any();
            string newConversationId = availableConversations.Any() ? availableConversations.First() : defaultConversationId;

            DENextRoomsDialogue initialConversation = InteractableDialogues.GetDialogueById(newConversationId);
            initialConversation.isPersistant = isNewConversation;
            initialConversation.roomie = DERoomie.Hazel;
            initialConversation.roomieCharacterAnimatorController = animationController;
            initialConversation.playerCharacterAnimatorController = playerAnimationController;
            
            string roomieName = await global::Utils.LocalizationUtils.GetLocalizedNextRoomsString(
                StringConstants.OSStringConstants.NextRooms.RoomieNameLocKeys[DERoomie.Hazel]);
            // Localizes the date only when it has content; a blank value is forwarded unchanged.
            string conversationDate = string.IsNullOrWhiteSpace(initialConversation.roomieConversationDate) ? 
                initialConversation.roomieConversationDate : 
                global::Utils.LocalizationUtils.GetLocalizedRoomieDate(initialConversation.roomieConversationDate);
            
            // The header parameters are the localized name followed by the date.
            List<(string key, IList<object> parameters)> headerParams = new List<(string, IList<object>)>
            {
                ("Generic_RoomieConversation_Header", new[] {roomieName, conversationDate})
            };

            // The second positional argument is passed as null; the end callback and the header
            // replacements are given by name.
            Event.NextRooms.DEMallEvent
                .Sender.SendConversationEvent(
                    initialConversation,
                    null,
                    endConversationCallback: FinishRoomieConversation,
                    replacements:headerParams
                );
            
            // Hidden during the conversation; FinishRoomieConversation shows it again.
            tagController.gameObject.SetActive(false);
        }

        public void FinishRoomieConversation()
        {
            DismissInteractable();
            tagController.gameObject.SetActive(true);
            RotateTowardsQuaternionSmooth(initialRotation).Forget();

            playerMovementController.EnablePlayerManualMovement();
            IsInteracting = false;

            // Availability may have changed during the conversation, so the icon is refreshed from
            // the repository.
            var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Hazel);
            tagController.SetHasCutscenesIcon(availableConversations.Any());
        }
    }
}
