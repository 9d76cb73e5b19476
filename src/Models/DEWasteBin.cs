/*
 * Opens the waste bin as a software window and blocks deleting the bin itself. OnOpenFile spawns
 * the fixed soft_WasteBin prefab. ConfigureFileWindow then returns null if no window came back,
 * and otherwise sets the localized title and focuses the window.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Event;
using Program;
using UnityEngine;
using Utils;
using Windows;

namespace Models
{
    public class DEWasteBin : DEFileData
    {
        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe)
        {
            windowRecipe.SoftwareType = DESoftwareType.WasteBin;
            windowRecipe.Filepath = "soft_WasteBin";
            var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return await ConfigureFileWindow(windowController);
        }

        // Delete action is disabled for the waste bin
        public override UniTask DeleteAction()
        {
            // Warns with the bin's filename as the message argument instead of deleting, and
            // returns an already completed task, so awaiting callers continue at once.
            DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs("InvalidOperationAlertTitle", "WasteBinDeleteFileExceptionBody", new object[] { file.filename });
            return UniTask.CompletedTask;
        }

        private async UniTask<WindowController> ConfigureFileWindow(WindowController windowController)
        {
            if (!windowController)
            {
                Debug.LogWarning("Could not spawn WasteBin instance");
                return null;
            }

            string windowTitleString = await LocalizationUtils.GetLocalizedSoftwareString("WasteBin_Title");
            windowController.SetupAndFocusWindow(windowTitleString, DESoftwareType.WasteBin, "soft_WasteBin");

            return windowController;
        }
    }
}
