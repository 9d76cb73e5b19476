/*
 * Drives the CJ roomie NPC. On awake it loads CJ's dialogue list and sets the cutscene icon from
 * saved state, and on start it finds the player by tag. On interaction it freezes the player, puts
 * them at the conversation spot, turns CJ toward a set facing and opens a conversation with a
 * localized name-and-date header. That conversation is the first pending saved conversation for
 * CJ, or a default one when none is pending. FinishRoomieConversation is handed to the
 * conversation event as its end callback and undoes that setup.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress.SaveData;
using StringConstants;
using UnityEngine;
using Utils;

namespace Program.NextRooms.Roomies
{
    public class CJNPCController : RoomieNPCController
    {
       
        /// <summary>
        /// Only this transform's rotation is read: it is the facing CJ turns toward when a
        /// conversation starts.
        /// </summary>
        [SerializeField] private Transform cjConversationTransform;
        /// <summary>
        /// Used as the opening conversation whenever the save data has no pending conversation for
        /// CJ.
        /// </summary>
        private string defaultConversationId = "CJDefaultDialogue";

        private Transform player;
        private System.Collections.Generic.Dictionary<DENextRoomsDialogue, System.Action> dialogueActions =
            new System.Collections.Generic.Dictionary<DENextRoomsDialogue, System.Action>();
        /// <summary>
        /// Captured in OnAwake so that FinishRoomieConversation can turn CJ back to the facing it
        /// had when the scene loaded.
        /// </summary>
        private Quaternion initialRotation;

        protected override string InteractableID => "CJ";

        protected override void OnAwake()
        {
            InteractableDialogues = FileIO.LoadNextRoomsRoomieDialogueList(InteractableID);

            BindDialogueActions();

            var availableDialogueIDs =
                NextRoomsPersistenceRepository.Instance.GetAvailableConversationsByRoomie(DERoomie.CJ);
            // The icon is shown only while at least one saved conversation for CJ is still
            // pending.
            tagController.SetHasCutscenesIcon(availableDialogueIDs.Any());

            this.initialRotation = this.transform.rotation;
        }

        private async void Start()
        {
            // If no object carries the MallPlayer tag, the method returns early and leaves player
            // and playerMovementController unassigned, yet InteractAction and
            // FinishRoomieConversation both call into playerMovementController.
            var playerGo = GameObject.FindGameObjectWithTag("MallPlayer");
            if (!playerGo)
            {
                return;
            }

            this.player = playerGo.transform;
            this.playerMovementController = this.player.GetComponent<PlayerMovementController>();

            await tagController.SetRoomieName(roomie);
        }

        private void BindDialogueActions()
        {
        }


        public override async void InteractAction()
        {
            // Stops a second interaction from starting while a conversation is open; IsInteracting
            // is cleared only in FinishRoomieConversation.
            if (IsInteracting)
            {
                return;
            }

            base.InteractAction();

            IsInteracting = true;
            Debug.Log("Interacting with Roomie");

            playerMovementController.DisablePlayerManualMovement();
            // The player is placed at the shared conversation spot before CJ rotates, so both face
            // each other for the dialogue.
            playerMovementController.TeleportTo(conversationTransform);
            // The rotation is fire-and-forget, so the conversation opens while CJ is still
            // turning.
            RotateTowardsQuaternionSmooth(cjConversationTransform.rotation).Forget();

            var availableDialogueIDs =
                NextRoomsPersistenceRepository.Instance.GetAvailableConversationsByRoomie(DERoomie.CJ);
            var hasAvailableDialogue = availableDialogueIDs.Any();
            // With pending IDs such as ["A", "B"] the opening dialogue is "A"; with none it is
            // "CJDefaultDialogue".
            var initialDialogueId = hasAvailableDialogue ? availableDialogueIDs.First() : defaultConversationId;

            var initialConversation = InteractableDialogues.GetDialogueById(initialDialogueId);
            // Only a conversation taken from the pending save list is marked persistent; the
            // default dialogue is not.
            initialConversation.isPersistant = hasAvailableDialogue;
            initialConversation.roomie = DERoomie.CJ;
            initialConversation.roomieCharacterAnimatorController = animationController;
            initialConversation.playerCharacterAnimatorController = playerAnimationController;

            var name = await LocalizationUtils.GetLocalizedNextRoomsString(
                OSStringConstants.NextRooms.RoomieNameLocKeys[DERoomie.CJ]);
            // A blank date is passed through unchanged, and any other value is localized before
            // going into the header.
            var date = string.IsNullOrWhiteSpace(initialConversation.roomieConversationDate)
                ? initialConversation.roomieConversationDate
                : LocalizationUtils.GetLocalizedRoomieDate(initialConversation.roomieConversationDate);

            // The header entry takes two arguments in order: the localized roomie name, then the
            // date.
            var secondaryLocalizations =
                new System.Collections.Generic.List<(string tableEntryReference, System.Collections.Generic.IList<object>
                    arguments)>
                {
                    ("Generic_RoomieConversation_Header",
                        new object[] { name, date })
                };
            DEMallEvent.Sender.SendConversationEvent(initialConversation,
                null,
                secondaryLocalizations,
                FinishRoomieConversation);

            // The name tag stays hidden for the whole conversation and comes back in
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

            // The pending list is read again because the conversation that just ended may have
            // changed it, which can switch the icon off.
            var availableDialogueIDs =
                NextRoomsPersistenceRepository.Instance.GetAvailableConversationsByRoomie(DERoomie.CJ);
            tagController.SetHasCutscenesIcon(availableDialogueIDs.Any());
        }
    }
}
