/*
 * Max's prologue puzzle ties the maze screen saver to reading a storyteller file. On
 * initialization it closes any Settings windows, runs lockToMazeActions if the STP was read
 * earlier and the maze is not already the screen saver, and starts a three-minute reminder.
 * Reading the STP locks the maze, and so does opening the source-code window for
 * prologue/desperate_steps.npg. Either one stores the read flag, cancels the reminder and runs the
 * same actions. stpReminderCts is shared by the timer and CancelStpReminderTimer, which runs on
 * restart, on reading, on completion and on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Event;
using OS;
using OS.ScreenSaver;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using SODefinitions.Puzzle;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Puzzles.Maximus.Introduction
{
    [CreateAssetMenu(fileName = "M-XMazeScreenSaver", menuName ="DEPuzzle/Max/M-XMazeScreenSaver", order = 1)]
    public class DEPuzzleMazeScreenSaver : DEPuzzle
    {
        /// <summary>
        /// Assigned in the inspector and run from initialization and from both read paths.
        /// </summary>
        [SerializeField] private ActionContainer lockToMazeActions;
        [SerializeField] private string storyTellerFilePath;
        
        /// <summary>
        /// Compared against the spawned window's Filepath, while storyTellerFilePath is compared
        /// against file data paths.
        /// </summary>
        private const string StoryTellerSourceCodeFilePath =
            "prologue/desperate_steps.npg";

        [Tooltip("Minutes to wait before Pizarro reminds the player to read the maze screen saver STP.")]
        private const float StpReminderDelayMinutes = 3f;
        private const string PizarroStpReminderDialogueId = "MAX_HaventReadMazeStp";
        private const DEPizarroAnimation StpReminderAnimation = DEPizarroAnimation.Ahem;

        /// <summary>
        /// Only one reminder is live at a time; each start replaces this source.
        /// </summary>
        private CancellationTokenSource stpReminderCts;

        public override List<DEUser> User => new List<DEUser> { DEUser.Maximus };

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            
            // close settings window if currently open
            var settingsWindows = Windows.DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Settings);
            if (settingsWindows.Any())
            {
                // Every open Settings window is closed with the close-button animation.
                settingsWindows.ForEach(x => x.CloseWindow(Windows.DEWindowCloseAnimation.CloseButtonAnimation, false, false));
            }

            // if already read stp, switch to maze and lock it
            var shouldLockToMaze = NextRoomsPersistenceRepository.Instance.HasReadScreenSaverMazeStp() &&
                                   ControlPanelController.Instance.GetCurrentScreenSaver() !=
                                   DEScreenSaver.Maze;

            // For example, with the STP read but the screen saver already Maze, no actions run.
            if (shouldLockToMaze)
            {
                await lockToMazeActions.RunActionsAsUniTask();
            }

            // start timer if haven't read the stp
            StartStpReminderTimer();
        }

        private async void StartStpReminderTimer()
        {
            // Cancelling first means a second initialization cannot leave two reminders pending.
            CancelStpReminderTimer();

            stpReminderCts = new CancellationTokenSource();
            var token = stpReminderCts.Token;

            // SuppressCancellationThrow gives true on cancellation instead of throwing, so a
            // cancelled wait just returns.
            var canceled = await UniTask
                .Delay(System.TimeSpan.FromMinutes(StpReminderDelayMinutes),
                    cancellationToken: token)
                .SuppressCancellationThrow();

            if (canceled) return;
            // Even if the wait was not cancelled, no reminder is sent once the read flag is set.
            if (NextRoomsPersistenceRepository.Instance.HasReadScreenSaverMazeStp()) return;

            DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroStpReminderDialogueId,
                StpReminderAnimation);
        }

        private void CancelStpReminderTimer()
        {
            // Safe to call repeatedly; after the first call the source is null and the rest is
            // skipped.
            if (stpReminderCts == null) return;
            stpReminderCts.Cancel();
            stpReminderCts.Dispose();
            stpReminderCts = null;
        }

        public override void OnDestroy()
        {
            CancelStpReminderTimer();
            base.OnDestroy();
        }

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("MAX_TalkToMe_Prologue", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues =>
            new()
            {
                new DEPizarroSystemTipDialogue("Max_Tip_Prologue", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("Max_Tip_General_1", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
            };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_Prologue", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_1", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // The desktop track is cleared and the reminder stopped before base completion; the
            // skyline track is force-stopped only after base completion returns.
            OS.MusicManagement.MusicManager.Instance.ClearDesktopTrack();
            CancelStpReminderTimer();

            yield return base.CompletePuzzle(isDebug);

            OS.MusicManagement.MusicManager.Instance.ForceStopTrack(Audio.DETrackId.MaxPrologueSkyline);
        }

        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            
            // read storyteller file and finished typewriting
            if (osEvent.OSEventType == DEOSEventType.StorytellerTypewriterFinished &&
                osEvent.FileData.file.GetFilepath() == storyTellerFilePath)
            {
                NextRoomsPersistenceRepository.Instance.SetHasReadScreenSaverMazeStp(true);
                CancelStpReminderTimer();
                // lock to maze on stp read
                await lockToMazeActions.RunActionsAsUniTask();
            }

            // if just opened storyteller filePath tracker
            else if (osEvent.OSEventType == DEOSEventType.FileOpened &&
                     osEvent.FileData != null && osEvent.FileData.file.GetFilepath() == storyTellerFilePath)
            {
                // Opening the file only records that it was opened; the read flag waits for the
                // typewriter to finish.
                NextRoomsPersistenceRepository.Instance.SetHasOpenedScreenSaverMazeStp(true);
            }

            else if (osEvent.OSEventType == DEOSEventType.WindowSpawned 
                     && osEvent.SoftwareType == DESoftwareType.StorytellerSourceCode
                     && osEvent.WindowController && osEvent.WindowController.Filepath == StoryTellerSourceCodeFilePath)
            {
                // Opening this source-code window counts as reading the STP, so it takes the same
                // steps as the typewriter path.
                NextRoomsPersistenceRepository.Instance.SetHasReadScreenSaverMazeStp(true);
                CancelStpReminderTimer();
                await lockToMazeActions.RunActionsAsUniTask();
            }
        }
    }
}
