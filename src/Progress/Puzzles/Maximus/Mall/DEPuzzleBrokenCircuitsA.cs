/*
 * Tracks the first broken circuits sketch puzzle for Maximus by listening for sketch events. When
 * a completion event arrives for the configured sketch file, the puzzle completes itself through
 * the progress controller, plays the fixed sound, closes that sketch's window if one is open and
 * refocuses the Mall window. The subscription starts in InitializePuzzle and ends in OnDestroy, so
 * events reach the puzzle only between those calls.
 */
using Audio;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using Program;
using Program.Pizarro;
using UnityEngine;
using UnityEngine.Rendering;
using Windows;
using Event;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenuAttribute(fileName = "M-XBrokenCircuitsA", menuName = "DEPuzzle/Max/BrokenCircuits/M-XBrokenCircuitsA", order = 1)]
    public class DEPuzzleBrokenCircuitsA : DEPuzzle, IDESubscriber<DESketchyEvent>
    {
        /// <summary>
        /// This path is compared by exact string equality with the file path on each sketch event.
        /// A path that differs in any character never triggers completion.
        /// </summary>
        [SerializeField] private string brokenCircuitsAFilePath = "janitorCloset/brokenCircuits_A.skt";
        [SerializeField] private string brokenCircuitsAInteractableId = "XBrokenCircuitsA";

        public override string PuzzleCongratsMessage => "Max_BrokenCircuitsA_Solve";
        protected override bool HasPizarroPuzzleClearedMessage => true;

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("Generic_TalkToMe_14", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_BrokenCircuitsA", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_BrokenCircuitsA", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEUser> User => new() { DEUser.Maximus };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DESketchyObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DESketchyObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DESketchyEvent sketchyEvent)
        {
            // The puzzle ignores other event types and other sketch files, so finishing a
            // different circuit does not complete it.
            if (sketchyEvent.EventType == DESketchyEventType.Complete && sketchyEvent.Filepath == brokenCircuitsAFilePath)
            {
                ProgressController.Instance.SelfCompletePuzzle(this);
                AudioController.PlayOneShot(FMODEvents.Instance.nr_janitorClosetBrokenCircuitsFixed);
                WindowController window = DEWindowManager.Instance.GetWindow(brokenCircuitsAFilePath);
                // The lookup result is tested before closing because no window may be open for
                // that path.
                if (window)
                {
                    window.CloseWindow();
                }
                // Focus returns to the Mall window whether or not a sketch window was closed.
                DEWindowManager.Instance.GetWindow(DESoftwareType.Mall).FocusWindow();
            }
        }

    }
}
