/*
 * Holds a Storyteller document's saved text, styling, window size and color-lens masks, and opens
 * it in a Storyteller window. OnOpenFile fills in the recipe, may supply the stored window size,
 * spawns the window and passes it to ConfigureStoryteller. ConfigureStoryteller returns null for a
 * failed spawn; otherwise it applies resize locking, fills the reader with this data and sets the
 * title.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Program;
using Program.StoryTellerPlus;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Windows;
using System.Collections.Generic;

namespace Models
{
    public class DEStoryteller: DEFileData
    {
        public string setting;
        public string textLocKey; // for premade files
        public string text;
        public string textColor;
        public float customWidth;
        public float customHeight;
        public bool disableResize;
        public string redMaskedImagePath;
        public string yellowMaskedImagePath;
        public string blueMaskedImagePath;
        public List<DEColorLensMaskedLabel> maskedLabels;

        /// <summary>
        /// Leaves every field at its default, including zero width and height, which OnOpenFile
        /// treats as no stored size.
        /// </summary>
        public DEStoryteller() { }
        public DEStoryteller(string setting, string textLocKey, string text, string textColor, float customWidth, float customHeight, string redMaskedImagePath, string yellowMaskedImagePath, string blueMaskedImagePath, List<DEColorLensMaskedLabel> maskedLabels, bool disableResize = false)
        {
            this.setting = setting;
            this.textLocKey = textLocKey;
            this.text = text;
            this.textColor = textColor;
            this.customWidth = customWidth;
            this.customHeight = customHeight;
            this.redMaskedImagePath = redMaskedImagePath;
            this.yellowMaskedImagePath = yellowMaskedImagePath;
            this.blueMaskedImagePath = blueMaskedImagePath;
            this.maskedLabels = maskedLabels;
            this.disableResize = disableResize;
        }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe)
        {
            windowRecipe.SoftwareType = DESoftwareType.Storyteller;
            windowRecipe.Filepath = file.GetFilepath();
            Vector2 size = new Vector2(customWidth, customHeight);
            // The stored size is used only when the recipe has none and the stored size is not
            // zero. For example, customWidth 600 with customHeight 0 still gives (600, 0), which
            // is applied, while a recipe that already has a size keeps it.
            if(windowRecipe.CustomSize == Vector2.zero && size != Vector2.zero)
            {
                windowRecipe.CustomSize = size;
            }

            WindowController windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            // A failed spawn is only logged here; ConfigureStoryteller then returns null for it.
            if (!windowController)
            {
                Debug.LogWarning("Failed to spawn storyteller window");
            }
            return await ConfigureStoryteller(windowController);
        }

        private async UniTask<WindowController> ConfigureStoryteller(WindowController windowController)
        {
            if (!windowController)
            {
                Debug.LogWarning("Could not spawn StoryTellerPlus instance when opening " + file.filename);
                return null;
            }
            if(disableResize)
            {
                windowController.SetResizeable(false);
            }

            StoryReaderController controller = windowController.GetComponent<StoryReaderController>();
            controller.ConfigureSoftwareFile(file);

            // The reader is filled, with an empty second argument, before the title is set.
            await controller.PopulateWithData(this, "");

            string fileNameString;
            // Player-created files and files without a localization key use the raw filename as
            // the title.
            if(file.playerCreated || this.file.fileNameLocKey.IsNullOrWhitespace())
            {
                fileNameString = file.filename;
            }
            else
            {
                fileNameString = await LocalizationUtils.GetLocalizedFileNamesString(file.fileNameLocKey);
            }

            windowController.SetupAndFocusWindow(fileNameString, DESoftwareType.Storyteller, file.GetFilepath());

            return windowController;
        }
    }
}
