/*
 * Models a desktop file as a value-type record (DEFile) paired with a reference-type content
 * object (DEFileData) that points back to it. The constructor copies fields from a JSON model and
 * then sets a display size, either keeping the stored byte count or generating a size per file
 * type with some randomness. Localized names, paths and the edit-permission check come from the
 * struct's fields and async localization calls. The user actions on DEFileData (open, duplicate,
 * rename, delete, properties) go through the file IO layer and raise OS events. Because DEFile is
 * a struct, every method that changes it works on a copy, so callers must keep the returned value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using JetBrains.Annotations;
using Newtonsoft.Json;
using OS;
using OS.Daemon;
using Program;
using Progress;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Windows;

#nullable enable
namespace Models
{
    /// <summary>
    /// Assigning or passing this struct copies every field, but data and crossTypeData are
    /// references, so the copies still edit the same content object and list.
    /// </summary>
    public struct DEFile : IEquatable<DEFile>
    {
        /// <summary>
        /// The concrete subclass must match type, because CalculatedFileSize casts it according to
        /// type for text, image and sketch files.
        /// </summary>
        public DEFileData data;
        public string filename;
        public string fileNameLocKey;
        /// <summary>
        /// These are arguments inserted into the localized name; a null or empty array means the
        /// key is localized without arguments.
        /// </summary>
        public string[]? fileNameLocKeyReplacements;
        public string parentDirectoryID;
        public bool isHidden;
        public DEFileType type;
        public bool playerCreated;
        public string author;
        public string createdDate;
        public string actionID;
        /// <summary>
        /// When this is set, ValidatePermission also requires IsFileRestorable to pass, and
        /// DeleteAction removes the file without placing a copy in the waste bin.
        /// </summary>
        public string? requiredFileId;
        public DEIconState iconState;
        /// <summary>
        /// A positive value replaces the generated size, and CalculateFileSize uses it even when
        /// fileSizeInBytes already holds a value.
        /// </summary>
        public float overrideFileSize;
        public float overrideFileCompressionSize;
        public string overrideFileSizeIdentifier;

        public DECrossTypeData baseCrossTypeData;
        public List<DECrossTypeData> crossTypeData;

        /// <summary>
        /// This holds the readable size text; the constructor sets "-1B" and CalculateFileSize then
        /// replaces it.
        /// </summary>
        public string fileSize;
        /// <summary>
        /// Sizeless types get -1 here. A stored positive value is kept as it is, which keeps a
        /// saved size stable when the struct is rebuilt.
        /// </summary>
        public float fileSizeInBytes;
        public bool isStayOnTopWindow;
        public bool wasRecentlyAdded;
        public WindowSpawningType overrideSpawningType;
        public bool stopDuplicateAction;
        public bool playerCreatedAndSaved;

        /// <summary>
        /// Each thread gets its own Random, created lazily by the RandomRange helpers on first use.
        /// </summary>
        [ThreadStatic] private static System.Random? t_random;

        /// <summary>
        /// Boxes the struct and returns a field-by-field copy; reference fields such as data and
        /// crossTypeData are shared, not cloned.
        /// </summary>
        public DEFile CreateCopy()
        {
            return (DEFile)MemberwiseClone();
        }

        /// <summary>
        /// Copies the JSON model's fields, attaches the given data and cross-type data, and
        /// computes the size last, because CalculateFileSize reads type, data and the override
        /// fields set above. A type that CalculatedFileSize does not list makes the constructor
        /// throw.
        /// </summary>
        public DEFile(
            DEFileJsonModel baseFile,
            DEFileData fileData,
            DECrossTypeData baseCrossTypeData,
            List<DECrossTypeData> fileCrossTypeData)
        {
            filename = baseFile.filename;
            parentDirectoryID = baseFile.parentDirectoryID;
            isHidden = baseFile.isHidden;
            type = baseFile.type;
            playerCreated = baseFile.playerCreated;
            author = baseFile.author;
            createdDate = baseFile.createdDate;
            actionID = baseFile.actionID;

            data = fileData;
            fileNameLocKey = baseFile.fileNameLocKey;
            fileNameLocKeyReplacements = baseFile.fileNameLocKeyReplacements;
            iconState = baseFile.iconState;
            overrideFileSize = baseFile.overrideFileSize;
            overrideFileCompressionSize = baseFile.overrideFileCompressionSize;
            overrideFileSizeIdentifier = baseFile.overrideFileSizeIdentifier;
            requiredFileId = baseFile.requiredFileId;
            crossTypeData = fileCrossTypeData;
            this.baseCrossTypeData = baseCrossTypeData;
            fileSize = "-1B";
            fileSizeInBytes = baseFile.fileSizeInBytes;
            isStayOnTopWindow = baseFile.isStayOnTopWindow;
            wasRecentlyAdded = baseFile.wasRecentlyAdded;
            overrideSpawningType = baseFile.overrideSpawningType;
            stopDuplicateAction = baseFile.stopDuplicateAction;
            playerCreatedAndSaved = baseFile.playerCreatedAndSaved;
            CalculateFileSize();
        }

        /// <summary>
        /// Chooses the name source in this order: the raw filename for player-created files or for
        /// non-res files without a key; the key with replacements when any exist; a chronolog date
        /// built from filename for res files; otherwise the key alone.
        /// </summary>
        public async UniTask<string> GetLocalizedFileName()
        {
            if (playerCreated || (fileNameLocKey.IsNullOrWhitespace() &&
                                  type != DEFileType.res))
            {
                return filename;
            }

            if (fileNameLocKeyReplacements != null &&
                fileNameLocKeyReplacements.Any())
            {
                return await LocalizationUtils.GetLocalizedFileNamesString(
                    fileNameLocKey,
                    new List<object>(fileNameLocKeyReplacements));
            }

            return type == DEFileType.res
                ? LocalizationUtils.GetLocalizedChronologDate(filename)
                : await LocalizationUtils.GetLocalizedFileNamesString(
                    fileNameLocKey,
                    null);
        }

        public async UniTask<string> GetLocalizedFilePath()
        {
            // Reads the parent directory record and then that directory's own file entry; when the
            // entry is null, no path can be built.
            var parentDirectoryFile =
                await (await FileIO.ReadDirectoryFromIDAsync(parentDirectoryID))
                    .GetDirectoryFile();

            if (parentDirectoryFile == null)
            {
                Debug.LogError("Could not read path from " + parentDirectoryID);
                return "";
            }

            // Makes the same choice as GetLocalizedFileName, except that the res test comes before
            // the replacements test, so a res file always gets the date form here.
            var fileName = playerCreated || (fileNameLocKey.IsNullOrWhitespace() &&
                                             type != DEFileType.res)
                ? filename
                : type == DEFileType.res
                    ? LocalizationUtils.GetLocalizedChronologDate(filename)
                    : fileNameLocKeyReplacements != null &&
                      fileNameLocKeyReplacements.Any()
                        ? await LocalizationUtils
                            .GetLocalizedFileNamesString(fileNameLocKey,
                                new List<object>(fileNameLocKeyReplacements))
                        : await LocalizationUtils.GetLocalizedFileNamesString(
                            fileNameLocKey,
                            null);
            
            // Only one parent level is prefixed: a parent shown as "Docs" and a file named "notes"
            // give "Docs/notes", with no extension.
            return await parentDirectoryFile.Value.GetLocalizedFileName() + "/" +
                fileName;
        }

        /// <summary>
        /// Builds the raw identifier used for window filepaths, rename lookups and action removal.
        /// For example, parentDirectoryID "home" and filename "notes" give "home/notes" followed by
        /// the type's EnumMember value. Localized names are not used here.
        /// </summary>
        public string GetFilepath()
        {
            return parentDirectoryID + "/" +
                   filename + type.GetExtension();
        }

        /// <summary>
        /// Folders show the display key of their DEFolder data instead of the file name key; every
        /// other file uses GetLocalizedFileName.
        /// </summary>
        public async UniTask<string> GetLocalizedDisplayName()
        {
            if (data is DEFolder f)
            {
                return await LocalizationUtils.GetLocalizedFileNamesString(
                    f.displayNameLocKey,
                    null);
            }

            return await GetLocalizedFileName();
        }

        /// <summary>
        /// This is the non-localized version of GetLocalizedDisplayName: a folder returns its
        /// displayName and any other file returns its raw filename.
        /// </summary>
        public string GetDisplayName()
        {
            return data is DEFolder f ? f.displayName : filename;
        }

        public string GetDisplayFileSize()
        {
            return fileSize;
        }

        public string GetFileAuthor()
        {
            return author;
        }

        public string GetCreatedDate()
        {
            return createdDate;
        }

        /// <summary>
        /// Works on a struct copy, so the original is left as it was. The copy is marked
        /// player-created and given the current user as author, which also makes
        /// GetLocalizedFileName return its raw filename. Its data reference is still the
        /// original's.
        /// </summary>
        public DEFile DuplicateFile()
        {
            var currentFile = this;
            currentFile.filename = filename;
            currentFile.playerCreated = true;
            currentFile.author = SaveDataManager.Instance.GetCurrentUserString();
            return currentFile;
        }

        /// <summary>
        /// Attaches dataToSave to this file. If ValidatePermission allows it, the existing file is
        /// updated in place; otherwise the data is saved as a new player-created file in
        /// currentDirectory under a name made unique there. The caller must use the returned struct
        /// to see the new filename and author.
        /// </summary>
        public async UniTask<DEFile> SaveChanges(DEFileData dataToSave,
            string newFilename, DEDirectory currentDirectory)
        {
            // dataToSave.file receives a copy of the struct as it stands now, before the else
            // branch changes filename, author and playerCreated.
            dataToSave.file = this;
            data = dataToSave;

            if (ValidatePermission())
            {
                await data.UpdateFileData();
            }
            else
            {
                filename = await currentDirectory.ValidateUniqueLocalizedFilename(newFilename, type);
                author = SaveDataManager.Instance.GetCurrentUserString();
                playerCreated = true;
                await FileIO.WriteFileOnDirectoryByIDAsync(currentDirectory.id, this);
            }

            return this;
        }

        /// <summary>
        /// Lists the types treated as system software; every other type returns false.
        /// </summary>
        public bool IsSystemSoftware()
        {
            switch (type)
            {
                case DEFileType.browser:
                case DEFileType.installer:
                case DEFileType.wastebin:
                case DEFileType.mall:
                case DEFileType.res:
                case DEFileType.folder:
                case DEFileType.shortcut:
                case DEFileType.nosShell:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true only when three conditions hold: the author maps to a permission level
        /// other than None, a file with requiredFileId is restorable, and the author's level does
        /// not exceed the current user's level in enum order.
        /// </summary>
        public bool ValidatePermission()
        {
            var currentPermission = SaveDataManager.Instance.GetPermissionLevel();
            // Some known author aliases are mapped to permission level names before parsing; any
            // other author string is parsed unchanged.
            var fileAuthor = author switch
            {
                "M4x1mus" => "Maximus",
                "GHalibut" => "Admin",
                "GMaximus" => "Admin",
                "GAdmin" => "Admin",
                "Guppy" => "Admin",
                _ => author
            };

            // Parsing ignores case. If parsing fails, the out value is the enum's default value,
            // which then goes through the same checks.
            Enum.TryParse(fileAuthor, true, out DEPermissionLevel fileAuthorPermission);

            if (fileAuthorPermission == DEPermissionLevel.None)
            {
                return false;
            }

            if (!requiredFileId.IsNullOrWhitespace() &&
                !DesktopExplorerUtils.IsFileRestorable(this))
            {
                return false;
            }

            // The enum order acts as the privilege order. For example, an author level with value
            // 1 and a user level with value 2 give true, and the reverse gives false.
            return fileAuthorPermission <= currentPermission;
        }

        /// <summary>
        /// Keeps a stored positive byte count unless an override size is set; otherwise it fills
        /// fileSizeInBytes from CalculatedFileSize. Both paths format the text with
        /// overrideFileSizeIdentifier.
        /// </summary>
        private void CalculateFileSize()
        {
            if(fileSizeInBytes > 0 && overrideFileSize <= 0)
            {
                fileSize =
                    DesktopExplorerUtils.GetFileReadableSize(fileSizeInBytes,
                        overrideFileSizeIdentifier);
                return;
            }
            
            fileSizeInBytes = CalculatedFileSize();
            fileSize =
                DesktopExplorerUtils.GetFileReadableSize(fileSizeInBytes,
                    overrideFileSizeIdentifier);
        }
        
        /// <summary>
        /// Returns a float in the range [min, max), because NextDouble always stays below 1.
        /// </summary>
        private static float RandomRange(float min, float max)
        {
            t_random ??= new System.Random();
            return (float)(t_random.NextDouble() * (max - min) + min);
        }

        /// <summary>
        /// The upper bound is exclusive, as in Random.Next, so RandomRange(-512, 512) yields -512
        /// through 511.
        /// </summary>
        private static int RandomRange(int min, int max)
        {
            t_random ??= new System.Random();
            return t_random.Next(min, max);
        }

        /// <summary>
        /// Generates a plausible byte count for each type, returning a positive override unchanged.
        /// For npg, stp, res, img and skt, data must be the matching subclass, and any type not
        /// listed throws ArgumentOutOfRangeException.
        /// </summary>
        private float CalculatedFileSize()
        {
            if(overrideFileSize > 0)
            {
                return overrideFileSize;
            }
            
            switch (type)
            {
                // These types have no size and return -1, which becomes fileSizeInBytes.
                case DEFileType.unknown:
                case DEFileType.folder:
                case DEFileType.cmp:
                case DEFileType.corrupted:
                case DEFileType.wastebin:
                    return -1;
                // Uses a 256-byte base plus 150 bytes per character, scaled by 0.7 to 1.3. For
                // example, 10 characters give 1756 bytes, which lands between 1229 and 2282 after
                // truncation to int.
                case DEFileType.npg:
                {
                    var text = ((DENotepage)data).text ?? "";
                    var charCount = text.Length;
                    var r = RandomRange(0.7f, 1.3f);
                    return (int)((256 + charCount * 150f) * r);
                }
                // Uses the same rule plus 1024 bytes and a wider 0.6 to 1.4 factor, so empty text
                // gives 1280 bytes scaled to between 768 and 1791.
                case DEFileType.stp:
                {
                    var text = ((DEStoryteller)data).text ?? "";
                    var charCount = text.Length;
                    var r = RandomRange(0.6f, 1.4f);
                    return (int)((256 + charCount * 150f + 1024) * r);
                }
                // Uses the same per-character rule on Content, with a narrower 0.8 to 1.2 factor.
                case DEFileType.res:
                {
                    var content = ((DEEntryRestore)data).Content ?? "";
                    var charCount = content.Length;
                    var r = RandomRange(0.8f, 1.2f);
                    return (int)((256 + charCount * 150f) * r);
                }
                // Adds 1792 to 2304 bytes for each non-empty image path. For example, three
                // populated paths give a total between 5376 and 6912.
                case DEFileType.img:
                {
                    var size = 0;
                    void AddIfPopulated(string path)
                    {
                        // 2KB ± 256B per mask
                        if (!string.IsNullOrEmpty(path)) 
                            size += 2048 + RandomRange(-256, 257);
                    }
                    AddIfPopulated(((DEImage)data).imagePath);
                    AddIfPopulated(((DEImage)data).blueMaskedImagePath);
                    AddIfPopulated(((DEImage)data).redMaskedImagePath);
                    AddIfPopulated(((DEImage)data).yellowMaskedImagePath);
                    AddIfPopulated(((DEImage)data).alternateImagePath);
                    return size;
                }
                // The base size is 18432 to 22527 bytes, and a background image path adds another
                // 12288 to 18431.
                case DEFileType.skt:
                {
                    // 20KB ± 10%
                    var baseLine = RandomRange(0.9f, 1.1f);
                    var size = (int)(20480f * baseLine);
        
                    // 15KB ± 20% for background image
                    if (!string.IsNullOrEmpty(((DESketchy)data).backgroundImagePath))
                        size += (int)(15360 * RandomRange(0.8f, 1.2f));
                
                    return size;
                }
                case DEFileType.installer:
                    return 512000 + RandomRange(-100000, 100000); // Random between 412,000 and 612,000
                case DEFileType.browser:
                    // Browser and mall return fixed sizes, so their size is the same on every
                    // load.
                    return 3_092_565;
                case DEFileType.shortcut:
                    return 1024 + RandomRange(-512, 512); // Random between 512-1536
                case DEFileType.mall:
                    return 402457f;
                case DEFileType.nosShell:
                    return 2048 + RandomRange(-512, 512); // Random between 1.5-2.5KB
                default:
                    // Types such as cross-type or future values land here and make the constructor
                    // throw.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Compares only name, type, creation date, icon state and the size fields. Data, parent
        /// directory, author and the flags are ignored, so same-named files in different
        /// directories with equal sizes compare equal.
        /// </summary>
        public bool Equals(DEFile other)
        {
            return filename == other.filename && type == other.type && createdDate == other.createdDate &&
                   iconState == other.iconState && overrideFileSize == other.overrideFileSize &&
                   overrideFileCompressionSize == other.overrideFileCompressionSize && fileSize == other.fileSize &&
                   fileSizeInBytes == other.fileSizeInBytes;
        }

        public override bool Equals(object? obj)
        {
            return obj is DEFile other && Equals(other);
        }

        /// <summary>
        /// Hashes exactly the fields that Equals compares, so equal values always produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(filename, (int)type, createdDate, (int)iconState, overrideFileSize,
                overrideFileCompressionSize, fileSize, fileSizeInBytes);
        }
    }

    public static class DEFileTypeExtensions
    {
        /// <summary>
        /// Maps each openable type to the program that handles it; any other value, such as
        /// shortcut, wastebin, cmp or corrupted, maps to Unknown.
        /// </summary>
        public static DESoftwareType GetSoftwareType(this DEFileType value)
        {
            return value switch
            {
                DEFileType.folder => DESoftwareType.FileExplorer,
                DEFileType.npg => DESoftwareType.NotePage,
                DEFileType.stp => DESoftwareType.Storyteller,
                DEFileType.img => DESoftwareType.ImageViewer,
                DEFileType.skt => DESoftwareType.Sketchy,
                DEFileType.res => DESoftwareType.Chronolog,
                DEFileType.browser => DESoftwareType.Browser,
                DEFileType.mall => DESoftwareType.Mall,
                DEFileType.installer => DESoftwareType.DEInstaller,
                DEFileType.nosShell => DESoftwareType.Terminal,
                _ => DESoftwareType.Unknown
            };
        }

        /// <summary>
        /// Uses reflection to read the EnumMember attribute on the enum member named by the value.
        /// Every DEFileType value passed in needs that attribute, because a missing attribute
        /// leaves no Value to read.
        /// </summary>
        public static string GetExtension(this DEFileType fileType)
        {
            return ((System.Runtime.Serialization.EnumMemberAttribute)Attribute
                .GetCustomAttribute(fileType.GetType().GetMember(fileType.ToString())[0],
                    typeof(System.Runtime.Serialization.EnumMemberAttribute))).Value;
        }

        /// <summary>
        /// Installer, browser, shortcut and mall share the executable key, and unlisted types get
        /// the unknown key; the chosen key is then localized.
        /// </summary>
        public static async UniTask<string> GetDescriptiveFileType(
            this DEFileType value)
        {
            var softwareLocKey = value switch
            {
                DEFileType.folder => "Folder_Descriptive",
                DEFileType.npg => "Notepage_Descriptive",
                DEFileType.stp => "Storyteller_Descriptive",
                DEFileType.img => "ImageViewer_Descriptive",
                DEFileType.skt => "Sketchy_Descriptive",
                DEFileType.res => "Chronolog_Descriptive",
                DEFileType.nosShell => "Shell_Descriptive",
                DEFileType.cmp => "FlatFile_Descriptive",
                DEFileType.installer or DEFileType.browser or DEFileType.shortcut or DEFileType.mall => "Executable_Descriptive",
                _ => "Unknown_Descriptive"
            };
            return await LocalizationUtils.GetLocalizedSoftwareString(softwareLocKey, null);
        }
    }

    /// <summary>
    /// Base class for per-type file content. It holds icon sprites and action sets set from
    /// outside, plus a back-reference to the owning DEFile. That reference is excluded from JSON,
    /// so code must assign it, as SaveChanges and UpdateFilenameAndExtension do.
    /// </summary>
    public abstract class DEFileData
    {
        protected SODefinitions.FileActions.FileActionsSO closeActions;
        protected Sprite dialogIconSprite;
        protected Sprite explorerIconSprite;
        /// <summary>
        /// This is a struct copy, not a live link, so changes made to a DEFile elsewhere do not
        /// reach this field.
        /// </summary>
        [JsonIgnore] public DEFile file;
        protected SODefinitions.FileActions.FileActionsSO openActions;
        protected SODefinitions.FileActions.FileActionsSO passwordDialogActions;

        /// <summary>
        /// Lists names that an instant photo file cannot simply be renamed to;
        /// UpdateFilenameAndExtension appends "(1)" to them.
        /// </summary>
        private readonly List<string> polaroidFilenameExceptions = new()
        {
            "arcade",
            "aquarium",
            "candies",
            "camera",
            "crime",
            "emotions",
            "magic",
            "paint",
            "video"
        };

        /// <summary>
        /// Dialog rendering gets the dialog sprite; every other render type gets the explorer
        /// sprite.
        /// </summary>
        public Sprite GetIconSprite(FileRenderType type)
        {
            return type == FileRenderType.DialogFile
                ? dialogIconSprite
                : explorerIconSprite;
        }

        public void SetCloseActions(
            SODefinitions.FileActions.FileActionsSO actions)
        {
            closeActions = actions;
        }

        public void SetOpenActions(SODefinitions.FileActions.FileActionsSO actions)
        {
            openActions = actions;
        }

        public void SetPasswordDialogActions(
            SODefinitions.FileActions.FileActionsSO actions)
        {
            passwordDialogActions = actions;
        }

        public SODefinitions.FileActions.FileActionsSO GetOpenActions()
        {
            return openActions;
        }

        public void ConfigureFile(Sprite explorerSprite, Sprite dialogSprite)
        {
            explorerIconSprite = explorerSprite;
            dialogIconSprite = dialogSprite;
        }

        /// <summary>
        /// Applies the file's window preferences to the recipe, announces the open, clears the
        /// selection and then lets the subclass open the file. The result can be null when the
        /// subclass opens no window.
        /// </summary>
        [ItemCanBeNull]
        public async Task<WindowController> OpenFileAction(
            WindowRecipe windowRecipe)
        {
            windowRecipe.IsStayOnTopWindow = file.isStayOnTopWindow;
            if (file.overrideSpawningType != WindowSpawningType.Default)
            {
                windowRecipe.SpawningType = file.overrideSpawningType;
            }
            DEOSEvent.Sender.SendFileOpenedEvent(this);
            DEInput.InputController.Instance.CleanupSelectedFiles();
            return await OnOpenFile(windowRecipe);
        }

        protected abstract Task<WindowController>
            OnOpenFile(WindowRecipe windowRecipe);

        /// <summary>
        /// This method is async void, so callers cannot await it and errors never reach them.
        /// Failures are logged in the catch block, and finally resets the cursor, including after
        /// the early returns.
        /// </summary>
        public virtual async void DuplicateAction()
        {
            try
            {
                if (file.stopDuplicateAction)
                {
                    DesktopExplorerUtils.DisplayNoEditOpenFilePermissionAlert(file.GetFilepath());
                    return;
                }
                DEInput.InputController.Instance.SetVirtualCursorImage(
                    Desktop.DECursor.Loading);
                var parentDirectory =
                    await FileIO.ReadDirectoryFromIDAsync(file.parentDirectoryID);

                // The duplicate would add one more entry, so a directory already holding
                // MaxFilesInDirectory entries refuses it.
                if (parentDirectory.fileList.Count >=
                    StringConstants.FileSysConstants.MaxFilesInDirectory)
                {
                    DENotificationEvent.Sender.SendWarning("MaxNumberOfFilesInDirectoryTitle",
                        "MaxNumberOfFilesInDirectoryBody");
                    return;
                }

                var newFile = file.DuplicateFile();

                // For a file named by a key, the localized name is stored as the copy's plain
                // filename and the key is cleared, so the copy keeps that text as its own name.
                if (!file.fileNameLocKey.IsNullOrWhitespace())
                {
                    var replacements =
                        file.fileNameLocKeyReplacements is not null
                            ? new List<object>(file.fileNameLocKeyReplacements)
                            : null;

                    var filename =
                        await LocalizationUtils.GetLocalizedFileNamesString(
                            file.fileNameLocKey, replacements);
                    newFile.filename = filename;
                    newFile.fileNameLocKey = null;
                }

                // Makes a shallow copy of this data object; its sprites and action sets remain
                // shared with the original.
                var clone = (DEFileData)MemberwiseClone();
                clone.file = newFile.CreateCopy();

                // The uniqueness check runs after localization, so the copy of a localized file is
                // checked against its displayed name.
                var validatedFilename = await parentDirectory.ValidateUniqueLocalizedFilename(newFile.filename, newFile.type);
                newFile.filename = validatedFilename;
                await FileIO.WriteFileOnDirectoryByIDAsync(file.parentDirectoryID,
                    newFile);
                AudioController.PlayOneShot(FMODEvents.Instance.FileDuplicated);
                DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric
                    .DuplicateFile);
                // newFile.data is the same reference as file.data, because DuplicateFile copies
                // the struct without cloning its data.
                DEOSEvent.Sender.SendFileDuplicatedEvent(newFile.data, clone);
            }
            catch (Exception e)
            {
                Debug.LogError($"Cannot Duplicate File: {e.Message}");
            }
            finally
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(
                    Desktop.DECursor.Default);
            }
        }

        /// <summary>
        /// Only opens a rename dialog and passes this data object to it. The rename metric is
        /// counted as soon as the dialog opens.
        /// </summary>
        public virtual async void RenameAction()
        {
            var window = await WindowSpawnerController.SpawnWindow(
                new WindowRecipe(DESoftwareType.InputDialog, "", WindowSpawningType.Centered, default, default,
                    TaskbarTabType.User, true, DESoftwareType.Unknown, null, false));
            window.SetupAndFocusWindow("", DESoftwareType.InputDialog, null);
            window.GetComponent<InputDialogController>()
                .InitializeAsRenameDialog(this);
            DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric
                .RenameFile);
        }

        /// <summary>
        /// Removes the file from its directory and, unless requiredFileId is set, writes the same
        /// file into the waste bin directory. Failures are logged rather than thrown, and finally
        /// resets the cursor.
        /// </summary>
        public virtual async UniTask DeleteAction()
        {
            try
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(
                    Desktop.DECursor.Loading);
                await FileIO.DeleteFileOnDirectoryByID(file);
                if(string.IsNullOrEmpty(file.requiredFileId))
                    await FileIO.WriteFileOnDirectoryByIDAsync(
                        StringConstants.FileSysConstants.WasteBinDirectory,
                        file);
                DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric
                    .DeleteFile);
            }
            catch (Exception e)
            {
                Debug.LogError($"Cannot Delete File: {e.Message}");
            }
            finally
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(
                    Desktop.DECursor.Default);
            }
        }

        public async UniTask OpenPropertiesAction()
        {
            // Spawns the Properties window, fills it from this file, and titles it with the
            // localized display name followed by the localized properties label.
            var winRecipe = new WindowRecipe(DESoftwareType.Properties, "",
                WindowSpawningType.OSDriven, default, default, TaskbarTabType.User, false,
                DESoftwareType.Unknown, null, false);
            var windowRoot = await WindowSpawnerController.SpawnWindow(
                winRecipe);
            WindowController windowController =
                windowRoot.GetComponent<WindowController>();
            var controller =
                windowRoot.GetComponent<Program.PropertiesController>();

            await controller.ConfigureFileData(file);

            var localizedTitle = await file.GetLocalizedDisplayName();
            var propertiesLabel = await LocalizationUtils.GetLocalizedSoftwareString(StringConstants.FileSysConstants.PropertiesTitleLocKey, null);
            
            windowController.SetupAndFocusWindow($"{localizedTitle} {propertiesLabel}", DESoftwareType.Properties, null);
            DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric
                .ViewProperties);

            //Cleanup selected files
            DEInput.InputController.Instance.CleanupSelectedFiles();
        }

        /// <summary>
        /// Renames and possibly retypes the file. The extension text is parsed to a DEFileType
        /// (case-sensitive, unknown on failure), a converted file is built and saved over the old
        /// path, and a rename event is raised. Because the method is async void, exceptions do not
        /// return to the caller.
        /// </summary>
        public async void UpdateFilenameAndExtension(string newFileName,
            string @extension)
        {
            // DEFile copy is required to save the new one without instantly overwriting the reference
            // the file param contains.
            var oldFilepath = file.GetFilepath();
            var tempFile = DEFileConverter.ConvertFile(
                Enum.TryParse(extension, out DEFileType fileType) ? fileType : DEFileType.unknown,
                newFileName, file);
            tempFile.playerCreated = true;
            file.playerCreated = true;
            // The converted data is pointed at the original file copy, which still has the old
            // name.
            if (tempFile.data != null)
                tempFile.data.file = file;

            // An instant photo file cannot take a listed name unless it already has it. Renaming
            // one to "camera" saves it as "camera(1)", while keeping an existing "camera" name
            // changes nothing.
            if (file.requiredFileId?.Contains("instantPhoto") == true && polaroidFilenameExceptions.Contains(tempFile.filename) && file.filename != tempFile.filename)
            {
                tempFile.filename += "(1)";
            }

            await FileIO.UpdateFileWithRename(tempFile, oldFilepath);

            DEOSEvent.Sender.SendFileRenamedEvent(tempFile.data);
        }

        /// <summary>
        /// Stores this data in its file copy and writes it back. When oldFilePath is given, the
        /// write goes through the rename path so that the entry at the old path is replaced.
        /// </summary>
        public async UniTask UpdateFileData(string oldFilePath = null, bool isOverwrite = false)
        {
            file.data = this;
            if (oldFilePath != null)
            {
                await FileIO.UpdateFileWithRename(file, oldFilePath);
                return;
            }
            await FileIO.UpdateFileData(file);
        }
    }
}
