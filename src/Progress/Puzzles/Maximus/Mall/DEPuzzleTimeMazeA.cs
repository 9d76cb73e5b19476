/*
 * Plays two first-visit reactions in the mall for Maximus. When the Hallway section finishes
 * loading, it plays the TimeMazeDoor cutscene in the Mall window. When the TimeMaze section
 * finishes loading, it sends a surprised Pizarro message. A persisted flag guards each reaction
 * and is set right after the reaction is triggered, so each one happens once per save. The puzzle
 * receives these events only while subscribed to DEMallObserver, from InitializePuzzle until
 * OnDestroy.
 */
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Program;
using Program.Mall;
using Program.NextRooms.Scene;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;
using Windows;

namespace Progress.Puzzles.Maximus.Mall {
    [CreateAssetMenu(fileName = "M-TimeMazeA", menuName = "DEPuzzle/Max/M-TimeMazeA", order = 1)]
    public class DEPuzzleTimeMazeA : DEPuzzle, IDESubscriber<DEMallEvent> {
        public override List<DEUser> User => new List<DEUser> { DEUser.Maximus };

        public override void InitializePuzzle() {
            base.InitializePuzzle();
            DEMallObserver.Instance.AddSubscriber(this);
        }

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue> {
            new(
                "Generic_TalkToMe_19", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_TimeMazeA", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_TimeMazeA", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None)
        };

        public override void OnDestroy() {
            base.OnDestroy();
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEMallEvent mallEvent) {
            // The two checks are independent, but one event carries a single section, so at most
            // one of them matches.
            if (mallEvent.Type == MallEventType.FinishLoadingScene && mallEvent.NextRoomSection == DENextRoomSection.Hallway &&
                !NextRoomsPersistenceRepository.Instance.HasSeenTimeMazeDoorCutscene()) {
                // The cutscene plays through the NextRoomWindowController on the Mall window.
                DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall)
                    .GetComponent<NextRoomWindowController>()
                    .PlayNextRoomCutscene(Program.NextRooms.Cutscene.DENextRoomCutscene.TimeMazeDoor);

                // The flag is set as soon as the cutscene is requested, so any later Hallway load
                // skips it.
                NextRoomsPersistenceRepository.Instance.SetHasSeenTimeMazeDoorCutscene(true);
            }

            // Same pattern as the Hallway check, keyed on the TimeMaze section and its own saved
            // flag.
            if (mallEvent.Type == MallEventType.FinishLoadingScene && mallEvent.NextRoomSection == DENextRoomSection.TimeMaze &&
                !NextRoomsPersistenceRepository.Instance.HasSeenPizarroTimeMazeDialogue()) {
                DEPizarroEvent.Sender.SendSimpleMessageEvent("Max_TimeMazeA_EnterFirstTime", DEPizarroAnimation.Surprised, false);
                // Recorded straight after sending, so re-entering the TimeMaze never repeats the
                // message.
                NextRoomsPersistenceRepository.Instance.SetHasSeenPizarroTimeMazeDialogue(true);
            }
        }
    }
}
