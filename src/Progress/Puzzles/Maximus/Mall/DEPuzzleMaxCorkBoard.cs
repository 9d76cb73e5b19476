/*
 * Sets up the Maximus corkboard puzzle. On initialization it subscribes to window events and sends
 * a blocking Pizarro reminder. On completion it records the NextRoomsClear daemon metric with the
 * current in-game date and time, then hands off to the base completion.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using OS.Daemon;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;
using Windows;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenuAttribute(fileName = "M-XMaxCorkBoard", menuName = "DEPuzzle/Max/M-XMaxCorkBoard", order = 1)]
    public class DEPuzzleMaxCorkBoard : DEPuzzle, IDESubscriber<DEWindowEvent>
    {
        private readonly string PizarroReminderDialogueId = "Max_AfterPhotoLab_Reminder";

        public override List<DEUser> User => new() { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("MAX_TalkToMe_Corkboard", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_Corkboard", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_13", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_Corkboard", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_13", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEWindowObserver.Instance.AddSubscriber(this);
            // The reminder is sent from InitializePuzzle with no saved-state check, so each
            // initialization of this puzzle sends it again.
            DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroReminderDialogueId, DEPizarroAnimation.None);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEWindowObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// This method is not an iterator; it returns the base enumerator directly. The metric
        /// capture below therefore runs as soon as CompletePuzzle is called, not when the coroutine
        /// is stepped.
        /// </summary>
        public override System.Collections.IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // Because of that, the metric is recorded even if the caller never iterates the
            // returned enumerator.
            OS.Daemon.DaemonSystemDataController.CaptureData(DEDaemonMetric.NextRoomsClear, DesktopExplorerUtils.GetCurrentInGameDateTimeString());

            return base.CompletePuzzle(isDebug);
        }

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
        }
    }
}
