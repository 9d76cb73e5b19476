/*
 * Holds the saved state of a Sketchy drawing file and opens it in a Sketchy window. The drawing's
 * pixels live in a PNG under the current user's Sketchy data folder, named by texturePath plus
 * .png, so the file record and that PNG are handled together. Duplicating a file gives the copy a
 * new GUID texture name and copies the PNG, and the delete helper removes a PNG found by the same
 * naming. Opening spawns the window, hands this data to the SketchyController and then sets the
 * title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using Event;
using Files;
using OS.Daemon;
using Program;
using Progress;
using Program.Sketchy;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Windows;

namespace Models
{
    public class DESketchy : DEFileData
    {
        //New color pickers
        public string backgroundImagePath;
        public string backgroundImageLocalizedKey;
        public string texturePath; // to save new textures, while the original one is still there
        public string textureMask;
        public string originalTexture;
        public string defaultTextureMask;
        public DESketchyMode sketchyMode;
        public bool hasCopiedTexture;
        /// <summary>
        /// Optional; duplication carries a null list through as null and otherwise gives the copy
        /// its own list.
        /// </summary>
        public List<Color> brokenCircuitsColors;

        /// <summary>
        /// Every argument is optional, so a bare new DESketchy() is a Creative-mode file with no
        /// texture paths and no colors.
        /// </summary>
        public DESketchy(string texturePath = null, string backgroundImagePath = null, string defaultTextureMask = null, string textureMask = null, string originalTexture = null, DESketchyMode sketchyMode = DESketchyMode.Creative, List<Color> brokenCircuitsColors = null, bool hasCopiedTexture = false, string backgroundImageLocalizedKey = null)
        {
            this.backgroundImagePath = backgroundImagePath;
            this.texturePath = texturePath;
            this.textureMask = textureMask;
            this.sketchyMode = sketchyMode;
            this.brokenCircuitsColors = brokenCircuitsColors;
            this.hasCopiedTexture = hasCopiedTexture;
            this.defaultTextureMask = defaultTextureMask;
            this.originalTexture = originalTexture;
            this.backgroundImageLocalizedKey = backgroundImageLocalizedKey;
        }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe)
        {
            windowRecipe.SoftwareType = DESoftwareType.Sketchy;
            windowRecipe.Filepath = file.GetFilepath();
            WindowController windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            return await ConfigureSketchy(windowController);
        }

        public void DeleteSketchyTexture(string path)
        {
            // Construct the full file path
            DEUser user = SaveDataManager.Instance.GetCurrentUser();
            // The path is persistentDataPath, then the game data folder, the user's name, the
            // Sketchy folder and finally path.png, the same layout DuplicateAction uses. A missing
            // file is skipped without any message.
            string oldPath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.GameDataFileSysPath, user.ToString(), StringConstants.FileSysConstants.SketchyDataPath, path + ".png");

            // Check if the file exists before attempting to delete it
            if (File.Exists(oldPath))
            {
                File.Delete(oldPath); // Delete the file
                Debug.Log("File deleted successfully.");
            }
        }

        /// <summary>
        /// Duplicates into the same parent directory and refuses with a warning when that directory
        /// already holds MaxFilesInDirectory files. The loading cursor shows for the whole
        /// operation and is restored in finally, on the early return and on exceptions as well;
        /// exceptions are written to the console and not rethrown.
        /// </summary>
        public override async void DuplicateAction()
        {
            try
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
                DEDirectory parentDirectory = await FileIO.ReadDirectoryFromIDAsync(file.parentDirectoryID);
                if (parentDirectory.fileList.Count >= StringConstants.FileSysConstants.MaxFilesInDirectory)
                {
                    DENotificationEvent.Sender.SendWarning("MaxNumberOfFilesInDirectoryTitle", "MaxNumberOfFilesInDirectoryBody");
                    return;
                }
                AudioController.PlayOneShot(FMODEvents.Instance.FileDuplicated, 0.1f);
                // The source PNG is found through this original name, while the copy gets a fresh
                // name below.
                string prevTexturePath = this.texturePath;
                DEFile sketchyFile = file.DuplicateFile();
                // The color list is copied so the two files never share one list; the other fields
                // are strings, bools and an enum.
                DESketchy sketchyData = new DESketchy(texturePath, backgroundImagePath, defaultTextureMask, textureMask, originalTexture, sketchyMode, brokenCircuitsColors == null ? null : new List<Color>(brokenCircuitsColors), hasCopiedTexture, backgroundImageLocalizedKey);
                // A new GUID texture name makes later edits to the copy write to its own PNG and
                // not to the original's.
                sketchyData.texturePath = Guid.NewGuid().ToString();
                sketchyData.backgroundImagePath = backgroundImagePath;
                sketchyData.backgroundImageLocalizedKey = backgroundImageLocalizedKey;
                sketchyFile.data = sketchyData;
                DEUser user = SaveDataManager.Instance.GetCurrentUser();
                string sourceFilePath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.GameDataFileSysPath, user.ToString(), StringConstants.FileSysConstants.SketchyDataPath, prevTexturePath + ".png");
                string destinationFilePath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.GameDataFileSysPath, user.ToString(), StringConstants.FileSysConstants.SketchyDataPath, sketchyData.texturePath + ".png");
                // The PNG is copied before the file record is written. If the source PNG is
                // missing or the destination already exists, only a log line results and the
                // record is still saved.
                DuplicateSketchyFile(sourceFilePath, destinationFilePath);
                await FileIO.WriteFileOnDirectoryByIDAsync(file.parentDirectoryID, sketchyFile, DEOSFileOperationType.FileWritten);
                DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.DeleteFile);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }

        }

        /// <summary>
        /// Copies without overwriting: when the source is missing or the destination already
        /// exists, nothing happens apart from a log message. File.Copy can still throw on I/O
        /// errors, and when called from DuplicateAction its catch handles that.
        /// </summary>
        public void DuplicateSketchyFile(string sourcePath, string destinationPath)
        {
            // Check if the source file exists
            if (File.Exists(sourcePath))
            {
                // Check if the destination file already exists
                if (!File.Exists(destinationPath))
                {
                    // Copy the file
                    File.Copy(sourcePath, destinationPath);
                    Debug.Log("File duplicated successfully.");
                }
                else
                {
                    Debug.Log("Duplicate file already exists.");
                }
            }
            else
            {
                Debug.Log("Original file not found.");
            }
        }

        /// <summary>
        /// Returns null when the spawn produced no window; otherwise the file is bound and the data
        /// populated before the title is set.
        /// </summary>
        private async UniTask<WindowController> ConfigureSketchy(WindowController windowController)
        {
            if (!windowController)
            {
                Debug.LogWarning("Could not spawn Sketchy instance when opening " + file.filename);
                return null;
            }

            SketchyController sketchyController = windowController.GetComponent<SketchyController>();
            sketchyController.ConfigureSoftwareFile(file);

            sketchyController.PopulateWithData(this);

            if(sketchyMode == DESketchyMode.BrokenCircuits)
            {
                // In BrokenCircuits mode the window's File menu is made non-interactable.
                windowController.SetMenuInteractableState("File", false);
            }

            string fileNameString;
            // Player-created files and files with no localization key show their raw filename;
            // other files show the localized name for their key.
            if (file.playerCreated || file.fileNameLocKey.IsNullOrWhitespace())
            {
                fileNameString = file.filename;
            }
            else
            {
                fileNameString = await LocalizationUtils.GetLocalizedFileNamesString(file.fileNameLocKey);
            }
            windowController.SetupAndFocusWindow(fileNameString, DESoftwareType.Sketchy, file.GetFilepath());

            return windowController;
        }
    }
}
