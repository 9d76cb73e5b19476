/*
 * Opens a Chronolog window for an entry-restore file and adds the stored entry to it. OnOpenFile
 * sets the Chronolog software type and path on the recipe and awaits the spawner.
 * ConfigureChronolog binds the file and sets the localized title, then awaits adding a
 * DEChronologEntry built from this object's properties and the file path. A failed spawn logs a
 * warning and returns null.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Program;
using Program.Chronolog;
using UnityEngine;
using Utils;
using Windows;

namespace Models {
    public class DEEntryRestore : DEFileData {
        public string Content { get; set; }
        public string ContentLocKey { get; set; }
        public string Date { get; set; }
        public string OverrideLogInUser { get; set; }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            windowRecipe.SoftwareType = DESoftwareType.Chronolog;
            windowRecipe.Filepath = "soft_Chronolog";

            var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return await ConfigureChronolog(windowController);
        }

        private async UniTask<WindowController> ConfigureChronolog(WindowController windowController) {
            if (!windowController) {
                Debug.LogWarning("Could not spawn Chronolog instance when opening " + file.filename);
                return null;
            }

            var chronologController = windowController.GetComponent<ChronologController>();
            chronologController.ConfigureSoftwareFile(file);

            var windowTitle = await LocalizationUtils.GetLocalizedSoftwareString("Chronolog_Title");
            windowController.SetupAndFocusWindow(windowTitle, DESoftwareType.Chronolog, "soft_Chronolog", chronologController);

            // Content, key, date and login override pass through as stored; obtainedDate,
            // isWritingEntry and triggerConditions stay at their defaults, so this entry is never
            // a writing entry.
            await chronologController.AddEntryWithLoggedInUser(new DEChronologEntry {
                filepath = file.GetFilepath(),
                content = Content,
                contentLocKey = ContentLocKey,
                date = Date,
                overrideLoginUser = OverrideLogInUser
            });
            return windowController;
        }
    }
}
