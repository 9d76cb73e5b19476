/* SketchyController
 ** Script for core logic controlling the the Sketchy drawing application
 */

using System;
using System.IO;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using OS.Daemon;
using Sirenix.Utilities;
using Utils;
using Windows;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;
using Unity.Collections;

namespace Program.Sketchy
{
    /// <summary>
    /// Builds a Sketchy window from a DESketchy model and handles its File menu saving. Every entry
    /// point ends in PopulateWithData: ConfigureDefaultState for a blank Creative drawing, or an
    /// outside caller with a loaded model. The Save actions keep sketchyData, the PNG named by
    /// texturePath, and the bound SoftwareFile in step with each other.
    /// </summary>
    public class SketchyController : SoftwareController, ISaveableWindow
    {
        [SerializeField] private SketchyCanvasController canvasController;
        [SerializeField] private SketchyToolboxController toolboxController;
        [SerializeField] private Image backgroundCanvasImage;
        [SerializeField] private Image maskImage;
        [SerializeField] private Image nonogramMaskImage;

        /// <summary>
        /// Shared by every method here. texturePath is a PNG file name without its extension, found
        /// under the current user's sketchy data directory. Update reads this model on every frame.
        /// </summary>
        private Models.DESketchy sketchyData;
        private DETheme currentTheme;

        /// <summary>
        /// At 60 fps each frame adds about 0.0167 s, so the 0.05 s threshold is reached on the
        /// third frame. This allows at most about 20 dirty-window updates per second.
        /// </summary>
        private const float DirtyWindowUpdateTextureCooldown = 0.05f;
        /// <summary>
        /// Reset only when data is actually sent, so after an idle spell the first new stroke goes
        /// out right away.
        /// </summary>
        private float elapsedTimeSinceLastUpdate;

        /// <summary>
        /// SaveIndicator is a title bar asterisk indicating that there are unsaved changes
        /// Since Sketchy Save Logic is a bit unique in that it does not depend on a file-system equivalent to DESave like other software controllers do,
        /// hasUnsavedChanges is a flag set to true when a change occurs after DidSaveFile was called, and
        /// is set to false in DidSaveFile
        /// </summary>
        public bool hasUnsavedChanges = false;

        private void Awake()
        {
            // Fills the inherited WindowController from the same GameObject; menu locking, titles
            // and spawning finalization later go through it.
            TryGetComponent(out WindowController);
            elapsedTimeSinceLastUpdate = 0;
        }

        private void Update()
        {
            // Only DirtyWindow mode streams canvas pixels to listeners; every other mode does
            // nothing here.
            if (sketchyData.sketchyMode != DESketchyMode.DirtyWindow)
            {
                return;
            }


            elapsedTimeSinceLastUpdate += Time.deltaTime;

            if (elapsedTimeSinceLastUpdate >= DirtyWindowUpdateTextureCooldown)
            {
                // Time keeps building up while nothing is drawn, but a message goes out only when
                // a stroke is in progress or just ended.
                if (canvasController.IsDrawing() || canvasController.DidDraw())
                {
                    elapsedTimeSinceLastUpdate = 0;
                    NativeArray<byte> rawData = canvasController.GetRawData();
                    Vector2 dimensions = canvasController.GetDrawSurfaceDimensions();

                    // Dimensions are rounded to whole pixels, so 511.6 x 255.4 becomes 512 x 255.
                    Event.DESketchyEvent.Sender.SendDirtyWindowUpdate(sketchyData.file.GetFilepath(),rawData, Vector2Int.RoundToInt(dimensions));
                }

            }



            
        }

