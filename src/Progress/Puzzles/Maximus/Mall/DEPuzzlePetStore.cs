/*
 * Unlocks a single conversation for the CJ roomie when the mall reports an UnlockRoomie event for
 * CJ. InitializePuzzle registers the puzzle with DEMallObserver and OnDestroy removes it, so
 * events arrive only between those two calls. ReceiveMessage filters by event type and passes
 * matching events to HandleUnlockRoomieEvent. That method checks the persistence repository so the
 * conversation is not added again while it is available or after it is finished. When it does
 * unlock, it writes the save data first and then broadcasts the unlock through DEMallEvent.Sender.
 */
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;

namespace Progress.Puzzles.Maximus.Mall {
    [CreateAssetMenu(fileName = "M-XPetStore", menuName = "DEPuzzle/Max/M-XPetStore", order = 1)]
    public class DEPuzzlePetStore : DEPuzzle, IDESubscriber<DEMallEvent> {
        /// <summary>
        /// Conversation id used for the availability lookup, the finished check, the unlock and the
        /// broadcast; serialized so the asset can replace the default.
        /// </summary>
        [SerializeField] private string cjPetStoreDialogueId = "CJPetStoreDialogue";

        /// <summary>
        /// Each access builds a new list, so a caller that changes the returned list does not
        /// change what the puzzle reports next time.
        /// </summary>
        public override List<DEUser> User => new List<DEUser> { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue> {
            new(
                "Generic_TalkToMe_15", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_PetStore", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new(
                "Max_Tip_General_5", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_PetStore", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new(
                "Max_Tip_General_5", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override void InitializePuzzle() {
            base.InitializePuzzle();
            // Paired with DeleteSubscriber in OnDestroy so the subscription ends with the puzzle.
            DEMallObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy() {
            base.OnDestroy();
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEMallEvent mallEvent) {
            // Every other mall event type is ignored.
            if (mallEvent.Type == MallEventType.UnlockRoomie) {
                HandleUnlockRoomieEvent(mallEvent);
            }
        }

        private void HandleUnlockRoomieEvent(DEMallEvent mallEvent) {
            // Both lookups always query CJ, whatever roomie the event names; the roomie itself is
            // only compared further down.
            bool hasCJDialogueId =
                NextRoomsPersistenceRepository.Instance.GetAvailableConversationsByRoomie(Program.NextRooms.Roomies.DERoomie.CJ)
                    .Contains(cjPetStoreDialogueId);
            bool isFinishedCJDialogueId =
                NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(Program.NextRooms.Roomies.DERoomie.CJ,
                    cjPetStoreDialogueId);

            // All three conditions must hold. For example, a CJ unlock event when the id is
            // already available leaves hasCJDialogueId true, so nothing happens. If the
            // conversation is finished, nothing happens either.
            if (mallEvent.Roomie == Program.NextRooms.Roomies.DERoomie.CJ && !hasCJDialogueId && !isFinishedCJDialogueId) {
                NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(Program.NextRooms.Roomies.DERoomie.CJ,
                    cjPetStoreDialogueId);

                // Sent only after the repository has recorded the unlock.
                DEMallEvent.Sender.UnlockConversation(Program.NextRooms.Roomies.DERoomie.CJ, cjPetStoreDialogueId);
            }
        }
    }
}
