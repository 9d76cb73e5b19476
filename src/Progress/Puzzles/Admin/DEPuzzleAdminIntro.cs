/*
 * Drives the admin tower intro, which guides the player to write a seventh Guppy chronolog entry.
 * Setup subscribes to chronolog, cutscene and terminal events and puts the desktop explorer shell
 * file on the desktop if it is absent. Before that entry is written, a valid Start terminal
 * command closes open Chronolog windows and posts one persistent notification, and repeat Start
 * commands also send a blocking gatekeep message. When the TowerGuppyChronolog cutscene starts,
 * the notification is dismissed. During that cutscene, chronolog events steer highlights and
 * resume the cutscene. OnDestroy removes all three subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Event;
using Event.Chronolog;
using Event.Tower;
using Files;
using Models;
using OS.MusicManagement;
using Program;
using Progress.SaveData.Tower;
using Sirenix.Utilities;
using StringConstants;
using UnityEngine;
using Windows;
using Object = UnityEngine.Object;

namespace Progress.Puzzles.Admin
{
    [CreateAssetMenu(fileName = "A-TowerIntro", menuName = "DEPuzzle/Admin/TowerIntro", order = 1)]
    public class DEPuzzleAdminIntro : DEPuzzle, IDESubscriber<DEChronologEvent>, IDESubscriber<DECutsceneEvent>,
        IDESubscriber<Event.DETerminalEvent>
    {
        public override List<DEUser> User => new() { DEUser.Admin };

        private const string PizarroGatekeep0DialogueId = "ADM_TowerIntro_Gatekeep";
        /// <summary>
        /// Target of the spawned writing button, and the entry highlighted once writing has been
        /// recorded.
        /// </summary>
        private const string GuppyEntryWrittenFilePath = "guppyChrono/guppy7_ans.res";

        /// <summary>
        /// Holds the id returned when the persistent notification was posted, and is empty while
        /// none is showing. TriggerChronoNotification sets it and CutsceneStarted clears it.
        /// </summary>
        private string persistentNotificationId;
        /// <summary>
        /// This flag is not persisted and is reset on every initialization, so the gatekeep message
        /// can only appear from the second Start command in a session.
        /// </summary>
        private bool gatekeepAttempted;
        /// <summary>
        /// Read once at initialization, and this class never changes it afterwards.
        /// </summary>
        private bool hasWrittenDialogue;

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();

            persistentNotificationId = "";
            gatekeepAttempted = false;
            hasWrittenDialogue = TowerPersistenceRepository.Instance.GetHasWrittenGuppySeventhEntry();

            MusicManager.Instance.ClearDesktopTrack();

            // These subscriptions are made before the first await, so events that arrive while the
            // file check is pending are already handled.
            DEChronologObserver.Instance.AddSubscriber(this);
            DECutsceneObserver.Instance.AddSubscriber(this);
            DETerminalObserver.Instance.AddSubscriber(this);

            // If the desktop copy is missing, the shell file is read from its source path,
            // re-parented to the desktop directory and written there with a FileWritten operation.
            bool desktopFileExists = await FileIO.FileExists("desktop/desktopExplorer.nsh");
            if (!desktopFileExists)
            {
                DEFile desktopExplorerShellFile =
                    await FileIO.ReadFileFromFilePath(FileSysConstants.Admin.desktopExplorerShellFilepath);
                desktopExplorerShellFile.parentDirectoryID = FileSysConstants.DesktopDirectory;

                await FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory,
                    desktopExplorerShellFile,
                    DEOSFileOperationType.FileWritten);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            DECutsceneObserver.Instance.DeleteSubscriber(this);
            DEChronologObserver.Instance.DeleteSubscriber(this);
            DETerminalObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            // Every chronolog event is ignored unless the TowerGuppyChronolog cutscene is playing.
            if (CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.TowerGuppyChronolog)
                return;

            switch (deEvent.Type)
            {
                case DEChronologEventType.DidSelectJournalTab:
                    // Selecting any other tab re-highlights the Guppy tab. Selecting Guppy
                    // highlights the writing control until writing is recorded, and the written
                    // entry after that.
                    if (deEvent.ChronoUser != Program.Chronolog.ChronologUser.Guppy)
                    {
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(Program.Chronolog.ChronologUser.Guppy);
                    }
                    else if (!hasWrittenDialogue)
                    {
                        DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                    }
                    else
                    {
                        DEChronologEvent.Sender.SendHighlightEntryEvent(
                            GuppyEntryWrittenFilePath,
                            Program.Chronolog.ChronologUser.Guppy);
                    }
                    break;

                case DEChronologEventType.DidClickOnJournalDialogButton:
                    TowerPersistenceRepository.Instance.SetHasWrittenGuppySeventhEntry(true);
                    break;

                case DEChronologEventType.FinishedReadingEntry:
                    // Contains matches both guppy7.res and guppy7_ans.res, so finishing either
                    // entry resumes the cutscene.
                    if (deEvent.SelectedEntryFilepath.Contains("guppyChrono/guppy7"))
                    {
                        CutsceneController.Instance.ResumeCutscene();
                    }
                    break;

                case DEChronologEventType.EntrySelected:
                    // An exact match, so only the original entry spawns the write button, and its
                    // output goes to GuppyEntryWrittenFilePath.
                    if (deEvent.SelectedEntryFilepath == "guppyChrono/guppy7.res")
                    {
                        DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(
                            1,
                            "GUPPY_7_WRITEBTN_1",
                            GuppyEntryWrittenFilePath);
                    }
                    break;
            }
        }

        public void ReceiveMessage(DECutsceneEvent deEvent)
        {
            switch (deEvent.EventType)
            {
                case DECutsceneEventType.CutsceneStarted:
                    if (deEvent.Cutscene != DECutscene.TowerGuppyChronolog)
                        return;

                    // An empty id means the cutscene started with no prior Start command. The
                    // error is logged, but the dismiss is still sent and the id reset.
                    if (persistentNotificationId == "")
                    {
                        Debug.LogError("DEPuzzleAdminIntro: persistent notification not initialized");
                    }
                    DESysNotificationEvent.Sender.SendDismissPersistentSystemNotificationEvent(persistentNotificationId);
                    persistentNotificationId = "";
                    break;

                case DECutsceneEventType.CutsceneFinished:
                    // This runs for any finished cutscene, not only TowerGuppyChronolog.
                    DETowerRoomEvent.Sender.SendUpdatedCurrentRoomCommands();
                    break;
            }
        }

        public void ReceiveMessage(DETerminalEvent deEvent)
        {
            if (deEvent.EventType != DETerminalEventType.InterpretedValidCommand)
                return;

            // Check that the chronolog hasn't been written in yet
            if (TowerPersistenceRepository.Instance.GetHasWrittenGuppySeventhEntry() is true)
                return;

            // Listen for the 'Start' command
            if (deEvent.CommandType == SODefinitions.TerminalSO.TerminalCommandType.Start)
            {
                // For example, two Start commands give one notification and one gatekeep message.
                // The first Start only sets the flag.
                TriggerChronoNotification();

                if (gatekeepAttempted)
                {
                    DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroGatekeep0DialogueId,
                        DEPizarroAnimation.IdleGlitched);
                }
                gatekeepAttempted = true;
            }
        }

        private void TriggerChronoNotification()
        {
            List<WindowController> windows = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog);
            if (windows.Any())
            {
                windows.ForEach(x =>
                {
                    x.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
                });
            }

            // A new notification is posted only while no id is held, so repeated Start commands
            // never stack notifications.
            if (persistentNotificationId.IsNullOrWhitespace())
            {
                persistentNotificationId = DESysNotificationEvent.Sender.SendPersistentSystemNotificationEvent(DESystemNotificationType.NewChronologEntry, 
                    "SysNotifWriteChronologEntryBody");
            }
        }
    }
}
