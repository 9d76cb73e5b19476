/*
 * Opens a WebSurfer window for a browser file. OnOpenFile sets the browser software type and path
 * on the recipe and awaits the spawner. ConfigureWebSurfer then binds the file, sets a localized
 * title, loads the homepage and finalizes first-time spawning, in that order. A failed spawn logs
 * a warning and yields null.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Program;
using Program.WebSurfer;
using UnityEngine;
using Utils;
using Windows;

namespace Models {
    public class DEBrowser : DEFileData {
        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            windowRecipe.SoftwareType = DESoftwareType.Browser;
            windowRecipe.Filepath = "soft_WebSurfer";

            var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return await ConfigureWebSurfer(windowController);
        }

        private async UniTask<WindowController> ConfigureWebSurfer(WindowController windowController) {
            // Unity's overloaded bool test also treats a destroyed controller as missing, not only
            // a null one.
            if (!windowController) {
                Debug.LogWarning("Could not spawn WebSurfer instance when opening " + file.filename);
                return null;
            }

            var browserController = windowController.GetComponent<WebSurferController>();
            browserController.ConfigureSoftwareFile(file);

            var windowTitle = await LocalizationUtils.GetLocalizedFileNamesString("filename_core_webSurfer", null);
            windowController.SetupAndFocusWindow(windowTitle, DESoftwareType.Browser, "soft_WebSurfer", browserController);

            browserController.GoToHomepageAction();
            windowController.FinalizeFirstTimeSpawning();
            return windowController;
        }
    }
}
