/*
 * Opens a text note in a NotePage window, sized from the note's custom width and height when the
 * recipe does not already set a size, then fills the reader with this note and titles the window
 * from its localized or raw filename.
 */
using System.Collections.Generic;
using Models;
using Program;
using System.Threading.Tasks;
using Files;
using Program.Notepage;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Windows;
using Progress;
using Cysharp.Threading.Tasks;

namespace Models {
    public class DENotepage : DEFileData {
        public string text;
        public string textLocKey;
        public float customWidth;
        public float customHeight;

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            windowRecipe.SoftwareType = DESoftwareType.NotePage;
            windowRecipe.Filepath = file.GetFilepath();

            var customSize = new Vector2(customWidth, customHeight);
            // The recipe's size wins; the note's size applies only when the recipe size is zero
            // and the note size is not, e.g. recipe (0,0) with note 400x300 gives 400x300, while a
            // recipe of 800x600 stays 800x600. A note size of (400,0) counts as set.
            if (windowRecipe.CustomSize == Vector2.zero && customSize != Vector2.zero) {
                windowRecipe.CustomSize = customSize;
            }

            var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return await ConfigureNotepage(windowController);
        }

        private async UniTask<WindowController> ConfigureNotepage(WindowController notepageWindowController) {
            if (!notepageWindowController) {
                Debug.LogWarning("Could not spawn Notepage instance when opening " +
                                 file.filename);
                return null;
            }

            var readerController = notepageWindowController.GetComponent<NoteReaderController>();
            readerController.ConfigureSoftwareFile(file);
            await readerController.PopulateWithData(this);

            // Replacements are copied into a new list of objects for the localization call; null
            // stays null.
            var localizationReplacements = file.fileNameLocKeyReplacements != null ? new List<object>(file.fileNameLocKeyReplacements) : null;

            var softwareTitle = file.playerCreated switch {
                false when !file.fileNameLocKey.IsNullOrWhitespace() => await LocalizationUtils.GetLocalizedFileNamesString(file.fileNameLocKey, localizationReplacements),
                _ => file.filename,
            };

            notepageWindowController.SetupAndFocusWindow(softwareTitle, DESoftwareType.NotePage, file.GetFilepath(), readerController);
            return notepageWindowController;
        }
    }
}
