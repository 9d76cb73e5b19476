/*
 * Represents an installer file for one software type. Opening it either spawns a centered
 * installer window that starts installing this software, or, when the software is already
 * installed, shows a warning instead; the Halibut desktop explorer case first makes sure a desktop
 * explorer folder exists on the desktop. Duplicate, rename and delete are refused with
 * notifications, and SetInstalledStatus marks the cached flag as installed and updates the file
 * data.
 */
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Program.Installer;
using Event;
using Files;
using Utils;
using Windows;
using Program;
using Progress;
using UnityEngine;

namespace Models {
    public class DEInstaller : DEFileData {
        private bool isInstalled;
        public DESoftwareType softwareInstallType;

        public DEInstaller(DESoftwareType softwareType) {
            softwareInstallType = softwareType;
            // The installed state is read from save data once here and cached; within this class
            // it changes afterwards only through SetInstalledStatus.
            isInstalled = SaveDataManager.Instance.GetSoftwareInstalled().Contains(softwareInstallType);
        }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            if (isInstalled) {
                // The three desktop explorer variants share one localized title and a separate
                // warning text.
                var isDesktopExplorer = softwareInstallType is DESoftwareType.HalibutDesktopExplorer
                    or DESoftwareType.MaxDesktopExplorer
                    or DESoftwareType.AdminDesktopExplorer;

                var softwareName = isDesktopExplorer
                    ? await LocalizationUtils.GetLocalizedSoftwareString("DesktopExplorer_Title")
                    : await LocalizationUtils.GetLocalizedSoftwareName(softwareInstallType);

                // Checked for every installed type but only used for HalibutDesktopExplorer. If
                // that folder is missing it is written to the desktop directory and the method
                // returns null without any warning.
                var hasDesktopExplorerFolder = await FileIO.FileExists("desktop/desktopExplorer.folder", DEUser.NotSet);
                if (softwareInstallType == DESoftwareType.HalibutDesktopExplorer && !hasDesktopExplorerFolder) {
                    var desktopExplorerFolder = new DEFolder("Desktop Explorer", "filename_core_desktopExplorer");
                    var desktopExplorerCreatedDate = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();
                    var desktopExplorerFolderFile = new DEFile {
                        type = DEFileType.folder,
                        filename = "desktopExplorer",
                        fileNameLocKey = "filename_core_desktopExplorer",
                        data = desktopExplorerFolder,
                        parentDirectoryID = StringConstants.FileSysConstants.DesktopDirectory,
                        author = "DesktopExplorer",
                        createdDate = desktopExplorerCreatedDate
                    };
                    
                    await FileIO.WriteFileOnDirectoryByIDAsync(
                        StringConstants.FileSysConstants.DesktopDirectory,
                        desktopExplorerFolderFile,
                        DEOSFileOperationType.FileWritten);
                    return null;
                }

                if (isDesktopExplorer) {
                    // softwareName is passed as the placeholder argument for the body text.
                    DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs("InstallerExistingInstallationAlertTitle", "InstallerDEExistingInstallationAlertBody", new object[]{softwareName});
                }
                else {
                    // that software is already installed
                    DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs("InstallerExistingInstallationAlertTitle", "InstallerExistingInstallationAlertBody", new object[]{softwareName});
                }

                // An already installed software never opens a window; callers receive null.
                return null;
            }

            windowRecipe.SoftwareType = DESoftwareType.DEInstaller;
            windowRecipe.Filepath = file.GetFilepath();
            // Only the not-yet-installed path reaches here, so an installer window opens only when
            // isInstalled is false.
            windowRecipe.SpawningType = WindowSpawningType.Centered;
            
            var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return ConfigureInstaller(windowController);
        }

        private WindowController ConfigureInstaller(WindowController windowController) {
            // Installation is started before the title is read and the window focused; the title
            // is whatever the spawned window already holds.
            windowController.gameObject.GetComponent<InstallerController>().InstallSoftware(this);
            
            var title = windowController.GetWindowTitle();
            windowController.SetupAndFocusWindow(title, DESoftwareType.DEInstaller, file.GetFilepath());
            
            return windowController;
        }

        /// <summary>
        /// Installers cannot be duplicated, renamed or deleted: each of these actions only raises a
        /// warning notification.
        /// </summary>
        public override void DuplicateAction() {
            DENotificationEvent.Sender.SendWarning("InvalidOperationAlertTitle", "DuplicateExecutableAlertBody");
        }

        public override void RenameAction() {
            DENotificationEvent.Sender.SendWarning("InvalidOperationAlertTitle", "InvalidAccessEditBody");
        }

        public override UniTask DeleteAction() {
            DENotificationEvent.Sender.SendWarning("InvalidOperationAlertTitle", "InvalidAccessEditBody");
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// async void: callers cannot await the file data update or observe its failures.
        /// </summary>
        public async void SetInstalledStatus() {
            isInstalled = true;
            await UpdateFileData(null, false);
        }
    }
}
