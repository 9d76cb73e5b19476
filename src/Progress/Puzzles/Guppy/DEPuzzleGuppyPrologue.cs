/*
 * Runs the opening puzzle for the GMaximus user. On start it reloads the file system, waits for
 * the control panel and applies the Shells wallpaper, then uses saved progress to either disable
 * the taskbar or restore the pending-entry state. The first file click switches to the corrupted
 * desktop and reopens the desktop explorer, then blocks the player with a message and a persistent
 * notification until a chronolog entry is written. While the eighth-entry cutscene plays,
 * chronolog events are answered with highlights that steer the player to the right tab, button and
 * entry. persistentNotificationId carries the notification from the handler that raised it to its
 * dismissal in the cutscene handler and in CompletePuzzle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cutscene;
using Cysharp.Threading.Tasks;
using Event;
using Event.Chronolog;
using FMOD.Studio;
using Files;
using Models;
using OS;
using OS.Daemon;
using Program;
using Program.Chronolog;
using Progress.Puzzles.Guppy;
using Progress.SaveData.Tower;
using Settings;
using SODefinitions.Puzzle;
using UnityEngine;
using Windows;

namespace Progress.Puzzles.Guppy
{
    [CreateAssetMenu(fileName = "G-Prologue", menuName = "DEPuzzle/Guppy/G-Prologue", order = 1)]
    public class DEPuzzleGuppyPrologue : DEPuzzle, IDESubscriber<DEChronologEvent>,  IDESubscriber<DECutsceneEvent>
    {
        /// <summary>
        /// Clicking one of these paths triggers the gatekeeping messages, but only after the
        /// desktop is corrupted and before the entry cutscene has finished. Membership is an exact
        /// string match on the clicked file's path.
        /// </summary>
        private readonly List<string> gatedFilepaths = new() { "desktopExplorer/diveIn.folder", "desktopExplorer/maelstrom.stp" };
        /// <summary>
        /// Windows open on this path are closed on completion. It is serialized, so the asset can
        /// override the default, which is also one of the gated paths.
        /// </summary>
        [SerializeField] private string diveInFilepath = "desktopExplorer/diveIn.folder";
        [SerializeField] private UnityEngine.Sprite eyeBgSprite;

        public override List<DEUser> User
        {
            // A new single-entry list is built on every read.
            get => new(){ DEUser.GMaximus };
        }
        
        private const string PizarroPrologueIntro1Id = "GUP_Prologue_IntroGateKeep1";
        private const string PizarroPrologueIntro2Id = "GUP_Prologue_IntroGateKeep2";
        private const string PizarroPrologueIntro3Id = "GUP_Prologue_IntroGateKeep3";
        private const string GuppyEntryWrittenFilePath = "guppyChrono/guppy8_ans.res";

        /// <summary>
        /// Holds the id returned when the persistent notification is sent. The cutscene handler
        /// sets it to "" after dismissing, and CompletePuzzle checks for that value before
        /// dismissing again.
        /// </summary>
        private string persistentNotificationId;
        /// <summary>
        /// Counts gated-file clicks. At 0 the second intro message is shown and the counter moves
        /// to 1. At 1 the third message is shown on every later click and the counter does not
        /// increase further. InitializePuzzle resets it to 0.
        /// </summary>
        private int gatekeepAttemptIndex;
        /// <summary>
        /// Read from persistence during init. It decides whether selecting the Guppy tab highlights
        /// the writing control or the already written entry.
        /// </summary>
        private bool hasWrittenDialogue;
        
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload));
            // The wallpaper and window work below needs a configured control panel. Because the
            // method is async void, callers of InitializePuzzle return before this await
            // completes.
            await ControlPanelController.Instance.OnConfiguredTask;
            
            SetHalWallpaper();
            
            DEChronologObserver.Instance.AddSubscriber(this);
            DECutsceneObserver.Instance.AddSubscriber(this);
            gatekeepAttemptIndex = 0;
            hasWrittenDialogue = GuppyPersistenceRepository.Instance.GetHasWrittenGuppyEighthEntry();

            // The corrupted desktop has been seen but the entry cutscene is unfinished, so the
            // player is mid-prologue. Chronolog windows are closed and the notification is raised
            // again so the player is sent back to write the entry.
            if (GuppyPersistenceRepository.Instance.GetHasSeenFirstTimeCorruptedDesktop() &&
                !GuppyPersistenceRepository.Instance.GetHasFinishedGuppyEighthEntryCutscene())
            {
                // Close all Chrono windows
                var chronoWindows = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog);
                if ( chronoWindows.Any() )
                {
                    chronoWindows.ForEach( x => x.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation));
                }
                
                // Spawn Persistent Notification
                persistentNotificationId = DESysNotificationEvent.Sender.SendPersistentSystemNotificationEvent(
                    DESystemNotificationType.NewChronologEntry,
                    "SysNotifWriteChronologEntryBody");
            }
            // We have to disable taskbar if desktop hasn't been corrupted
            else if (!GuppyPersistenceRepository.Instance.GetHasSeenFirstTimeCorruptedDesktop())
            {
                // The taskbar is found by GameObject name, and the null-conditional calls make a
                // missing taskbar a no-op. The first file click turns it back on.
                TaskbarController taskbarController = GameObject.Find("Taskbar")?.GetComponent<TaskbarController>();
                taskbarController?.SetTaskbarInteractable(false);
            }
        }

        public override System.Collections.IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // The id is "" once the cutscene handler has dismissed the notification, so a second
            // dismissal is skipped in that case.
            if (persistentNotificationId != "")
            {
                // Persistent notification should be dismissed
                DESysNotificationEvent.Sender.SendDismissPersistentSystemNotificationEvent(persistentNotificationId);
            }

            // Close all diveIn windows
            var diveWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(diveInFilepath);
            diveWindows.ForEach(x => x.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation));

            // Do base class complete logic
            return base.CompletePuzzle(isDebug);
        }

        public override void OnDestroy()
        {
            // Leaves both observers joined in InitializePuzzle, so they stop delivering events to
            // this asset.
            base.OnDestroy();
            DECutsceneObserver.Instance.DeleteSubscriber(this);
            DEChronologObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            // Every chronolog event is ignored unless the eighth-entry cutscene is the one
            // currently playing.
            if (CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.GuppyEighthChronoEntry)
            {
                return;
            }
            switch (deEvent.Type)
            {
                case DEChronologEventType.DidSelectJournalTab:
                    // If the wrong journal tab was selected, the Guppy tab is highlighted. On the
                    // Guppy tab, the writing control is highlighted if no entry has been written
                    // yet, otherwise the written answer file.
                    if (deEvent.ChronoUser != ChronologUser.Guppy)
                    {
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                    }
                    else
                    {
                        if (!hasWrittenDialogue)
                        {
                            DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                        }
                        else
                        {
                            DEChronologEvent.Sender.SendHighlightEntryEvent(GuppyEntryWrittenFilePath, ChronologUser.Guppy);
                        }
                    }
                    break;
                case DEChronologEventType.DidClickOnJournalDialogButton:
                    // The written flag is persisted before the track trigger fires.
                    GuppyPersistenceRepository.Instance.SetHasWrittenGuppyEighthEntry(true);
                    
                    // It's possible that when triggering another subscriber didn't get the chance to subscribe to the track trigger event
                    DETrackTriggerEvent.Sender.SendTrackTriggerEvent();
                    break;
                case DEChronologEventType.FinishedReadingEntry:
                    // Only finishing the written answer entry resumes the paused cutscene; other
                    // entries finished during the cutscene do nothing. The saved finished flag
                    // then stops both the init branch and the click branch from gating again.
                    if (deEvent.SelectedEntryFilepath == GuppyEntryWrittenFilePath)
                    {
                        // Reward dialogue has been displayed
                        CutsceneController.Instance.ResumeCutscene();
                        GuppyPersistenceRepository.Instance.SeHasFinishedGuppyEighthEntryCutscene(true);
                    }
                    break;
                case DEChronologEventType.EntrySelected:
                    // Respawns write button 1 with its label key on the base entry. It points at
                    // the answer file path that the later highlight and finished-reading steps
                    // compare against.
                    if (deEvent.SelectedEntryFilepath == "guppyChrono/guppy8.res")
                    {
                        // Fungus lost reference as old window got closed
                        DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(1, "GUPPY_8_WRITEBTN_1", GuppyEntryWrittenFilePath);
                    }
                    break;
            }
        }

        public void ReceiveMessage(DECutsceneEvent deEvent)
        {
            if (deEvent.EventType != DECutsceneEventType.CutsceneFinished)
            {
                return;
            }
            
            if (deEvent.Cutscene == DECutscene.GuppyEighthChronoEntry)
            {
                // An empty id is only logged. The dismissal is still sent and the id cleared,
                // which CompletePuzzle then checks.
                if (persistentNotificationId == "")
                {
                    Debug.LogError($"{nameof(DEPuzzleGuppyPrologue)}: persistent notification not initialized");
                }
                
                // Cutscene is done, remove persistent notification if there is any
                DESysNotificationEvent.Sender.SendDismissPersistentSystemNotificationEvent(persistentNotificationId);
                persistentNotificationId = "";
            }
        }

        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            // Base handling runs first. Only ClickedOnFile is acted on here, and the event's file
            // is read only in the gated branch.
            base.ReceiveMessage(osEvent);

            if (osEvent.OSEventType == DEOSEventType.ClickedOnFile)
            {
                // Any file click before the corruption starts this branch. The flag is saved
                // before the first await, so clicks arriving while the awaits below are pending
                // take the gating branch instead.
                if (!GuppyPersistenceRepository.Instance.GetHasSeenFirstTimeCorruptedDesktop())
                {
                    // User has clicked diveIn folder for the first time, transform to corrupted wallpaper
                    WindowSpawnerController.Instance.CloseAllTabs();
                    GuppyPersistenceRepository.Instance.SetHasSeenFirstTimeCorruptedDesktop(true);
                    DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload));
                    // Forget starts the wallpaper sequence without awaiting it, so the steps below
                    // continue while the glitch runs.
                    SwitchWallpaper().Forget();

                    TaskbarController taskbarController = GameObject.Find("Taskbar")?.GetComponent<TaskbarController>();
                    taskbarController?.SetTaskbarInteractable(true);

                    // Open Desktop Explorer with target file pre-selected
                    var desktop = await FileIO.ReadFileFromFilePath("desktop/desktopExplorer.folder");
                    // Reads the desktop explorer folder file and opens it as a file-explorer
                    // window on its own path.
                    await desktop.data.OpenFileAction(new WindowRecipe(DESoftwareType.FileExplorer, desktop.GetFilepath()));

                    // Close Chrono window if there is one
                    var chronoWindows = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog);
                    if ( chronoWindows.Any() )
                    {
                        chronoWindows.ForEach( x => x.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation));
                    }
                    
                    // Prevent user from exiting until they write chronolog entry
                    DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroPrologueIntro1Id, DEPizarroAnimation.None);
                    persistentNotificationId = DESysNotificationEvent.Sender.SendPersistentSystemNotificationEvent(
                        DESystemNotificationType.NewChronologEntry,
                        "SysNotifWriteChronologEntryBody");
                }
                else if (!GuppyPersistenceRepository.Instance.GetHasFinishedGuppyEighthEntryCutscene())
                {
                    // Tell user that it's dangerous
                    if (gatedFilepaths.Contains(osEvent.FileData.file.GetFilepath()))
                    {
                        // Example: the first gated click shows Intro2 with a wink and sets the
                        // counter to 1. The second and every later click shows Intro3 with a mad
                        // animation.
                        switch (gatekeepAttemptIndex)
                        {
                            case 0:
                                DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroPrologueIntro2Id, DEPizarroAnimation.Wink);
                                gatekeepAttemptIndex += 1;
                                break;
                            case 1:
                                DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroPrologueIntro3Id, DEPizarroAnimation.Mad);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Shells wallpaper is applied only before the corrupted desktop has been seen; after
        /// that the current background is left alone.
        /// </summary>
        private void SetHalWallpaper()
        {
            // Skip if user is already at corrupted desktop
            if (GuppyPersistenceRepository.Instance.GetHasSeenFirstTimeCorruptedDesktop())
            {
                return;
            }
            
            DEWallpaperMetadata cachedMetaData = ControlPanelController.Instance.GetDesktopWallpaperFromEnum(DEDesktopWallpaper.Shells);
            ControlPanelController.Instance.SetBackgroundImage(
                cachedMetaData.sprite,
                Color.white);
        }

        private async UniTask SwitchWallpaper()
        {
            // The configured wallpaper is read before the eye sprite replaces it, so it can be
            // restored after the glitch. The eye shows for 0.6 s while the distortion runs 0.8 s,
            // so the wallpaper returns before the distortion ends.
            var selectedWallpaper = DESettingsProvider.MAX_WALLPAPER.GetValue();
            ControlPanelController.Instance.SetBackgroundImage(eyeBgSprite, Color.white, isCustom: false);

            // Little glitch
            AudioController.PlayOneShot(FMODEvents.Instance.shortGlitchSound, .1f);
            PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(0.8f);
            await UniTask.Delay(TimeSpan.FromSeconds(0.6f), ignoreTimeScale: false);
            
            ControlPanelController.Instance.SetDesktopWallpaper(selectedWallpaper);
        }
    }
}
