/*
 * Defines Max's VHS store mall puzzle. It provides the Pizarro dialogue lines and listens to mall
 * events from initialization until OnDestroy. When the Kamarena roomie is unlocked, it saves the
 * first conversation as unlocked and broadcasts that unlock as a mall event. On completion, after
 * the base coroutine, it removes the items in usedItems from the inventory.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Event.Chronolog;
using Event.NextRooms;
using Files;
using Models;
using Program;
using Program.NextRooms.Roomies;
using Program.Pizarro;
using Progress.Actions.NextRooms;
using Progress.SaveData;
using UnityEngine;



namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenu(fileName = "M-XVhsStore", menuName = "DEPuzzle/Max/M-XVhsStore", order = 1)]
    public class DEPuzzleVhsStore : DEPuzzle, IDESubscriber<DEMallEvent>
    {
        /// <summary>
        /// Serialized, so the inspector may replace the default; the same id is both saved and
        /// broadcast.
        /// </summary>
        [SerializeField]
        private string kamarenaFirstConversationId = "MontsMovieInitialDialogue";
        /// <summary>
        /// File ids handed to the inventory cleanup action when the puzzle completes.
        /// </summary>
        [SerializeField]
        private List<string> usedItems;
        
        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("MAX_TalkToMe_VHSStore", DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                "Max_Tip_VHSStore",
                DEPizarroSystemTipPriority.Puzzle,
                DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(
                "Max_Tip_General_4", 
                DEPizarroSystemTipPriority.OS,
                DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                "Max_Tip_VHSStore",
                DEPizarroSystemTipPriority.Puzzle,
                DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(
                "Max_Tip_General_4", 
                DEPizarroSystemTipPriority.OS,
                DEPizarroAnimation.None),
        };

        public override List<DEUser> User => new() { DEUser.Maximus };
        
        public override void InitializePuzzle()
        {
            base.InitializePuzzle();

            DEMallObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            // Only UnlockRoomie events are handled; every other mall event type is ignored.
            if (mallEvent.Type == MallEventType.UnlockRoomie)
            {
                HandleUnlockRoomieEvent(mallEvent);
            }
        }

        private void HandleUnlockRoomieEvent(DEMallEvent mallEvent)
        {
            if (mallEvent.Roomie != DERoomie.Kamarena)
            {
                return;
            }

            // The unlock is written to the Next Rooms repository and also sent as a mall event;
            // any roomie other than Kamarena returns early and gets neither.
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Kamarena, kamarenaFirstConversationId);
            DEMallEvent.Sender.UnlockConversation(DERoomie.Kamarena, kamarenaFirstConversationId);
        }
        
        /// <summary>
        /// The base completion finishes before the cleanup action runs, as in the vending machine
        /// puzzle.
        /// </summary>
        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);

            //cleanup inventory
            var cleanInvAction = new DECleanupInventoryAction();
            cleanInvAction.requireFileIds = usedItems;
            yield return cleanInvAction.Execute();
        }
    }
}
