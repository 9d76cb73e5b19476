/*
 * Runs the first SafeMode puzzle. On start it glitches the screen, shows an info alert and, while
 * the admin entry is unseen, writes the final admin entry file if the admin folder lacks it.
 * Selecting that entry in Chronolog plays the admin track and, once per session before the seen
 * flag is saved, starts the admin cutscene anchored to the open Chronolog window. Finishing the
 * entry runs the configured actions, plays a short glitch, resumes the cutscene and saves the
 * flag. Opening the archive folder collapses all archive and user-folder windows down to one that
 * can't be closed or minimized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cutscene;
using Cysharp.Threading.Tasks;
using Event;
using Event.Chronolog;
using Files;
using Models;
using OS.Daemon;
using OS.MusicManagement;
using Program;
using Program.Chronolog;
using Progress.SaveData.Tower;
using Settings;
using SODefinitions.Puzzle;
using UnityEngine;
using UnityEngine.UI;
using StringConstants;
using Windows;

namespace Progress.Puzzles.Guppy
{
    [CreateAssetMenu(fileName = "SafeMode1", menuName = "DEPuzzle/Guppy/SafeMode1", order = 1)]
    public class DEPuzzleSafeMode1 : DEPuzzle, IDESubscriber<DEChronologEvent>, IDESubscriber<DEFileExplorerEvent>
    {
        /// <summary>
        /// Actions assigned on the asset, run when the final admin entry has been read to the end.
        /// </summary>
        [SerializeField] private ActionContainer didReadAdminChronoActions;
        private const string FinalAdminEntryFilepath = "userAdmin/09-18-1997.res";
        private const string ArchivedFilesFilepath = "desktopExplorer/archivedFiles.folder";
        private const string UserAdminFilepath = "archivedFiles/userAdmin.folder";
        private const string UserHalibutFilepath = "archivedFiles/userHalibut.folder";
        private const string UserMaxFilepath = "archivedFiles/userMaximus.folder";
        /// <summary>
        /// Stops the admin cutscene from starting twice in one session if the entry is selected
        /// again before the seen flag is saved.
        /// </summary>
        private bool didTriggerAdmCutscene;

        public override List<DEUser> User
        {
            get => new() { DEUser.SafeMode };
        }

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEChronologObserver.Instance.AddSubscriber(this);
            DEFileExplorerObserver.Instance.AddSubscriber(this);
            
            // Glitch them out
            PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(1f);
            
            // Notifies player that the script has changed kernel mode
            DENotificationEvent.Sender.SendInfoAlert("SafeModeInitTitle","SafeModeInitBody");
            
            // The entry file is checked and, if absent, created only while the admin entry is
            // still unseen.
            if (!GuppyPersistenceRepository.Instance.GetSM_HasSeenAdmChrono())
            {
                await CheckForChronoEntryExistence();
                didTriggerAdmCutscene = false;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEChronologObserver.Instance.DeleteSubscriber(this);
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// The method is async void so the finished-reading branch can wait out the glitch before
        /// resuming the cutscene.
        /// </summary>
        public async void ReceiveMessage(DEChronologEvent deEvent)
        {
            switch (deEvent.Type)
            {
                case DEChronologEventType.EntrySelected:
                    if (deEvent.SelectedEntryFilepath == FinalAdminEntryFilepath)
                    {
                        // The track plays on every selection of the entry, even after the cutscene
                        // has been seen.
                        MusicManager.Instance.PlayMainTrack(DETrackId.AdminChronolog, StringConstants.UserConstants.AdminChronologTrackTitle);
                        if (!GuppyPersistenceRepository.Instance.GetSM_HasSeenAdmChrono() && !didTriggerAdmCutscene)
                        {
                            didTriggerAdmCutscene = true;
                            // The cutscene needs the Chronolog window whose path is
                            // "soft_Chronolog". If none is open, the cutscene is not started.
                            var chrono = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog)
                                .FirstOrDefault(win => win.Filepath == "soft_Chronolog" );
                            if (!chrono)
                            {
                                Debug.LogWarning("Attempting adm intro cutscene trigger without an open Chronolog instance");
                                return;
                            }
                            
                            // The cutscene is anchored to this window's game object, which must be
                            // set before PlayCutscene.
                            CutsceneController.LastSpawnedCutsceneGameObject = chrono.gameObject;
                            CutsceneController.Instance.PlayCutscene(DECutscene.SafeModeAdmin);
                        }
                    }
                    break;
                case DEChronologEventType.FinishedReadingEntry:
                    // Continue Cutscene

                    if (deEvent.SelectedEntryFilepath == FinalAdminEntryFilepath)
                    {
                        // The mega glitch and the glitch sound both last 0.3 s. The sound instance
                        // is stopped immediately after the wait, cutting it to match. The cutscene
                        // resumes before the seen flag is saved.
                        didReadAdminChronoActions.RunActions();
                        
                        PostProcessingVFXController.Instance.TriggerMegaGlitchWithDuration(.3f);
                        var instance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.guppy_desktopGlitch);
                        await UniTask.WaitForSeconds(.3f, ignoreTimeScale: false);
                        instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                        
                        CutsceneController.Instance.ResumeCutscene();
                        GuppyPersistenceRepository.Instance.SetSM_HasSeenAdmChrono(true);
                    }
                    break;
                case DEChronologEventType.DidSelectJournalTab:
                    // Tab steering applies only while the admin cutscene plays. Selecting the
                    // wrong tab highlights the Admin tab, and on the Admin tab the final entry is
                    // highlighted.
                    if (CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.SafeModeAdmin)
                    {
                        return;
                    }
                    if (deEvent.ChronoUser != ChronologUser.Admin)
                    {
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Admin);
                    }
                    else
                    {
                        DEChronologEvent.Sender.SendHighlightEntryEvent(FinalAdminEntryFilepath, ChronologUser.Admin);
                    }
                    break;
            }
        }

        public void ReceiveMessage(DEFileExplorerEvent deEvent)
        {
            // Any file explorer event whose path is the archive folder triggers the collapse.
            if (deEvent.Filepath == ArchivedFilesFilepath)
            {
                // All archives are open, we have to reset focus or pick focus window by force
                
                var allArchiveWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(ArchivedFilesFilepath);
                var adminWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserAdminFilepath);
                var halibutWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserHalibutFilepath);
                var maxWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserMaxFilepath);
                // The window that stays open is the last one in this order: archive, admin,
                // maximus, then halibut windows.
                var allWindows = allArchiveWindows.Concat(adminWindows).Concat(maxWindows).Concat(halibutWindows).ToArray();

                WindowController spareWindow = allWindows.Last();
                
                // Close all others
                foreach (var window in allWindows.SkipLast(1))
                {
                    window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                }
                
                // Set as active
                spareWindow.FocusWindow();
                // Safemode file explorer cannot be closable otherwise shenanigans of reopening files will be broken
                spareWindow.SetWindowClosable(false);
                // The kept window is focused and locked open, so it can be neither closed nor
                // minimized.
                spareWindow.SetCanMinimizeWindow(false);
            }
            
        }

        private async UniTask CheckForChronoEntryExistence()
        {
            // Reads the admin directory by id and returns early if any file already has the final
            // entry's path, so an existing entry is not written again.
            var adminFolder = await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.SafeMode.UserAdmin);
            if (adminFolder.fileList.Where(file => file.GetFilepath() == FinalAdminEntryFilepath).Any())
            {
                return;
            }
            // The entry's text comes from a localization key with fallback text, and its log-in
            // user is overridden to "admin".
            DEFile safeModeFinalAdmEntry = new DEFile
            {
                filename = "09-18-1997",
                type = DEFileType.res,
                data = new DEEntryRestore
                {
                    ContentLocKey = "ADMIN_35",
                    Content = "ADMIN_35 fallback text",
                    Date = "09-18-1997",
                    OverrideLogInUser = "admin",
                },
                parentDirectoryID = FileSysConstants.SafeMode.UserAdmin,
                author = "Admin",
                createdDate = "09-18-1997"
            };
            // The entry is written into the same directory id it was looked up in, which is also
            // set as its parent.
            await FileIO.WriteFileOnDirectoryByIDAsync(
                FileSysConstants.SafeMode.UserAdmin, 
                safeModeFinalAdmEntry);
        }
    }
}
