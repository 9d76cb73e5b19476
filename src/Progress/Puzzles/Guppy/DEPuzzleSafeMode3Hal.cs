/*
 * Runs the safe-mode puzzle for the Halibut archive, listening to OS, Chronolog, file-explorer and
 * terminal events. Finishing the typewriter display of any of three story files plays a glitch and
 * runs that file's action list, unless its stored read flag is set. Clicking or opening the
 * Halibut folder, clicking the module file, and choosing the module uninstall option each show a
 * Pizarro dialogue; the first three are gated by in-memory flags that InitializePuzzle resets.
 * Selecting the final Halibut Chronolog entry starts the Halibut cutscene, and finishing that
 * entry stores a seen flag and resumes the cutscene. At initialization the puzzle writes that
 * entry into the Halibut directory if it is absent, and the archive-window pinning follows the
 * same steps as the Maximus puzzle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Cysharp.Threading.Tasks;
using Event;
using Event.Chronolog;
using FMOD.Studio;
using Files;
using Models;
using OS.Daemon;
using OS.MusicManagement;
using Program;
using Program.Chronolog;
using SODefinitions.Puzzle;
using UnityEngine;
using UnityEngine.Serialization;
using Windows;

namespace Progress.Puzzles.Guppy
{
    /// <summary>
    /// The attribute lets instances of this puzzle be created as assets from the editor menu; the
    /// four action lists are assigned on that asset.
    /// </summary>
    [CreateAssetMenu(fileName = "SafeMode3Hal", menuName = "DEPuzzle/Guppy/SafeMode3Hal", order = 1)]
    public class DEPuzzleSafeMode3Hal : DEPuzzle, IDESubscriber<DEChronologEvent>, IDESubscriber<DEFileExplorerEvent>, IDESubscriber<DETerminalEvent>
    {
        /// <summary>
        /// A new list is built on each read; SafeMode is the only user it names.
        /// </summary>
        public override List<DEUser> User => new List<DEUser> { DEUser.SafeMode };

        /// <summary>
        /// Runs when FinishedReadingEntry reports the final entry, before the seen flag is stored.
        /// </summary>
        [SerializeField] private ActionContainer didReadHalChronoActions;
        /// <summary>
        /// Each story action list runs after its glitch wait, and only while the matching stored
        /// read flag is unset.
        /// </summary>
        [SerializeField] private ActionContainer didReadHalStory1Actions;
        [SerializeField] private ActionContainer didReadHalStory2Actions;
        [SerializeField] private ActionContainer didReadHalStory3Actions;

        /// <summary>
        /// Compared with GetFilepath() of files in the Halibut directory and with the entry
        /// filepaths that Chronolog events carry. The filename and the res type built in
        /// CheckForChronoEntryExistence match its last segment.
        /// </summary>
        private const string FinalHalEntryFilepath = "userHalibut/05-11-1998.res";

        /// <summary>
        /// Matched on StorytellerTypewriterFinished rather than on file opening, so the actions
        /// follow the full display of a story.
        /// </summary>
        private const string HalStory1Filepath = "userHalibut/stingray_part1.stp";
        private const string HalStory2Filepath = "userHalibut/stingray_part2.stp";
        private const string HalStory3Filepath = "userHalibut/stingray_part3.stp";

        /// <summary>
        /// These are the same window keys as in the Maximus puzzle, and the explorer handler uses
        /// them in the same order.
        /// </summary>
        private const string ArchivedFilesFilepath = "desktopExplorer/archivedFiles.folder";
        private const string UserAdminFilepath = "archivedFiles/userAdmin.folder";
        private const string UserHalibutFilepath = "archivedFiles/userHalibut.folder";
        private const string UserMaxFilepath = "archivedFiles/userMaximus.folder";

        /// <summary>
        /// A click on this file triggers the third dialogue.
        /// </summary>
        private const string deModuleFilepath = "userHalibut/DE-module-mgr.nsh";

        /// <summary>
        /// Dialogue ids by trigger: 0 on a folder click, 1 on a folder open, 2 on a module-file
        /// click, 3 on the uninstall selection.
        /// </summary>
        private readonly string pizarroGatekeep0DialogueId = "SAFE_HAL_duringFolder1";
        private readonly string pizarroGatekeep1DialogueId = "SAFE_HAL_duringFolder2";
        private readonly string pizarroGatekeep2DialogueId = "SAFE_HAL_duringFolder3";
        private readonly string pizarroGatekeep3DialogueId = "SAFE_HAL_duringFolder4";

        // Guppy Persistence
        private bool hasSeenFirstGatekeep, hasSeenSecondGatekeep, hasSeenThirdGatekeep, hasSeenFourthGatekeep;

        /// <summary>
        /// An in-memory guard that stops repeated selections of the final entry from restarting the
        /// cutscene before FinishedReadingEntry stores the persisted flag.
        /// </summary>
        private bool didTriggerHalCutscene;

        /// <summary>
        /// This is async void, so the caller continues once the directory read is awaited.
        /// Subscriptions and the gatekeep flag resets happen synchronously before that first await.
        /// </summary>
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();

            DEFileExplorerObserver.Instance.AddSubscriber(this);
            DEChronologObserver.Instance.AddSubscriber(this);
            DETerminalObserver.Instance.AddSubscriber(this);

            hasSeenFirstGatekeep = false;
            hasSeenSecondGatekeep = false;
            hasSeenThirdGatekeep = false;
            hasSeenFourthGatekeep = false;

            // Skipped once the chrono has been seen, so after that the entry is neither checked
            // for nor recreated.
            if (!Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetSM_HasSeenHalChrono())
            {
                // There's a chance that the chrono entry for the cutscene doesn't exist yet (it's added after starting this puzzle)
                await CheckForChronoEntryExistence();
                didTriggerHalCutscene = false; // Seems like a good idea to override this variable here
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Removes all three subscriptions added in InitializePuzzle.
            DEChronologObserver.Instance.DeleteSubscriber(this);
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
            DETerminalObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// This is async void, so a handler awaiting a glitch delay does not block another event
        /// from being handled.
        /// </summary>
        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            switch (osEvent.OSEventType)
            {
                case DEOSEventType.StorytellerTypewriterFinished:
                    switch (osEvent.FileData.file.GetFilepath())
                    {
                        case HalStory1Filepath:
                            // Skipped when the part 1 stored flag is set. Otherwise a 0.2 s
                            // chromatic glitch and sound play, and the actions run after the wait.
                            if (!Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetSM_HasReadHalStory1())
                            {
                                PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(0.2f);
                                var firstEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                await UniTask.WaitForSeconds(0.2f);
                                firstEvtInstance.stop(STOP_MODE.IMMEDIATE);
                                didReadHalStory1Actions.RunActions();
                            }
                            break;

                        case HalStory2Filepath:
                            // Same gate as part 1, using the part 2 flag and a 0.2 s horizontal
                            // distortion.
                            if (!Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetSM_HasReadHalStory2())
                            {
                                PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(0.2f);
                                Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                var firstEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                await UniTask.WaitForSeconds(0.2f);
                                firstEvtInstance.stop(STOP_MODE.IMMEDIATE);
                                didReadHalStory2Actions.RunActions();
                            }
                            break;

                        case HalStory3Filepath:
                            // Part 3 uses the longer 0.5 s mega glitch before its actions.
                            if (!Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetSM_HasReadHalStory3())
                            {
                                PostProcessingVFXController.Instance.TriggerMegaGlitchWithDuration(0.5f);
                                var firstEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                await UniTask.WaitForSeconds(0.5f);
                                firstEvtInstance.stop(STOP_MODE.IMMEDIATE);
                                didReadHalStory3Actions.RunActions();
                            }
                            break;
                    }
                    break;
                case DEOSEventType.SessionFinishedLoading:
                    PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(1);
                    DENotificationEvent.Sender.SendInfoAlert("SafeModeInitTitle", "SafeModeInitBody", WindowSpawningType.Centered);
                    break;
                case DEOSEventType.ClickedOnFile:
                    if (Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasSeenPizarroMaxGatekeep())
                        return;

                    // The first click on the Halibut folder in this initialization shows
                    // duringFolder1; the flag is set once the 0.3 s wait has ended.
                    if (osEvent.FileData.file.GetFilepath() == UserHalibutFilepath && !hasSeenFirstGatekeep)
                    {
                        PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(0.3f);
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep0DialogueId,
                            DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
                        var firstEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                        await UniTask.WaitForSeconds(0.3f);
                        firstEvtInstance.stop(STOP_MODE.IMMEDIATE);
                        hasSeenFirstGatekeep = true;
                    }
                    else if (osEvent.FileData.file.GetFilepath() == deModuleFilepath && !hasSeenThirdGatekeep) // third = hal module gate
                    {
                        PostProcessingVFXController.Instance.TriggerMegaGlitchWithDuration(0.3f);
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep2DialogueId,
                            DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
                        // The flag is set before the wait, so a repeat click during the glitch
                        // does not replay duringFolder3.
                        hasSeenThirdGatekeep = true;
                        var firstEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                        await UniTask.WaitForSeconds(0.3f);
                        firstEvtInstance.stop(STOP_MODE.IMMEDIATE);
                    }

                    break;
                case DEOSEventType.FileOpened:
                    // Opening the folder is gated separately from clicking it. Example: clicking
                    // then opening the folder shows duringFolder1 and then duringFolder2, and
                    // later clicks or opens show nothing until InitializePuzzle resets the flags.
                    if (osEvent.FileData.file.GetFilepath() == UserHalibutFilepath & !hasSeenSecondGatekeep)
                    {
                        PostProcessingVFXController.Instance.TriggerMegaGlitchWithDuration(0.5f);
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep1DialogueId,
                            DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
                        hasSeenSecondGatekeep = true;
                        var firstEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                        await UniTask.WaitForSeconds(0.5f);
                        firstEvtInstance.stop(STOP_MODE.IMMEDIATE);
                    }

                    break;
            }
        }

        /// <summary>
        /// Stops all sound, passing DEUser.NotSet, and then returns the base completion enumerator
        /// without iterating it here.
        /// </summary>
        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            Audio.AudioController.Instance.StopAllSound(DEUser.NotSet);

            return base.CompletePuzzle(isDebug);
        }

        public async void ReceiveMessage(DEChronologEvent deEvent)
        {
            switch (deEvent.Type)
            {
                case DEChronologEventType.EntrySelected:
                    if(deEvent.SelectedEntryFilepath == FinalHalEntryFilepath)
                    {
                        // The music switches on every selection of the final entry, even when the
                        // guard below returns early.
                        MusicManager.Instance.PlayMainTrack(Audio.DETrackId.HalibutChronolog, StringConstants.UserConstants.HalibutChronologTrackLocKey);

                        // The cutscene starts at most once. It is skipped when the stored flag
                        // says the chrono was seen, or when an earlier selection already set the
                        // in-memory guard.
                        if (Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetSM_HasSeenHalChrono() || didTriggerHalCutscene)
                            return;

                        // The guard is set before the window lookup, so a failed attempt with no
                        // Chronolog window also blocks later attempts until the guard is reset.
                        didTriggerHalCutscene = true;

                        // Takes the Chronolog window whose filepath is soft_Chronolog.
                        // FirstOrDefault yields null when there is none, and the Unity object
                        // truth test catches both null and destroyed windows.
                        var chronoWindow = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog)
                            .FirstOrDefault(win => win.Filepath == "soft_Chronolog");
                        if (!chronoWindow)
                        {
                            Debug.LogWarning("Attempting adm intro cutscene trigger without an open Chronolog instance");
                            return;
                        }

                        // Open Pizarro windows are closed before the cutscene starts.
                        var pizarroWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath("soft_Pizarro");
                        foreach (var window in pizarroWindows)
                        {
                            window.CloseWindow();
                        }
                        // Assigned before PlayCutscene, so the cutscene is linked to the Chronolog
                        // window's GameObject when it starts.
                        CutsceneController.LastSpawnedCutsceneGameObject = chronoWindow.gameObject;
                        CutsceneController.Instance.PlayCutscene(DECutscene.SafeModeHalibut);
                    }
                    break;
                case DEChronologEventType.FinishedReadingEntry:
                    // Runs the actions, stores the seen flag, plays a 0.3 s glitch, and then
                    // resumes the cutscene; the resume comes last so that it follows the glitch.
                    if (deEvent.SelectedEntryFilepath == FinalHalEntryFilepath)
                    {
                        didReadHalChronoActions.RunActions();

                        PostProcessingVFXController.Instance.TriggerMegaGlitchWithDuration(0.3f);
                        // Once this flag is stored, later selections skip the cutscene, and later
                        // initializations skip the entry check.
                        Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.SetSM_HasSeenHalChrono(true);
                        var secondEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                        await UniTask.WaitForSeconds(0.3f);
                        secondEvtInstance.stop(STOP_MODE.IMMEDIATE);

                        CutsceneController.Instance.ResumeCutscene();
                    }

                    break;
                case DEChronologEventType.DidSelectJournalTab: // Hal's chronolog only has one entry; we're going to use the cutscene highlighting mechanism to navigate the user
                    // The navigation highlights apply only while the Halibut cutscene is the one
                    // playing.
                    if (CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.SafeModeHalibut)
                        break;

                    // If another user's journal tab is selected, Halibut's tab is highlighted; if
                    // Halibut's tab is selected, the final entry is highlighted. Example: choosing
                    // a different user highlights Halibut, then choosing Halibut highlights the
                    // entry.
                    if (deEvent.ChronoUser != ChronologUser.Halibut)
                    {
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Halibut);
                    }
                    else
                    {
                        DEChronologEvent.Sender.SendHighlightEntryEvent(FinalHalEntryFilepath, ChronologUser.Halibut);
                    }

                    break;
            }
        }

        public void ReceiveMessage(DEFileExplorerEvent deEvent)
        {
            // Only navigation to the archived files folder is acted on.
            if (deEvent.Filepath == ArchivedFilesFilepath)
            {
                var archivedFilesWindow = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(ArchivedFilesFilepath);
                var userAdminFilesWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserAdminFilepath);
                var userHalibutFilesWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserHalibutFilepath);
                var userMaxFilesWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserMaxFilepath);

                // The same order as the Maximus puzzle: the surviving last window comes from
                // Halibut if any are open, else from Maximus, else from Admin, else from the
                // archived folder.
                var windowInstances = archivedFilesWindow
                    .Concat(userAdminFilesWindows)
                    .Concat(userMaxFilesWindows)
                    .Concat(userHalibutFilesWindows)
                    .ToArray();

                // That last window is kept and every earlier one is closed.
                var lastOpenedWindow = windowInstances.Last();
                foreach (var win in windowInstances.SkipLast(1))
                {
                    win.CloseWindow();
                }

                lastOpenedWindow.FocusWindow();
                // The surviving window cannot be closed or minimized.
                lastOpenedWindow.SetWindowClosable(false);
                lastOpenedWindow.SetCanMinimizeWindow(false);
            }
        }

        /// <summary>
        /// Create the final Hal chronolog entry if it doesn't exist yet
        /// </summary>
        private async UniTask CheckForChronoEntryExistence()
        {
            // Reads the Halibut safe-mode directory and looks for a file whose path equals the
            // final entry path; when one is found the write is skipped, so repeated
            // initializations add no duplicate.
            var directory = await FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.SafeMode
                .UserHalibut);
            var entryExists = directory.fileList.Where(file => file.GetFilepath() == FinalHalEntryFilepath).Any();

            if (entryExists)
                return;

            // The new entry sets its filename and res type to match the last segment of
            // FinalHalEntryFilepath, and its parent to the Halibut directory that was just read.
            var newFile = new DEFile
            {
                filename = "05-11-1998",
                type = DEFileType.res,
                data = new DEEntryRestore
                {
                    ContentLocKey = "HAL_4-5",
                    Content = "HAL_4-5 fallback text",
                    Date = "05-11-1998",
                    OverrideLogInUser = "halibut"
                },
                parentDirectoryID = StringConstants.FileSysConstants.SafeMode.UserHalibut,
                author = "Halibut",
                createdDate = "05-11-1998"
            };

            // Writes into the same directory id that was read above, with the FileWritten
            // operation type.
            await FileIO.WriteFileOnDirectoryByIDAsync(StringConstants.FileSysConstants.SafeMode.UserHalibut,
                newFile, DEOSFileOperationType.FileWritten);
        }

        /// <summary>
        /// The module uninstall button
        /// </summary>
        public async void ReceiveMessage(DETerminalEvent deEvent)
        {
            // Only the Halibut module uninstall selection is handled; every other terminal event
            // returns here.
            if(deEvent.EventType != DETerminalEventType.DidSelectUninstallHalibutModule)
                return;
            
            // Shows duringFolder4 with a 0.6 s glitch and a matching sound on every such
            // selection, because nothing here checks a flag first.
            PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(0.6f);
            DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep3DialogueId,
                DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
            hasSeenFourthGatekeep = true;
            var secondEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
            await UniTask.WaitForSeconds(0.6f);
            secondEvtInstance.stop(STOP_MODE.IMMEDIATE);
        }
    }
}
