/*
 * Runs a staged installer window for one piece of in-game software and then applies what
 * installing it does. InstallSoftware picks an InstallerSO by the installer's software type and
 * subscribes the matching post-install handler to postInstallEvent. It then localizes the window
 * title and starts LoadingSequence. That coroutine steps through the asset's flavor-text keys,
 * advancing a jittered percentage, filling progress bar images and running any actions tied to
 * each step. After the last step it raises postInstallEvent. The handler closes the window,
 * records the install in save data, edits the virtual file system, broadcasts ProgramInstalled and
 * may play a cutscene, spawn a window or show a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using Event;
using Files;
using Models;
using OS;
using OS.Daemon;
using Progress;
using Progress.SaveData;
using Progress.SaveData.Tower;
using SODefinitions.Puzzle;
using Sirenix.Utilities;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Windows;
using Audio;

namespace Program.Installer {
    public class InstallerController : MonoBehaviour {

#region Inspector

    /// <summary>
    /// Localization table that GetInstallerLocalizationText reads every flavor-text key from.
    /// </summary>
    const string InstallerLocalizationTable = "OS_misc_contents";

    [SerializeField] private TMP_Text flavorText;
    /// <summary>
    /// Ordered bar segments; LoadingSequence enables and colors them from index 0 upward in
    /// proportion to progress.
    /// </summary>
    [SerializeField] private List<Image> progressBars;
    [SerializeField] private Image programLogo;
    [SerializeField] private TMP_Text percentageText;
    [SerializeField] private InstallerSO halibutDesktopExplorerInstallerSo;
    [SerializeField] private InstallerSO maxDesktopExplorerInstallerSo;
    [SerializeField] private InstallerSO adminDesktopExplorerInstallerSo;
    [SerializeField] private InstallerSO colorLensInstallerSo;
    [SerializeField] private InstallerSO paxDEInstallerSo;
    [SerializeField] private InstallerSO sketchyAddOnSo;
    [SerializeField] private InstallerSO copperBoxInstallerSo;
    [SerializeField] private InstallerSO DesktopExplorerUninstallerSO;

#endregion

        // Fired after all installer progress bars have been filled
        event PostInstallDelegate postInstallEvent;
        /// <summary>
        /// Handlers take no arguments; they read installerFile and windowController from the fields
        /// instead.
        /// </summary>
        delegate void PostInstallDelegate();

#region Private

        /// <summary>
        /// Installer being run, set by InstallSoftware and read by the post-install handlers and
        /// the popup check after loading ends.
        /// </summary>
        private DEInstaller installerFile;
        /// <summary>
        /// True from the start of InstallSoftware until LoadingSequence finishes, so a second call
        /// during that time returns early.
        /// </summary>
        private bool isInstalling;
        /// <summary>
        /// Asset chosen by InstallSoftware; it supplies the title, closability, step keys, per-step
        /// actions and bar colors.
        /// </summary>
        private InstallerSO softwareToInstall;
        private WindowController windowController;

        #endregion
        
        /// <summary>
        /// Caches the window controller on the same GameObject; TryGetComponent leaves the field
        /// null if there is none.
        /// </summary>
        void Awake() {
            TryGetComponent(out windowController);
        }

        /// <summary>
        /// Entry point; async void, so the caller does not wait for the title lookup and loading is
        /// started from inside this method.
        /// </summary>
        public async void InstallSoftware(DEInstaller installer) {
            // Runs before the re-entry check, so it happens on every call, including ones that are
            // then ignored.
            windowController.FinalizeFirstTimeSpawning();
            if(isInstalling) {
                return;
            }
            isInstalling = true;
            installerFile = installer;
            windowController = gameObject.GetComponent<WindowController>();

            // Each case pairs an asset with the handler LoadingSequence will raise once its last
            // step completes.
            switch(installer.softwareInstallType) {

                case DESoftwareType.HalibutDesktopExplorer:
                    softwareToInstall = halibutDesktopExplorerInstallerSo;
                    postInstallEvent += PostInstallSequenceDesktopExplorer_Halibut;
                    break;
                case DESoftwareType.MaxDesktopExplorer:
                    softwareToInstall = maxDesktopExplorerInstallerSo;
                    postInstallEvent += PostInstallSequenceDesktopExplorer_Maximus;
                    break;
                case DESoftwareType.AdminDesktopExplorer:
                    softwareToInstall = adminDesktopExplorerInstallerSo;
                    postInstallEvent += PostInstallSequenceDesktopExplorer_Admin;
                    break;
                case DESoftwareType.ColorLens:
                    softwareToInstall = colorLensInstallerSo;
                    postInstallEvent += PostInstallSequenceColorLens;
                    break;
                case DESoftwareType.SketchyAddOn:
                    softwareToInstall = sketchyAddOnSo;
                    postInstallEvent += PostInstallSequenceSketchyAddOn;
                    break;
                case DESoftwareType.DEPRECATED_PAXDEInstaller:
                    softwareToInstall = paxDEInstallerSo;
                    postInstallEvent += PostInstallSequenceDesktopExplorerPAX;
                    break;
                case DESoftwareType.DesktopExplorerUninstaller:
                    softwareToInstall = DesktopExplorerUninstallerSO;
                    postInstallEvent += PostInstallSequenceUninstaller;
                    break;
                case DESoftwareType.CopperBox:
                    softwareToInstall = copperBoxInstallerSo;
                    postInstallEvent += PostInstallCopperBox;
                    break;
                default:
                    Debug.LogError($"Attempting to install a Software that is not valid {installer.softwareInstallType}");
                    break;

            }

            // The coroutine starts only after this lookup finishes, while isInstalling is already
            // true, so calls made meanwhile are still refused.
            string installerName = await LocalizationUtils.GetLocalizedSoftwareString(softwareToInstall.installerTitleLocKey);
            windowController.UpdateWindowTitle(installerName);

            // Closability comes from the asset, so an installer can block closing mid-install.
            windowController.SetCanCloseWindow(softwareToInstall.canBeClosed);
            StartCoroutine(LoadingSequence());
        }

        /// <summary>
        /// Shows a loading cursor and disk sound, then walks the flavor keys one by one; each step
        /// sets the text, runs the actions tagged with that step, updates the percentage and bars,
        /// and waits.
        /// </summary>
        private IEnumerator LoadingSequence() {
            InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
            AudioController.PlayOneShot(FMODEvents.Instance.workingHDD, 0.1f);

            List<string> installerFlavorLocKeys = softwareToInstall.installersLocKeys;
            double totalProgress = 0;

            var rand = new System.Random();
            for(int i = 0; i < installerFlavorLocKeys.Count; i++) {
                // Even steps wait 1 second and odd steps 2, so four keys take 1+2+1+2 = 6 seconds.
                int delay = (i % 2 == 0) ? 1 : 2;

                // Waits for the localized string before touching progress, so each step's text is
                // shown before its numbers change.
                yield return GetInstallerLocalizationText(installerFlavorLocKeys[i]).ToCoroutine(text => {
                    flavorText.text = text;
                });
                
                // Even share per step plus up to five points either way; with four keys the share
                // is 25, so a jitter of +3 makes the step 28.
                double frac = 100.0 / installerFlavorLocKeys.Count;
                double jitter = (rand.NextDouble() * 10.0) - 5.0; // [-5.0, +5.0]
                double amount = frac + jitter; // deterministic even-progress + jitter
                if (softwareToInstall.SegmentIndexActions != null)
                {
                    // Runs every action whose paired index equals this step; steps with no entry
                    // run nothing, and an index beyond the last step is never reached.
                    var segmentActions = softwareToInstall.SegmentIndexActions.Where(x => x.Item2 == i);
                    foreach (var segmentAction in segmentActions)
                    {
                        segmentAction.Item1.RunActions();
                    }
                }
                
                // Hack to ensure the progress doesn't reach 100 before the show ends, while preserving behavior 
                if (i == installerFlavorLocKeys.Count - 1) {
                    // On the final step the total is capped at 99.9: if the first three steps
                    // summed to 74 and this one drew 27, it becomes 25.9, giving 99.9, which
                    // rounds to 100 on screen.
                    amount = Math.Min(amount, 99.9 - totalProgress);
                }
                totalProgress += amount;

                // Round to nearest whole integer
                var rounded = (int)Math.Round(totalProgress);

                percentageText.text = $"{rounded}%";

                // Progress bar
                int progressComponentsToFill = Mathf.CeilToInt((float)(totalProgress / 100.0 * progressBars.Count)); // convert to 0 - progressBars.Count scale

                // Keeps the count inside the list so the fill loop never indexes past the last
                // bar.
                progressComponentsToFill = Mathf.Clamp(progressComponentsToFill, 0, progressBars.Count);

                // Only enables bars; none are disabled here, so bars lit on an earlier step stay
                // lit.
                for(var j = 0; j < progressComponentsToFill; j++) {

                    // Multi-color mode cycles the color list by bar index, so with 3 colors bar 4
                    // takes color 1; an empty list falls back to the single hex color.
                    if(softwareToInstall.useMultipleColors && softwareToInstall.progressBarColors.Count > 0) {
                        progressBars[j].color = softwareToInstall.progressBarColors[j % softwareToInstall.progressBarColors.Count];
                    } else {
                        progressBars[j].color = Utils.DEColorExtensions.HexToColor(softwareToInstall.progressBarColor);
                    }

                    progressBars[j].enabled = true;
                }

                yield return new WaitForSeconds(delay);
            }

            // Call post install event
            postInstallEvent?.Invoke();

            // Reset installer 
            isInstalling = false;
            InputController.Instance.SetVirtualCursorImage(DECursor.Default);
        }
        
        /// <summary>
        /// Computes the same jittered step as one pass of LoadingSequence and returns the rounded
        /// percentage text; totalProgress is a value parameter, so the caller's running total is
        /// not changed.
        /// </summary>
        private string MockLoadingPercentage(System.Random rand, int maxLength, int i, double totalProgress) {
            double frac = 100.0 / maxLength;
            double jitter = (rand.NextDouble() * 10.0) - 5.0; // [-5.0, +5.0]
            double amount = frac + jitter; // deterministic even-progress + jitter
            if (i == maxLength - 1) {
                amount = Math.Min(amount, 99.9 - totalProgress);
            }
            totalProgress += amount;

            // Round to nearest whole integer
            var rounded = (int)Math.Round(totalProgress);
            return $"{rounded}%";
        }

        /// FUNCTIONS TIED TO INSTALLER PROGRESSION ///

        private async void PostInstallSequenceDesktopExplorer_Maximus() {
            // Closes this installer window first; the file work and cutscene that follow run on
            // after it closes.
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);

            // Without an installer there is nothing to mark, so the handler logs and stops before
            // writing save data or files.
            if(installerFile != null) {
                installerFile.SetInstalledStatus();
                SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.MaxDesktopExplorer);
            } else {
                Debug.Log("Error setting DEInstaller as installed - null installerFile");
                return;
            }
            
            String unfilteredDateTimeString =
                SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();
            
            // Builds a new folder entry stamped with the in-game date and places it in the desktop
            // directory.
            DEFolder desktop = new DEFolder("Desktop Explorer", "filename_core_desktopExplorer");

            DEFile deFile = new DEFile {
                type = DEFileType.folder,
                filename = "desktopExplorer",
                data = desktop,
                fileNameLocKey = "filename_core_desktopExplorer",
                parentDirectoryID = FileSysConstants.DesktopDirectory,
                author = "DesktopExplorer",
                createdDate = unfilteredDateTimeString,
            };

            await FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory, deFile, DEOSFileOperationType.FileWritten);
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.MaxDesktopExplorer));
            DaemonSystemDataController.CaptureData(DEDaemonMetric.MaximusDEInstalled, DesktopExplorerUtils.GetCurrentInGameDateTimeString());

            var closeAllWindowsAction = new DECloseAllWindowsAction();
            // Waits for all windows to close before the cutscene starts.
            await closeAllWindowsAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            CutsceneController.Instance.PlayCutscene(DECutscene.MaxDEInstalled);
        }

        private async void PostInstallSequenceDesktopExplorer_Admin() {

            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);

            if(installerFile != null) {
                installerFile.SetInstalledStatus();
                SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.AdminDesktopExplorer);
            } else {
                Debug.Log("Error setting DEInstaller as installed - null installerFile");
                return;
            }

            // Reuses an existing file from the admin path instead of building one, moving it under
            // the desktop before writing it there.
            var desktopExplorerShell =
                await FileIO.ReadFileFromFilePath(FileSysConstants.Admin.desktopExplorerShellFilepath,
                    DEUser.NotSet); 
            desktopExplorerShell.parentDirectoryID = FileSysConstants.DesktopDirectory;
            await FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory, desktopExplorerShell, DEOSFileOperationType.FileWritten);
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.AdminDesktopExplorer));

            var closeAllWindowsAction = new DECloseAllWindowsAction();
            await closeAllWindowsAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            // Sets the persistence flag after the windows close and before the cutscene plays.
            TowerPersistenceRepository.Instance.SetHasInstalledDE(true);
            CutsceneController.Instance.PlayCutscene(DECutscene.AdminDEInstalled);
        }
        
        private async void PostInstallSequenceDesktopExplorer_Halibut() {
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
            
            if(installerFile != null) {
                installerFile.SetInstalledStatus();
                SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.HalibutDesktopExplorer);
            } else {
                Debug.Log("Error setting DEInstaller as installed - null installerFile");
                return;
            }
            String unfilteredDateTimeString = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();
            
            DEFolder desktop = new DEFolder("Desktop Explorer", "filename_core_desktopExplorer");

            DEFile deFile = new DEFile {
                type = DEFileType.folder,
                filename = "desktopExplorer",
                fileNameLocKey = "filename_core_desktopExplorer",
                data = desktop,
                parentDirectoryID = FileSysConstants.DesktopDirectory,
                author = "DesktopExplorer",
                createdDate = unfilteredDateTimeString,
            };

            await FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.DesktopDirectory, deFile, DEOSFileOperationType.FileWritten);
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.HalibutDesktopExplorer));
            DaemonSystemDataController.CaptureData(DEDaemonMetric.HalibutDEInstalled, DesktopExplorerUtils.GetCurrentInGameDateTimeString());

            var closeAllWindowsAction = new DECloseAllWindowsAction();
            await closeAllWindowsAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            // The showcase build plays a different cutscene; every other build plays the normal
            // installed one.
            CutsceneController.Instance.PlayCutscene(Utils.BuildType.IsShowcase
                    ? DECutscene.HalibutDESIShowcase
                    : DECutscene.HalibutDEInstalled);
        }

        /// <summary>
        /// Closes the window and loads the next scene without marking any installed status.
        /// </summary>
        private void PostInstallSequenceUninstaller() {
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
            DESceneUtils.LoadScene(DEScene.ThreeYearsLater);
        }
        
        private void PostInstallSequenceDesktopExplorerPAX() {
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
            
            if(installerFile != null) {
                installerFile.SetInstalledStatus();
                SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.DEPRECATED_PAXDEInstaller);
            } else {
                Debug.Log("Error setting DEInstaller as installed - null installerFile");
                return;
            }

            // Resumes the paused cutscene and clears its highlights, then adds a desktop folder
            // from a stored path through a file action.
            CutsceneController.Instance.ResumeCutscene();
            CutsceneController.Instance.RemoveHighlightedCutsceneAssets();
            
            var fileAddAction = new DEFileAddAction();
            fileAddAction.filepathToAdd = "desktop_progress/desktopExplorer.folder";
            fileAddAction.directoryID = FileSysConstants.DesktopDirectory;
            // The broadcast is tagged HalibutDesktopExplorer while the save data above records
            // DEPRECATED_PAXDEInstaller.
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.HalibutDesktopExplorer));
            // The file action is started on the shared coroutine runner and not awaited, so this
            // handler returns before the folder appears.
            DECoroutineRunner.Run(fileAddAction.Execute());
        }

        // Closes and then deletes the file of the installer icon
        private async void PostInstallSequenceSketchyAddOn() {
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
            
            // Closes every open Sketchy window so the one spawned below opens after the add-on is
            // recorded.
            DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Sketchy).ForEach(sketchy => sketchy.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false));

            if(installerFile != null) {
                installerFile.SetInstalledStatus();
                SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.SketchyAddOn);
                // Deletion happens only inside the non-null branch, after installed status is
                // saved.
                await FileIO.DeleteFileByFilepath("inventory/SketchyAddOn.exe", DEUser.NotSet, DEOSFileOperationType.FileDeleted); 
            } else {
                Debug.Log("Error setting DEInstaller as installed - null installerFile");
                return;
            }

            NextRoomsPersistenceRepository.Instance.SetSketchyHasAllColors(true);

            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.SketchyAddOn));

            // Opens a fresh Sketchy window before the popup is sent.
            await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Sketchy, "", WindowSpawningType.OSDriven, Vector2.zero, Vector2.zero));
            
            CheckForInstallerDonePizarroPopup();
        }
        
        // Closes and then deletes the file of the installer icon
        private async void PostInstallSequenceColorLens() {
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);

            if(installerFile != null) {
                installerFile.SetInstalledStatus();
                SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.ColorLens);
                await FileIO.DeleteFileByFilepath("puzzle9/ColorLens.exe", DEUser.NotSet, DEOSFileOperationType.FileDeleted); 
            } else {
                Debug.Log("Error setting DEInstaller as installed - null installerFile");
                return;
            }

            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.ColorLens));
            
            // Here the popup is sent before the ColorLens window is spawned, unlike the Sketchy
            // handler.
            CheckForInstallerDonePizarroPopup();

            var colorlens = (await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.ColorLens, "", WindowSpawningType.OSDriven, Vector2.zero, Vector2.zero)));
            // Puts the newly spawned window into its default state.
            colorlens.GetComponent<SoftwareController>().ConfigureDefaultState();
        }

        /// <summary>
        /// Marks the install, deletes the installer executable from the inventory, broadcasts and
        /// sends the popup; no window is opened.
        /// </summary>
        private async void PostInstallCopperBox() {
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
            
            if(installerFile != null) {
                installerFile.SetInstalledStatus();
                SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.CopperBox);
                await FileIO.DeleteFileByFilepath("inventory/CopperBox_Installer.exe", DEUser.NotSet, DEOSFileOperationType.FileDeleted);  
            } else {
                Debug.Log("Error setting DEInstaller as installed - null installerFile");
                return;
            }

            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.CopperBox));
            CheckForInstallerDonePizarroPopup();
        }

        /// FUNCTIONS TIED TO INSTALLER PROGRESSION ///

        private void CheckForInstallerDonePizarroPopup()
        {
            // Picks the popup by the installer's type; any type without a case sends nothing. The
            // handlers shown call this only after their null check passes.
            switch(installerFile.softwareInstallType)
            {
                case DESoftwareType.ColorLens:
                    DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroConstants.ColorlensInstalledMessage, DEPizarroAnimation.Surprised, false);
                break;
                
                case DESoftwareType.SketchyAddOn:
                    DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroConstants.ColorlensAddOnInstalledMessage, DEPizarroAnimation.Surprised, false);
                break;

                case DESoftwareType.CopperBox:
                    DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroConstants.CopperBoxOnInstalledMessage, DEPizarroAnimation.Surprised, false);
                break;

                case DESoftwareType.DEPRECATED_PAXDEInstaller:
                    // Uses a literal key and leaves out the last argument, unlike the other cases.
                    DEPizarroEvent.Sender.SendSimpleMessageEvent("Generic_DEInstalledPizarroPopup", DEPizarroAnimation.Surprised);
                break;
            }
        }
        
        /// <summary>
        /// Fetches a flavor string from the fixed table; a missing or blank result logs a warning
        /// but is still returned, so the flavor text can end up blank.
        /// </summary>
        private async UniTask<string> GetInstallerLocalizationText(string installerLocKey) {
            var content = await LocalizationUtils.GetSoftwareLocalizedString(InstallerLocalizationTable, installerLocKey);
            if (content.IsNullOrWhitespace()) {
                Debug.LogWarning("LocKey: " + installerLocKey + " not found in Table: " + InstallerLocalizationTable);
            }
            return content;
        }
    }
}
