/*
 * Holds folder content: opening a folder shows a file explorer window that loads the directory
 * named by the folder's filename. A locked folder uses two calls: OpenPasswordLockedFolder shows
 * the password dialog and runs its actions, and OpenPasswordValidatedFile marks the folder
 * unlocked, saves it and opens it again. Duplicate, rename and delete are refused with a warning.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Audio;
using Event;
using Files;
using OS;
using Program;
using Utils;
using Windows;

#nullable enable

namespace Models
{
    public class DEFolder : DEFileData
    {
        public string displayName;
        public string displayNameLocKey;
        public bool isSecurityQuestion;
        public bool isPasswordLocKey;
        public string overridePwdDialogTextLocKey;
        /// <summary>
        /// This can be null, and the two-name constructor leaves it unset.
        /// </summary>
        public List<string>? password;

        public FolderPasswordType passwordType;
        public FolderState state;

        /// <summary>
        /// Builds an open folder with no password; passwordType keeps its default value.
        /// </summary>
        public DEFolder(string displayName, string displayNameLocKey)
        {
            this.displayName = displayName;
            this.displayNameLocKey = displayNameLocKey;
            state = FolderState.Open;
        }

        public DEFolder(string displayName, List<string>? password, FolderState state,
            FolderPasswordType passwordType, string pwdDialogTextLocKey, bool isSecurityQuestion, string displayNameLocKey, bool isPasswordLocKey)
        {
            this.displayName = displayName;
            this.displayNameLocKey = displayNameLocKey;
            this.password = password;
            this.passwordType = passwordType;
            this.state = state;
            this.overridePwdDialogTextLocKey = pwdDialogTextLocKey;
            this.isSecurityQuestion = isSecurityQuestion;
            this.isPasswordLocKey = isPasswordLocKey;
        }

        /// <summary>
        /// Reuses the caller's recipe, switching it to the file explorer and this file's path.
        /// </summary>
        protected override async Task<WindowController?> OnOpenFile(
            WindowRecipe windowRecipe)
        {
            windowRecipe.SoftwareType = DESoftwareType.FileExplorer;
            windowRecipe.Filepath = file.GetFilepath();
            var windowController =
                await WindowSpawnerController.SpawnWindow(windowRecipe);

            return await ConfigureFileWindow(windowController);
        }


        private async Task<WindowController?> ConfigureFileWindow(
            WindowController windowController)
        {
            // This is a Unity null check, so a missing or destroyed controller logs a warning and
            // returns null.
            if (!windowController)
            {
                UnityEngine.Debug.LogWarning(
                    $"Could not spawn FileExplorer instance when opening {file.filename}");
                return null;
            }

            var fileExplorer =
                windowController.GetComponent<Windows.FileExplorerController>();

            // The window title comes from the file's name key, not from displayName.
            var folderTextString =
                await LocalizationUtils.GetLocalizedFileNamesString(
                    file.fileNameLocKey, null);
            windowController.SetupAndFocusWindow(folderTextString,
                DESoftwareType.FileExplorer, file.GetFilepath());
            windowController.softwareController = fileExplorer;

            // The explorer loads the directory named by the file's raw filename.
            await fileExplorer.LoadFileExplorerDirectory(file.filename);
            return windowController;
        }

        /// <summary>
        /// This method is async void with a catch-all. Password types other than Alphanumeric and
        /// Number throw into the catch block and are only logged, after the sound has already
        /// played.
        /// </summary>
        public async void OpenPasswordLockedFolder(
            SelectableFile selectableFile)
        {
            try
            {
                AudioController.PlayOneShot(FMODEvents.Instance.OpenLockedFolder);

                //Open popup for password
                switch (passwordType)
                {
                    case FolderPasswordType.Alphanumeric:
                    case FolderPasswordType.Number:
                    {
                        var newWindow = await WindowSpawnerController.SpawnWindow(
                            new WindowRecipe(DESoftwareType.InputDialog, "soft_InputDialog",
                                WindowSpawningType.Centered, default, default, TaskbarTabType.User, false,
                                DESoftwareType.Unknown, null, false));
                        var controller = newWindow
                            .GetComponent<InputDialogController>();
                        // The title uses displayNameLocKey when it has content; otherwise it uses
                        // the raw displayName.
                        newWindow.SetupAndFocusWindow(
                            string.IsNullOrWhiteSpace(displayNameLocKey)
                                ? displayName
                                : await LocalizationUtils.GetLocalizedFileNamesString(displayNameLocKey,
                                    null),
                            DESoftwareType.InputDialog, "soft_InputDialog",
                            controller);

                        await controller.InitializeAsPasswordDialog(this,
                            selectableFile);
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                //Execute open locked folder actions
                if (!passwordDialogActions)
                {
                    return;
                }

                // Each action starts as its own coroutine, and none of them are awaited.
                foreach (var action in passwordDialogActions.ActionContainer
                             .actions)
                {
                    DECoroutineRunner.Run(action.Execute());
                }

                // A one-time action set is removed from the file at this path after its actions
                // have started.
                if (passwordDialogActions.IsOneTimeExecutable)
                {
                    passwordDialogActions.DeleteActionIdFromFile(file.GetFilepath());
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"Error opening password locked folder: {e.Message}");
            }
        }

        /// <summary>
        /// Saves the Unlocked state before opening the file again through the selectable file.
        /// </summary>
        public async void OpenPasswordValidatedFile(
            SelectableFile selectableFile)
        {
            state = FolderState.Unlocked;
            await UpdateFileData();
            AudioController.PlayOneShot(FMODEvents.Instance.UnlockLockedFolder);
            selectableFile.OpenFile();
        }

        public override void DuplicateAction()
        {
            DENotificationEvent.Sender.SendWarning(
                "InvalidOperationAlertTitle", "DuplicateFolderAlertBody");
        }

        public override void RenameAction()
        {
            DENotificationEvent.Sender.SendWarning(
                "InvalidOperationAlertTitle", "InvalidAccessEditBody");
        }

        /// <summary>
        /// Returns a completed task so that callers awaiting the deletion continue immediately.
        /// </summary>
        public override Cysharp.Threading.Tasks.UniTask DeleteAction()
        {
            DENotificationEvent.Sender.SendWarning(
                "InvalidOperationAlertTitle", "InvalidAccessEditBody");
            return Cysharp.Threading.Tasks.UniTask.CompletedTask;
        }
    }
}