        /// <summary>
        /// Set-up runs in this order: load the drawing texture, then the background, the masks, the
        /// mode and the menu locks, then make a first-open texture copy, and last finalize
        /// spawning. It is async void, so callers cannot await it. A failed LoadImage returns early
        /// and skips every later step, including FinalizeFirstTimeSpawning.
        /// </summary>
        public async void PopulateWithData(Models.DESketchy skt)
        {
            sketchyData = skt;
            // With no texturePath the canvas keeps whatever texture it already has.
            if (sketchyData.texturePath != null)
            {
                Progress.DEUser currentUser = Progress.SaveDataManager.Instance.GetCurrentUser();
                // The layout is
                // persistentDataPath/GameDataFileSysPath/<user>/SketchyDataPath/<texturePath>.png.
                // CopyTexture and SetupNonogram build the same path.
                string texturePath = Path.Combine(Application.persistentDataPath,
                    StringConstants.FileSysConstants.GameDataFileSysPath,
                    currentUser.ToString(),
                    StringConstants.FileSysConstants.SketchyDataPath,
                    sketchyData.texturePath + ".png");

                // A PNG the user has already saved takes precedence over the bundled resource of
                // the same name.
                if (File.Exists(texturePath))
                {
                    // Load existing drawing
                    byte[] fileData = File.ReadAllBytes(texturePath);

                    Vector2 dimensions = canvasController.GetDrawSurfaceDimensions();
                    // LoadImage resizes the texture to the PNG's own size, so these starting
                    // dimensions are replaced.
                    var texture = new Texture2D((int)dimensions.x, (int)dimensions.y, TextureFormat.RGBA32, false, false);
                    texture.filterMode = FilterMode.Point;
                    if (!texture.LoadImage(fileData))
                    {
                        Debug.LogError("Failed to load image data into texture.");
                        // Returning here skips all of the set-up below.
                        return;
                    }
                    

                    // Ensure the texture is RGBA32
                    if (texture.format != TextureFormat.RGBA32)
                    {
                        var pixels = texture.GetPixels32();
                        texture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false, false);
                        texture.filterMode = FilterMode.Point;
                        texture.SetPixels32(pixels);
                        texture.Apply();
                    }

                    // Nonogram mode does not draw on the loaded image directly; SetupNonogram
                    // makes a working copy first.
                    if (sketchyData.sketchyMode == DESketchyMode.Nonogram)
                    {
                       await SetupNonogram(texture);
                    }
                    else
                    {
                        canvasController.SetDrawingTexture(texture);
                    }
                    
                }
                else
                {
                    // Load default sprite if file does not exist
                    Sprite defaultTextureSprite = Resources.Load<Sprite>("Sketchy/" + sketchyData.texturePath);
                    // Resources.Load returns null for a missing resource, and then no texture is
                    // set. This fallback texture is passed on without the RGBA32 conversion.
                    if (defaultTextureSprite)
                    {
                        if (sketchyData.sketchyMode == DESketchyMode.Nonogram)
                        {
                            await SetupNonogram(defaultTextureSprite.texture);
                        }
                        else
                        {
                            canvasController.SetDrawingTexture(defaultTextureSprite.texture);
                        }
                    }
                    
                    
                }
                
                
            }
            

            // The localized key wins when both are set; only one background source is ever used.
            if (!string.IsNullOrEmpty(sketchyData.backgroundImageLocalizedKey))
            {
                Sprite backgroundImageSprite =
                    await LocalizationUtils.LoadLocalizedSpriteAsync(sketchyData.backgroundImageLocalizedKey);
                backgroundCanvasImage.sprite = backgroundImageSprite;
            }else if(!string.IsNullOrEmpty(sketchyData.backgroundImagePath))
            {
                Sprite backgroundImageSprite = Resources.Load<Sprite>("Sketchy/" + sketchyData.backgroundImagePath);
                backgroundCanvasImage.sprite = backgroundImageSprite;
                
            }

            // The mask goes both to the visible maskImage and to the canvas.
            if (!string.IsNullOrEmpty(sketchyData.textureMask))
            {
                var textureMaskSprite = Resources.Load<Sprite>("Sketchy/" + sketchyData.textureMask);
                maskImage.sprite = textureMaskSprite;
                canvasController.SetMaskTexture(textureMaskSprite.texture);
            }

            if (!string.IsNullOrEmpty(sketchyData.defaultTextureMask))
            {
                var defaultTextureMaskSprite = Resources.Load<Sprite>("Sketchy/" + sketchyData.defaultTextureMask);
                // The default mask reaches only the canvas; no UI image shows it.
                canvasController.SetDefaultMaskTexture(defaultTextureMaskSprite.texture);
            }

            // Mode and file are pushed only after the textures are in place, so the canvas gets
            // its mode after SetDrawingTexture.
            toolboxController.SetSketchyMode(sketchyData.sketchyMode);
            canvasController.SetSketchyMode(sketchyData.sketchyMode);
            canvasController.SetCurrentSketchyFile(sketchyData);

            // Colors are passed on only in BrokenCircuits mode, and only when the model supplies
            // them.
            if (sketchyData.sketchyMode == DESketchyMode.BrokenCircuits
                && sketchyData.brokenCircuitsColors != null)
            {
                canvasController.SetBrokenCircuitsColors(sketchyData.brokenCircuitsColors);
            }

