/*
 * Handles the second broken circuits sketch puzzle for Maximus and subscribes to two event
 * streams. A sketch event for the finished configured file completes the puzzle, plays the fixed
 * sound, closes that sketch window and sends a simple Pizarro message. A window event sends a
 * Pizarro reminder whenever a Mall window opens. Both subscriptions are added in InitializePuzzle
 * and removed in OnDestroy.
 */
using Audio;
using System.Collections.Generic;
using Program;
using UnityEngine;
using Windows;
using Program.Pizarro;
using Event;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenuAttribute(fileName = "M-XBrokenCircuitsB", menuName = "DEPuzzle/Max/BrokenCircuits/M-XBrokenCircuitsB", order = 1)]
    public class DEPuzzleBrokenCircuitsB : DEPuzzle, IDESubscriber<DESketchyEvent>, IDESubscriber<DEWindowEvent>
    {
        [SerializeField] private string brokenCircuitsBFilePath = "janitorCloset/brokenCircuits_B.skt";
        [SerializeField] private string brokenCircuitsAInteractableId = "XBrokenCircuitsB";
        /// <summary>
        /// This dialogue id is sent on each Mall window open while the puzzle is subscribed. No
        /// state limits it to once, so opening the window again repeats the reminder.
        /// </summary>
        private readonly string PizarroReminderDialogueId = "Max_AfterArtShop_Reminder";
        /// <summary>
        /// This message id is sent right after the puzzle completes itself from the sketch event.
        /// </summary>
        private readonly string PizarroBeatCircuitsMsg = "PIZARRO_MAX_INTERLUDE";


        public override List<DEUser> User => new() { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("Generic_TalkToMe_17", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_General_8", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_General_8", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DESketchyObserver.Instance.AddSubscriber(this);
            DEWindowObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DESketchyObserver.Instance.DeleteSubscriber(this);
            DEWindowObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DESketchyEvent sketchyEvent)
        {
            // Only a Complete event for exactly this file path counts, so progress on the other
            // circuit sketch never reaches this branch.
            if (sketchyEvent.EventType == DESketchyEventType.Complete && sketchyEvent.Filepath == brokenCircuitsBFilePath)
            {
                ProgressController.Instance.SelfCompletePuzzle(this);
                AudioController.PlayOneShot(FMODEvents.Instance.nr_janitorClosetBrokenCircuitsFixed);
                WindowController window = DEWindowManager.Instance.GetWindow(brokenCircuitsBFilePath);
                if (window)
                {
                    window.CloseWindow();
                }
                // Unlike the first circuit puzzle, this one does not refocus the Mall window; it
                // ends with a Pizarro message instead.
                DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroBeatCircuitsMsg, DEPizarroAnimation.None);
            }
        }

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            // Both conditions must hold. An open event for any other software, or any other event
            // type on the Mall window, returns early.
            if (windowEvent.WindowEventType != DEWindowEventType.WindowOpen || windowEvent.SoftwareType != DESoftwareType.Mall)
            {
                return;
            }
            DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroReminderDialogueId, DEPizarroAnimation.None);
        }
    }
}
