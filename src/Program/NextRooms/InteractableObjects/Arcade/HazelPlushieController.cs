/*
 * Runs an arcade plushie that can unlock one roomie conversation. InteractAction checks persisted
 * state for hazelArcadeConversationId under DERoomie.Hazel: if that conversation is already
 * finished or already available, the recovered dialogue is shown; otherwise the initial dialogue
 * is. The Inspect option ends the current conversation and runs the DEUnlockRoomieConversation
 * action. JustOk and Leave both simply dismiss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Progress.Actions.NextRooms;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Models;
using Models.NextRooms;
using Progress.SaveData;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.Arcade
{
    public class HazelPlushieController : NextRoomsInteractable
    {
        [SerializeField]
        private string initialDialogueId = "Arcade_HazelDoll";

        [SerializeField]
        private string alreadyRecoveredConversationDialogueId = "Arcade_HazelDollConversationRecovered";

        [SerializeField]
        private string hazelArcadeConversationId = "HazelThirdDialogue";

        [SerializeField]
        private string conversationUnlockedId = "Arcade_HazelDollConversationUnlocked";
        
        /// <summary>
        /// Filled once in Start and passed with each conversation event, so the dialogue system can
        /// call the bound action.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XArcade_HazelPlushie";

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectDialogue = InteractableDialogues.GetDialogueById("Inspect");
            dialogueActions.Add(inspectDialogue, InteractWithPlushie);

            DENextRoomsDialogue justOkDialogue = InteractableDialogues.GetDialogueById("JustOk");
            dialogueActions.Add(justOkDialogue, DismissInteractable);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        private async void InteractWithPlushie()
        {
            // Ends the current conversation first, then runs the unlock action's coroutine and
            // awaits it as a UniTask. DismissInteractable is given as the callback for when the
            // unlocked conversation ends.
            DEMallEvent.Sender.SendEndConversationEvent(false, true);

            IEnumerator unlockConversation = new DEUnlockRoomieConversation
            {
                conversationId = hazelArcadeConversationId,
                roomie = DERoomie.Hazel,
                EndConversationCallback = DismissInteractable
            }.Execute();

            await unlockConversation.ToUniTask();
        }

        public override void InteractAction()
        {
            base.InteractAction();
            HashSet<string> availableConversationsByHazel = NextRoomsPersistenceRepository.Instance
                .GetAvailableConversationsByRoomie(DERoomie.Hazel);

            // Either condition counts as already recovered, so the Inspect path is offered only
            // while the conversation is neither unlocked nor finished.
            if (NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.Hazel, hazelArcadeConversationId) ||
                availableConversationsByHazel.Contains(hazelArcadeConversationId))
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(alreadyRecoveredConversationDialogueId),
                    dialogueActions);
                return;
            }

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId),
                dialogueActions);
        }
    }
}