            // Menus may not exist yet, so each locking branch first waits for AreMenusReady.
            // Creative mode locks nothing.
            switch (sketchyData.sketchyMode)
            {
                case DESketchyMode.Mannequin:
                case DESketchyMode.DirtyWindow:
                {
                    await WindowController.AreMenusReady;
                    WindowController.SetMenuInteractableState("File", false);
                    // Edit stays available only for the file at mallSecondFloor/mural.skt.
                    if (sketchyData.file.GetFilepath() != "mallSecondFloor/mural.skt")
                    {
                        WindowController.SetMenuInteractableState("Edit", false);
                    }
                    break;
                }
                case DESketchyMode.BrokenCircuits:
                case DESketchyMode.Nonogram:
                    
                    await WindowController.AreMenusReady;
                    WindowController.SetMenuInteractableState("File", false);
                    // Besides File, these modes turn off the SK_ClearAll submenu action.
                    WindowController.SetSubmenuActionState("SK_ClearAll", false);

                    break;
                
            }

            // DirtyWindow and Mannequin get their own texture copy the first time they open.
            // CopyTexture sets hasCopiedTexture, so later opens skip this step.
            if (sketchyData.hasCopiedTexture == false)
            {
                switch (sketchyData.sketchyMode)
                {
                    case DESketchyMode.DirtyWindow:
                    case DESketchyMode.Mannequin:
                    {
                        await CopyTexture();
                        break;
                    }
                }
            }
        
            WindowController.FinalizeFirstTimeSpawning();
        }

        /// <summary>
        /// Swaps texturePath for a new GUID and records the old name in originalTexture. It then
        /// duplicates old.png to &lt;guid&gt;.png, saves the model, and rebinds it on the canvas.
        /// The fields change before UpdateFileData is awaited, so the saved data already holds the
        /// new path.
        /// </summary>
        public async UniTask CopyTexture()
        {
            string originalTexturePath = sketchyData.texturePath;
            sketchyData.texturePath = Guid.NewGuid().ToString();

            sketchyData.hasCopiedTexture = true;
            sketchyData.originalTexture = originalTexturePath;

            Progress.DEUser currentUser = Progress.SaveDataManager.Instance.GetCurrentUser();
            string sketchyDataDirectory = Path.Combine(Application.persistentDataPath,
                StringConstants.FileSysConstants.GameDataFileSysPath,
                currentUser.ToString(),
                StringConstants.FileSysConstants.SketchyDataPath);
            string originalPath = Path.Combine(sketchyDataDirectory, originalTexturePath + ".png");

            string newPath = Path.Combine(sketchyDataDirectory,
                sketchyData.texturePath + ".png");
            
            sketchyData.DuplicateSketchyFile(originalPath, newPath);
            await sketchyData.UpdateFileData();
            canvasController.SetCurrentSketchyFile(sketchyData);

            if (sketchyData.sketchyMode == DESketchyMode.DirtyWindow)
            {
                // The finish signal is sent only after the copied model has been saved.
                Event.DESketchyEvent.Sender.SendFinishDirtyWindowSetup(sketchyData.file.GetFilepath());
            }

        }

