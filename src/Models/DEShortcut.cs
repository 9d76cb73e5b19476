/*
 * Opens a desktop shortcut according to the software type it was built with. OnOpenFile either
 * spawns a software window, or runs a side effect and returns null. The side effects are switching
 * to another user's desktop scene, asking the player to confirm recovering the waste bin, or
 * starting a full-screen safe-mode sequence. For the window path, OnOpenFile first stores a title
 * key and prefab path in instance fields, and ConfigureDefaultSoftware reads them back after the
 * spawn, so the two must run in that order on the same instance.
 */
using System;
using System.Threading.Tasks;
using Audio;
using Cysharp.Threading.Tasks;
using OS.ScreenSaver;
using Progress;
using Progress.SaveData.Tower;
using Utils;
using Windows;
using Program;
using Desktop;
using DEInput;
using Event;
using FMODUnity;
using Files;
using OS;

namespace Models
{
    public class DEShortcut : DEFileData
    {
        public DESoftwareType shortcutSoftware;

        /// <summary>
        /// Set by OnOpenFile just before spawning and read by ConfigureDefaultSoftware afterwards;
        /// they hold only the values for the case opened last.
        /// </summary>
        private string spawnWindowFilepath;
        private string spawnWindowTitle;

        public DEShortcut(DESoftwareType softwareType)
        {
            shortcutSoftware = softwareType;
        }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe)
        {
            // Cases that end in return null open no window, so callers get null for them.
            switch (shortcutSoftware)
            {
                case DESoftwareType.Terminal:
                    spawnWindowTitle = "Terminal_Title";
                    spawnWindowFilepath = "soft_Terminal";
                    break;
                case DESoftwareType.MineSniffer:
                    spawnWindowTitle = "MineSniffer_Title";
                    spawnWindowFilepath = "soft_MineSniffer";
                    break;
                case DESoftwareType.SlowSpace:
                    spawnWindowTitle = "WormHole_Title";
                    spawnWindowFilepath = "soft_WormHole";
                    // Only this case changes window placement; the other cases keep the recipe's
                    // own spawning type.
                    windowRecipe.SpawningType = WindowSpawningType.Centered;
                    break;
                case DESoftwareType.PlaytestFeedbackForm:
                    spawnWindowTitle = "PlaytestFeedbackForm";
                    spawnWindowFilepath = "soft_PlaytestFeedbackForm";
                    break;
                case DESoftwareType.HalibutDesktop:
                    // The session is written and the user switched before the scene load, so the
                    // current state is saved before Single mode unloads the current scenes.
                    SessionController.Instance.WriteSession();
                    SaveDataManager.Instance.SetCurrentUser(DEUser.GHalibut);
                    DESceneUtils.LoadScene(OS.DEScene.HalibutDesktop, UnityEngine.SceneManagement.LoadSceneMode.Single);
                    return null;
                case DESoftwareType.MaxDesktop:
                    SessionController.Instance.WriteSession();
                    SaveDataManager.Instance.SetCurrentUser(DEUser.GMaximus);
                    DESceneUtils.LoadScene(OS.DEScene.MaxDesktop, UnityEngine.SceneManagement.LoadSceneMode.Single);
                    return null;
                case DESoftwareType.AdminDesktop:
                    SessionController.Instance.WriteSession();
                    SaveDataManager.Instance.SetCurrentUser(DEUser.GAdmin);
                    DESceneUtils.LoadScene(OS.DEScene.AdminDesktop, UnityEngine.SceneManagement.LoadSceneMode.Single);
                    return null;
                case DESoftwareType.WasteBin:
                    // No window opens here; the bin is recovered only if the player confirms the
                    // notification, which then calls RecoverWasteBinToDesktop.
                    var notificationAction = new NotificationAction(RecoverWasteBinToDesktop);
                    DENotificationEvent.Sender.SendConfirmAction("RecoverWasteBinTitle", "RecoverWasteBinBody", AlertSprite.Warning, notificationAction);
                    return null;
                case DESoftwareType.SafeModeFSS:
                    // The coroutine reference stops the sequence from starting twice; this class
                    // never clears it, so later opens through the same instance do nothing.
                    if(safeModeSequenceRef == null)
                    {
                        safeModeSequenceRef = DECoroutineRunner.Instance.StartCoroutine(StartSafeModeFullScreenCutscene());
                        return null;
                    }
                    return null;
                default:
                    // Any software type without its own case opens the generic shortcut window.
                    spawnWindowTitle = "Shortcut_Title";
                    spawnWindowFilepath = "soft_Shortcut";
                    break;
            }

            windowRecipe.SoftwareType = shortcutSoftware;
            windowRecipe.Filepath = spawnWindowFilepath;
            WindowController windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return await ConfigureDefaultSoftware(windowController);
        }

        /// <summary>
        /// Non-null once this instance has started the safe-mode sequence.
        /// </summary>
        UnityEngine.Coroutine safeModeSequenceRef;
        /// <summary>
        /// Records that the cutscene has started before anything else, then waits for the safe-mode
        /// screen saver to be set, and only after that triggers the full-screen screen.
        /// </summary>
        System.Collections.IEnumerator StartSafeModeFullScreenCutscene()
        {
            GuppyPersistenceRepository.Instance.SetHasMaxRedactedCutsceneStarted(true);
            yield return ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.SafeModeFullScreenSequence, true).ToCoroutine();
            ControlPanelController.Instance.TriggerFSSScreenImmediate();
        }

        /// <summary>
        /// Runs as the confirmation's callback. The waste bin file is added to the desktop and
        /// marked as recently added before the shortcut in the away directory is deleted. The
        /// trash-full flag is set only after both actions finish, and an exception in either action
        /// stops the steps after it.
        /// </summary>
        private async void RecoverWasteBinToDesktop()
        {
            var addAction = new DEFileAddAction
            {
                filepathToAdd = "away_progress/WasteBin.waste",
                directoryID = "desktop",
                markAsRecentlyAdded = true
            };
            // Execute runs on the shared coroutine runner and is awaited as a UniTask, so each
            // file action finishes before the next starts.
            await addAction.Execute().ToUniTask(DECoroutineRunner.Instance);

            // Remove file from away directory
            var removeAction = new DEFileDeleteAction
            {
                filepathToDelete = "away/WasteBin.short"
            };
            await removeAction.Execute().ToUniTask(DECoroutineRunner.Instance);

            GuppyPersistenceRepository.Instance.SetIsGuppyTrashCanFull(true);
        }

        /// <summary>
        /// Sets the software to its default state, gives the window its localized title, focus and
        /// prefab path, and only then binds the shortcut's file to the software.
        /// </summary>
        private async UniTask<WindowController> ConfigureDefaultSoftware(WindowController windowController)
        {
            SoftwareController softwareController = windowController.GetComponent<SoftwareController>();
            softwareController.ConfigureDefaultState();

            // Uses the title key chosen in OnOpenFile; for Terminal, for example, this localizes
            // Terminal_Title.
            string windowTitleString = await LocalizationUtils.GetLocalizedSoftwareString(spawnWindowTitle);
            windowController.SetupAndFocusWindow(windowTitleString, shortcutSoftware, spawnWindowFilepath, softwareController);

            softwareController.ConfigureSoftwareFile(file);
            return windowController;
        }
    }
}
