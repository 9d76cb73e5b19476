/*
 * Runs the safe-mode puzzle for the Maximus archive. It reacts to OS events (file opened, file
 * clicked, session loaded) and to file-explorer navigation. Clicking the Maximus folder steps
 * through four Pizarro dialogues, counted in gatekeepAttemptIndex, until a stored flag ends the
 * sequence. Opening the cutscene file or the note runs an inspector-assigned action list next to a
 * short screen glitch, and the glitch sound is stopped once the same duration has passed.
 * Navigating to the archived files folder closes every archive window but one and pins that one
 * open. InitializePuzzle subscribes to the explorer observer and OnDestroy unsubscribes, so the
 * two must stay paired.
 */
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
    /// The attribute lets instances of this puzzle be created as assets from the editor menu, and
    /// the serialized action lists below are filled in on that asset.
    /// </summary>
    [CreateAssetMenu(fileName = "SafeMode2Max", menuName = "DEPuzzle/Guppy/SafeMode2Max", order = 1)]
    public class DEPuzzleSafeMode2Max : DEPuzzle, IDESubscriber<DEFileExplorerEvent>
    {
        /// <summary>
        /// A new list is built on every read, so no caller shares or mutates one instance; SafeMode
        /// is the only user it names.
        /// </summary>
        public override List<DEUser> User => new List<DEUser> { DEUser.SafeMode };

        /// <summary>
        /// Runs each time the cutscene file is opened, after its 0.3 s glitch wait has ended.
        /// </summary>
        [SerializeField] private ActionContainer didSeeMaxCutsceneActions;
        /// <summary>
        /// Runs each time the note is opened, before the music change and the glitch.
        /// </summary>
        [SerializeField] private ActionContainer didReadMaxNoteActions;

        /// <summary>
        /// These paths are compared with GetFilepath() of opened or clicked files and with window
        /// filepaths, so they must match those strings exactly; the folder paths double as click
        /// targets and as window lookup keys.
        /// </summary>
        private const string MaxCutsceneFilepath = "userMaximus/NR-CONV-031497.short";
        private const string MaxNoteFilepath = "userMaximus/README_DAD.npg";
        private const string ArchivedFilesFilepath = "desktopExplorer/archivedFiles.folder";
        private const string UserAdminFilepath = "archivedFiles/userAdmin.folder";
        private const string UserHalibutFilepath = "archivedFiles/userHalibut.folder";
        private const string UserMaxFilepath = "archivedFiles/userMaximus.folder";

        /// <summary>
        /// Dialogue ids for the four gatekeep steps, chosen by gatekeepAttemptIndex values 0
        /// through 3.
        /// </summary>
        private readonly string pizarroGatekeep0DialogueId = "SAFE_MAX_duringFolder1";
        private readonly string pizarroGatekeep1DialogueId = "SAFE_MAX_duringFolder2";
        private readonly string pizarroGatekeep2DialogueId = "SAFE_MAX_duringFolder3";
        private readonly string pizarroGatekeep3DialogueId = "SAFE_MAX_duringFolder4";

        // Guppy Persistence
        private int gatekeepAttemptIndex;

        /// <summary>
        /// Subscribing here is what makes ReceiveMessage(DEFileExplorerEvent) fire. The index reset
        /// restarts the gatekeep at step 0 on every initialization, while the stored
        /// HasSeenPizarroMaxGatekeep flag decides whether the steps run at all.
        /// </summary>
        public override void InitializePuzzle()
        {
            base.InitializePuzzle();

            DEFileExplorerObserver.Instance.AddSubscriber(this);
            gatekeepAttemptIndex = 0; // Needs to be initialized immediately, because otherwise doesn't work with Guppy's persistence
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Mirrors the AddSubscriber call in InitializePuzzle, so this puzzle stops receiving
            // explorer events once it is destroyed.
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Because this is async void, each case awaits its glitch delay without blocking the
        /// sender, so another event can be handled while an earlier one is still waiting.
        /// </summary>
        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            switch (osEvent.OSEventType)
            {
                case DEOSEventType.FileOpened:
                    switch (osEvent.FileData.file.GetFilepath())
                    {
                        // Opening the Maximus folder closes any open Pizarro windows and
                        // re-enables input once per closed window; with no Pizarro window open,
                        // input is left unchanged.
                        case UserMaxFilepath:
                            foreach (var win in DEWindowManager.Instance.GetAllWindowInstancesForFilepath("soft_Pizarro"))
                            {
                                win.CloseWindow();
                                DEInput.InputController.Instance.SetInputInteractable(true);
                            }
                            break;
                        case MaxCutsceneFilepath:
                            // The visual and the sound share a 0.3 s duration, and the sound
                            // instance is stopped immediately when the wait ends so that it does
                            // not outlast the visual.
                            PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(0.3f);
                            var evtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                            await UniTask.WaitForSeconds(0.3f);
                            evtInstance.stop(STOP_MODE.IMMEDIATE);

                            didSeeMaxCutsceneActions.RunActions();
                            break;
                        case MaxNoteFilepath:
                            didReadMaxNoteActions.RunActions();
                            
                            MusicManager.Instance.PlayMainTrack(Audio.DETrackId.MaximusChronolog, StringConstants.UserConstants.MaximusChronologTrackTitle);

                            PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(0.3f);
                            var secondEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                            await UniTask.WaitForSeconds(0.3f);
                            secondEvtInstance.stop(STOP_MODE.IMMEDIATE);

                            // The flag is written only on the first read; later opens find it
                            // already set and skip the write.
                            if (!Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetSM_HasReadMaxNote())
                            {
                                Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.SetSM_HasReadMaxNote(true);
                            }

                            // This is sent after the flag is stored, so the reload happens with
                            // the note already marked as read.
                            DEOSEvent.Sender.SendFileSystemReloadWithOperationType(DEOSFileOperationType.FileWritten, null, false); // Forces re-render of cut scene
                            break;
                    }
                    break;
                case DEOSEventType.SessionFinishedLoading:
                    PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(1);
                    DENotificationEvent.Sender.SendInfoAlert("SafeModeInitTitle", "SafeModeInitBody", WindowSpawningType.Centered);
                    break;
                case DEOSEventType.ClickedOnFile:
                    // Once the fourth step has set the stored flag, every later click returns here
                    // before any path check.
                    if (Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasSeenPizarroMaxGatekeep())
                        return;

                    if (osEvent.FileData.file.GetFilepath() == UserMaxFilepath)
                    {
                        // Each click on the folder plays one step. Steps 0 and 1 use 0.3 s
                        // effects, step 2 uses 0.5 s, and step 3 uses the mega glitch and sets the
                        // stored flag instead of incrementing. Example: four clicks play
                        // duringFolder1 to duringFolder4 in turn, and a fifth click returns at the
                        // flag check.
                        switch (gatekeepAttemptIndex)
                        {
                            case 0:
                                PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(0.3f);
                                DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep0DialogueId,
                                    DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
                                var secondEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                await UniTask.WaitForSeconds(0.3f);
                                secondEvtInstance.stop(STOP_MODE.IMMEDIATE);
                                // The index is incremented only after the wait, so the next step
                                // is played on the next click.
                                gatekeepAttemptIndex++;
                                break;

                            case 1:
                                PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(
                                    0.3f);
                                DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep1DialogueId,
                                    DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
                                var evtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                await UniTask.WaitForSeconds(0.3f);
                                evtInstance.stop(STOP_MODE.IMMEDIATE);
                                gatekeepAttemptIndex++;
                                break;

                            case 2:
                                PostProcessingVFXController.Instance.TriggerErraticChromaticAberrationWithDuration(
                                    0.5f);
                                DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep2DialogueId,
                                    DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
                                var fourthEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                await UniTask.WaitForSeconds(0.5f);
                                fourthEvtInstance.stop(STOP_MODE.IMMEDIATE);
                                gatekeepAttemptIndex++;
                                break;

                            case 3:
                                PostProcessingVFXController.Instance.TriggerMegaGlitchWithDuration(0.5f);
                                DEPizarroEvent.Sender.SendBlockingMessageEvent(pizarroGatekeep3DialogueId,
                                    DEPizarroAnimation.IdleGlitched, WindowSpawningType.Centered);
                                Progress.SaveData.Tower.GuppyPersistenceRepository.Instance
                                    .SetHasSeenPizarroMaxGatekeep(true); // No need to increment gatekeep index anymore
                                var fifthEvtInstance = Audio.AudioController.Instance.PlayOneShotEvent(Audio.FMODEvents.Instance.guppy_desktopGlitch);
                                await UniTask.WaitForSeconds(0.5f);
                                fifthEvtInstance.stop(STOP_MODE.IMMEDIATE);
                                
                                break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Reacts only to navigation to the archived files folder; every other explorer path is
        /// ignored.
        /// </summary>
        public void ReceiveMessage(DEFileExplorerEvent deEvent)
        {
            if (deEvent.Filepath == ArchivedFilesFilepath)
            {
                var archivedFilesWindow = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(ArchivedFilesFilepath);
                var userAdminFilesWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserAdminFilepath);
                var userHalibutWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserHalibutFilepath);
                var userMaxFilesWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(UserMaxFilepath);

                // The concatenation order decides which window survives. The last element comes
                // from the Halibut windows if any are open, else from Maximus, else from Admin,
                // else from the archived folder itself. Example: one archived-folder window and
                // one Max window leaves the Max window.
                var windowInstances = archivedFilesWindow
                    .Concat(userAdminFilesWindows)
                    .Concat(userMaxFilesWindows)
                    .Concat(userHalibutWindows)
                    .ToArray();

                // That last window is kept and every earlier one is closed.
                var lastOpenedWindow = windowInstances.Last();
                foreach (var win in windowInstances.SkipLast(1))
                {
                    win.CloseWindow();
                }

                lastOpenedWindow.FocusWindow();
                // The surviving window can be neither closed nor minimized, so the archive view
                // stays on screen.
                lastOpenedWindow.SetWindowClosable(false);
                lastOpenedWindow.SetCanMinimizeWindow(false);
            }
        }
    }
}