        /// <summary>
        /// Shows the initial texture, then saves it as &lt;filename&gt;_Copy.png; a file named
        /// puzzle gives puzzle_Copy.png. It reads that PNG back into a fresh texture, which becomes
        /// both the drawing texture and the nonogram mask, and is also shown in nonogramMaskImage.
        /// The name comes from the file name, so repeated set-ups write to the same path.
        /// </summary>
        private async UniTask SetupNonogram(Texture2D initialTexture)
        {
            // display our initial image on our drawing canvas
            canvasController.SetDrawingTexture(initialTexture);
            
            sketchyData.originalTexture = sketchyData.texturePath;
            sketchyData.texturePath = sketchyData.file.filename + "_Copy";

            // The read below expects this PNG at the standard sketchy data path, so the save must
            // come first.
            canvasController.SaveTextureToPNG(sketchyData.texturePath);

            await sketchyData.UpdateFileData();
            // Read copy of our texture
            Progress.DEUser currentUser = Progress.SaveDataManager.Instance.GetCurrentUser();
            byte[] copyData = File.ReadAllBytes(Path.Combine(Application.persistentDataPath,
                                                    StringConstants.FileSysConstants.GameDataFileSysPath,
                                                    currentUser.ToString(),
                                                    StringConstants.FileSysConstants.SketchyDataPath,
                                                    sketchyData.texturePath + ".png"));

            Vector2 dimensions = canvasController.GetDrawSurfaceDimensions();
            var texture = new Texture2D((int)dimensions.x, (int)dimensions.y, TextureFormat.RGBA32, false, false);
            texture.filterMode = FilterMode.Point;
            // On failure the mask stays unset, but PopulateWithData carries on, since only this
            // method returns.
            if (!texture.LoadImage(copyData))
            {
                Debug.LogError("Failed to load image data into texture.");
                return;
            }

            //set our newly made and just created texture as our drawing texture
            canvasController.SetDrawingTexture(texture);
            //Set this texture as our non-.png texture mask
            canvasController.SetNonogramMaskTexture(texture);

            //Update our UI image for our nonogramMask
            Sprite nonogramMaskSprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f,0.5f));
            nonogramMaskImage.sprite = nonogramMaskSprite;
        }

        public async override void ConfigureDefaultState()
        {
            // A fresh GUID texturePath means the load finds no saved PNG to load for this name, so
            // the canvas starts blank.
            sketchyData = new Models.DESketchy(null, null, null, null, null, DESketchyMode.Creative, null, false, null);

            sketchyData.texturePath = Guid.NewGuid().ToString();

            // Not awaited, so the title can be set while population is still running.
            PopulateWithData(sketchyData);
            string title = await LocalizationUtils.GetLocalizedSoftwareString("Sketchy_Title");
            WindowController.SetupAndFocusWindow(
                title,
                DESoftwareType.Sketchy, "soft_Sketchy");
        }

        public async void FileNewMenuAction()
        {
            // Opens a separate, empty Sketchy window placed by the OS.
            WindowRecipe recipe = new WindowRecipe(DESoftwareType.Sketchy, "", WindowSpawningType.OSDriven,
                default(Vector2), default(Vector2), TaskbarTabType.User, false, DESoftwareType.Unknown, null, false);
            await WindowSpawnerController.SpawnWindow(recipe);
        }
        public async void FileOpenMenuAction()
        {
            WindowRecipe recipe = new WindowRecipe(DESoftwareType.FileDialog, "", WindowSpawningType.Centered,
                default(Vector2), default(Vector2), TaskbarTabType.User, true, DESoftwareType.Unknown, null, false);
            WindowController fileDialogWindowController = await WindowSpawnerController.SpawnWindow(recipe);
         
            String openTitle = await LocalizationUtils.GetLocalizedOSString("OS_FileDialog_OpenFile");
            fileDialogWindowController.SetupAndFocusWindow(openTitle, DESoftwareType.FileDialog);
            // The dialog receives this WindowController so it can open the chosen .skt file into
            // this window.
            fileDialogWindowController.GetComponent<FileDialogController>().ConfigureOpenFileDialog(Models.DEFileType.skt, this.WindowController);
        }

        /// <summary>
        /// A failed permission check blocks saving only in Creative mode; other modes save anyway.
        /// With no bound file the call hands off to Save As. The loading cursor is reset in
        /// finally, which runs on that hand-off and on exceptions. The PNG is written first, then
        /// SaveChanges stores the model, then the title and binding are refreshed and DidSaveFile
        /// runs.
        /// </summary>
        public async void FileSaveMenuAction()
        {
            if (SoftwareFile.HasValue)
            {
                if (SoftwareFile.Value.ValidatePermission() == false && canvasController.GetSketchyMode() == DESketchyMode.Creative)
                {
                    Utils.DesktopExplorerUtils.DisplayNoEditOpenFilePermissionAlert(SoftwareFile.Value.GetFilepath());
                    return;
                }
            }
            try
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Loading);
                if (!SoftwareFile.HasValue)
                {
                    FileSaveAsMenuAction();
                    return;
                }
                    
                
                canvasController.SaveTextureToPNG(sketchyData.texturePath);

                string localizedFilename = await SoftwareFile.Value.GetLocalizedDisplayName();
                // Uses the localized display name when the file has a localization key, and the
                // raw filename otherwise.
                string saveFilename = !SoftwareFile.Value.fileNameLocKey.IsNullOrWhitespace() ? localizedFilename : SoftwareFile.Value.filename;

                // Wait for save to complete
                Models.DEDirectory dir = await Files.FileIO.ReadDirectoryFromIDAsync(
                    SoftwareFile.Value.parentDirectoryID, Progress.DEUser.NotSet);
                Models.DEFile savedFile = await SoftwareFile.Value.SaveChanges(sketchyData, saveFilename, dir);

                string savedFileDisplayName = await savedFile.GetLocalizedDisplayName();
                WindowController.UpdateWindowTitle(savedFileDisplayName);
                
                // Rebinds the window to the DEFile that SaveChanges returned.
                WindowController.gameObject.GetComponent<SoftwareController>().ConfigureSoftwareFile(savedFile);

                DidSaveFile();
            }
            catch (Exception e)
            {
                // Errors are only logged, so DidSaveFile does not run and the unsaved flag stays
                // set.
                Debug.LogError("Cannot Save File: " + e.Message);
            }
            finally
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Default);
            }
        }

        /// <summary>
        /// Checks permissions the same way as FileSaveMenuAction, then opens a centered save
        /// dialog. The dialog gets the model and this controller as the callback target.
        /// </summary>
        public async void FileSaveAsMenuAction()
        {
            
            if (SoftwareFile.HasValue)
            {
                if (SoftwareFile.Value.ValidatePermission() == false && canvasController.GetSketchyMode() == DESketchyMode.Creative)
                {
                    Utils.DesktopExplorerUtils.DisplayNoEditOpenFilePermissionAlert(SoftwareFile.Value.GetFilepath());
                    return;
                }
            }
            
            string saveAsTitle = await LocalizationUtils.GetLocalizedOSString("OS_Core_Save_As");
            WindowRecipe recipe = new WindowRecipe(DESoftwareType.FileDialog, "", WindowSpawningType.Centered,
                default(Vector2), default(Vector2), TaskbarTabType.User, false, DESoftwareType.Unknown, null, false);
            WindowController fileSaveDialogWindowController = await WindowSpawnerController.SpawnWindow(recipe);
            fileSaveDialogWindowController.SetupAndFocusWindow(saveAsTitle, DESoftwareType.FileDialog);
            
            var fileDialogController = fileSaveDialogWindowController.GetComponent<FileDialogController>();
            // A new GUID makes the save write a separate PNG instead of overwriting the texture of
            // the file that is open.
            sketchyData.texturePath = Guid.NewGuid().ToString(); // We need this so that it saves a new file
            
            string directory = SoftwareSessionData.parentDirectoryID;
            
            if(string.IsNullOrEmpty(SoftwareSessionData.parentDirectoryID))
            {
                // Falls back to DefaultDirectory when the session has no parent directory.
                directory = StringConstants.FileSysConstants.DefaultDirectory;
            }
            fileDialogController.ConfigureSaveFileDialog(Models.DEFileType.skt, directory, this.WindowController, sketchyData, this);
        }

        public void UpdateTitleAsterisk()
        {
            // Only Creative mode shows the unsaved marker.
            if (canvasController.GetSketchyMode() != DESketchyMode.Creative) {return;}
            
            var barText = WindowController.windowTitle.text;
            if (hasUnsavedChanges)
            {
                // Adds at most one asterisk: "Sketch" becomes "Sketch*", and a second call leaves
                // "Sketch*".
                if (!barText.EndsWith("*"))
                {
                    WindowController.UpdateWindowTitle(barText + "*");
                }
            }
            else
            {
                if (barText.EndsWith("*"))
                {
                    // Removes exactly one trailing character, so "Sketch*" becomes "Sketch".
                    WindowController.UpdateWindowTitle(barText.Substring(0, barText.Length - 1));
                }
            }
        }

        /// <summary>
        /// Clears the unsaved flag and its asterisk, resets the canvas snapshots, and writes the
        /// PNG again under the current texturePath.
        /// </summary>
        public void DidSaveFile()
        {
            hasUnsavedChanges = false;
            UpdateTitleAsterisk();
            canvasController.ResetSnapshots();
            canvasController.SaveTextureToPNG(sketchyData.texturePath);

            // Update sketchy daemon data if a new file was created
            if (!SoftwareFile.HasValue)
            {
                DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.CreateSketchy);
                
                // One particular user value gets an extra, separate metric on top of the general
                // one.
                if (Progress.SaveDataManager.Instance.GetCurrentUser() == Progress.DEUser.Maximus)
                {
                    DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.MaxCreateSketchy);
                }
            }
            
        }
        
        /// <summary>
        /// Cancelling changes nothing here; texturePath keeps the GUID set in FileSaveAsMenuAction.
        /// </summary>
        public void DidCancelSave(){}
    }

}
