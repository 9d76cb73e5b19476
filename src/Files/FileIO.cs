/*
 * Stores the simulated desktop file system and the game's save, settings and session data as JSON
 * files under Unity's persistent data path, and loads shipped content and dialogue lists read-only
 * from Resources. A directory is one JSON file per user and directory id. Callers read it with
 * ReadDirectoryFromIDAsync, change its fileList, and save it back through UpdateDirectory; most
 * public file write and delete methods then send a DEOSEvent so the desktop can reload. The async
 * directory and chronolog reads, WriteFileAsync and DeleteSaveFileAsync share one SemaphoreSlim
 * per full path, and async writes replace the target through a temporary file. Initialize must
 * supply the FileFactory before any method that builds a directory from JSON or prepares content
 * for render.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using Files.Converter;
using Models;
using Models.NextRooms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Program.Chronolog;
using Progress;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Utils;
using Windows;
using Object = UnityEngine.Object;
using Progress.Puzzles;
using Audio;
using static Event.DENotificationEvent;
using FileSysConstants = StringConstants.FileSysConstants;

namespace Files
{
    public static class FileIO
    {
        /// <summary>
        /// Set only by Initialize. Every method that turns a JSON model into a DEDirectory, or
        /// prepares a file or directory for render, calls into it, so those calls fail on a null
        /// reference until Initialize has run.
        /// </summary>
        private static FileFactory fileFactory = null;
        /// <summary>
        /// Used by the save, settings, session and directory reads and writes. Daemon data is read
        /// with its own settings and the dialogue loaders use default settings. The converters must
        /// read back what they write, so a saved file deserializes into the same model types.
        /// StringEnumConverter stores enums by name rather than by number.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = new JsonConverter[]
            {
                new DEImageConverter(),
                new DEStoryTellerConverter(),
                new DESketchyConverter(),
                new StringEnumConverter()
            }
        };
        /// <summary>
        /// One awaitable mutex per normalized absolute file path. Each is created on first use and
        /// kept in the dictionary from then on. It keeps async reads, async writes and save
        /// deletions of the same file from overlapping within this process.
        /// </summary>
        private static readonly Dictionary<string, SemaphoreSlim> FileLocks = new Dictionary<string, SemaphoreSlim>();

        private static SemaphoreSlim GetFileLock(string path)
        {
            // GetFullPath maps different spellings of the same file, such as relative paths or
            // mixed separators, to one key, so they share a single lock instead of each getting
            // their own.
            string normalizedPath = System.IO.Path.GetFullPath(path);
            // The dictionary itself is guarded with a plain lock because callers may resolve file
            // locks concurrently, and Dictionary is not safe for concurrent insertion.
            lock (FileLocks)
            {
                if (!FileLocks.TryGetValue(normalizedPath, out var fileLock))
                {
                    // An initial and maximum count of 1 turns the semaphore into a mutex that can
                    // be awaited with WaitAsync and held across awaits, which a lock statement
                    // cannot do.
                    fileLock = new SemaphoreSlim(1, 1);
                    FileLocks[normalizedPath] = fileLock;
                }
                return fileLock;
            }
        }

        public static void Initialize(FileFactory factory)
        {
            fileFactory = factory;
        }	

        #region WRITE
        /// <summary>
        /// Synchronous in-place overwrite with no file lock and no temporary file: StreamWriter
        /// truncates the target and rewrites it. Only the general and device settings writers use
        /// it, so those files are not coordinated with WriteFileAsync.
        /// </summary>
        private static void WriteFile<T>(string path, T file, string fileID)
        {
            // Resolves to <persistentDataPath>/<path>/<fileID>.json. The parent folder is created
            // first because StreamWriter throws when the directory is missing.
            String savePath = GetDirectoryPersistentPath(path, fileID);
            String directory = System.IO.Path.GetDirectoryName(savePath);
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            var stringFile = JsonConvert.SerializeObject(file, JsonSettings);

            using (var sw = new System.IO.StreamWriter(savePath))
            {
                sw.Write(stringFile);
            }
        }

        private static async UniTask WriteFileAsync<T>(string path, T file, string fileID)
        {
            String savePath = GetDirectoryPersistentPath(path, fileID);
            SemaphoreSlim fileLock = GetFileLock(savePath);
            // Serializing before waiting on the lock captures the object as it was at call time.
            // Changes the caller makes while this write waits behind another one are not included.
            var stringFile = JsonConvert.SerializeObject(file, JsonSettings);

            await fileLock.WaitAsync();
            try
            {
                // Directory creation, writing and the swap run on the thread pool so the caller's
                // thread is not blocked. The semaphore stays held across this await.
                await UniTask.RunOnThreadPool(() =>
                {
                    var directory = System.IO.Path.GetDirectoryName(savePath);
                    if (!System.IO.Directory.Exists(directory))
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }

                    // The full content goes to a sibling .tmp file first and is then swapped in. A
                    // later reader taking the same lock therefore never sees a half-written JSON
                    // at savePath, and an interrupted write leaves the old file intact.
                    var tmpPath = savePath + ".tmp";
                    using (var fileStream = new System.IO.FileStream(tmpPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                    using (var sw = new System.IO.StreamWriter(fileStream))
                    {
                        sw.Write(stringFile);
                    }

                    // File.Replace needs the destination to exist and File.Move throws when it
                    // does, hence the branch. Passing null as the backup name means no copy of the
                    // previous content is kept.
                    if (System.IO.File.Exists(savePath))
                    {
                        System.IO.File.Replace(tmpPath, savePath, null);
                    }
                    else
                    {
                        System.IO.File.Move(tmpPath, savePath);
                    }
                });
            }
            finally
            {
                // Released in finally so a failed write, such as an IOException, does not leave
                // the path locked and block every later read or write of that file.
                fileLock.Release();
            }
        }

        /// <summary>
        /// 1. Updates the directory and creates a new file that contains the last modification made and the new state of the directory
        /// 2. Saves the files and send it to the Desktop to render the updated state
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="fileDataWritten"></param>
        /// <param name="customUser"></param>
        public static async UniTask WriteOnDirectoryAsync(DEDirectory directory, DEFileData fileDataWritten = null,
            DEOSFileOperationType operationType = DEOSFileOperationType.FileWritten,
            DEUser customUser = DEUser.NotSet)
        {
            // The directory is saved first, and its directory file is then requested. When the
            // caller passed no file data, that file's data is what the reload event carries. The
            // last argument tells listeners whether the change happened in the wastebin.
            await UpdateDirectory(directory, customUser);
            var fileToEvaluate = await directory.GetDirectoryFile(customUser);

            var fileDataOnUpdate = fileDataWritten ?? fileToEvaluate?.data;
            DEOSEvent.Sender.SendFileSystemReloadWithOperationType(operationType, fileDataOnUpdate,
                directory.id == FileSysConstants.WasteBinDirectory);
        }

        public static async UniTask WriteOnProgressDirectoryAsync(DEDirectory directory, string progressDirectoryFilename,
            DEFileData fileDataWritten = null, DEOSFileOperationType operationType = DEOSFileOperationType.FileWritten,
            DEUser customUser = DEUser.NotSet)
        {
            // Overwrites the id on the caller's directory object, so the directory is saved under
            // progressDirectoryFilename and the caller's instance keeps that id afterwards. The
            // wastebin flag below then compares this new id.
            directory.id = progressDirectoryFilename;
            await UpdateDirectory(directory, customUser);
            var fileToEvaluate = await directory.GetDirectoryFile(customUser);

            var fileDataOnUpdate = fileDataWritten ?? fileToEvaluate?.data;
            DEOSEvent.Sender.SendFileSystemReloadWithOperationType(operationType, fileDataOnUpdate,
                directory.id == FileSysConstants.WasteBinDirectory);
        }

        public static async UniTask WriteSaveData(DESerializableSaveData saveData)
        {
            // Awaited write through the locked temp-file path, so a following ReadSaveData sees
            // the complete file.
            await WriteFileAsync(FileSysConstants.SaveDataPath, saveData, FileSysConstants.SaveDataFileID);
        }

        public static void WriteDaemonData(Dictionary<string, object> daemonMetrics)
        {
            // Fire-and-forget: this returns before the file is written, and any exception reaches
            // UniTask's unobserved-exception handling rather than the caller. WriteGlobalConfig
            // follows the same pattern.
            WriteFileAsync(FileSysConstants.DaemonDataFilepath, daemonMetrics,
                FileSysConstants.DaemonDataFileID).Forget();
        }

        public static void WriteGlobalConfig(DEGlobalConfig globalConfig)
        {
            // The empty path puts the config file directly under persistentDataPath, which is
            // where ReadGlobalConfig looks for it.
            WriteFileAsync("", globalConfig, FileSysConstants.GlobalConfigFilename).Forget();
        }

        /// <summary>
        /// Write a file on the provided Directory Id. This immediately triggers an event to send an action
        /// to the desktop to update the file system.
        /// </summary>
        /// <param name="directoryID"></param>
        /// <param name="file"></param>
        /// <param name="operationType"></param>
        /// <param name="customFolderPosition"></param>
        /// <param name="customUser"></param>
        /// <param name="recentlyAdded"></param>
        public static async UniTask WriteFileOnDirectoryByIDAsync(string directoryID, DEFile file,
            DEOSFileOperationType operationType = DEOSFileOperationType.FileWritten,
            int customFolderPosition = -1, DEUser customUser = DEUser.NotSet, bool recentlyAdded = false)
        {
            // The file is added to a freshly read copy of the directory, so unsaved edits held in
            // other DEDirectory instances in memory are not merged into the save.
            var directory = await ReadDirectoryFromIDAsync(directoryID, customUser);

            // Only an entry with the same name and the same type counts as a clash. Adding "log"
            // where "log" and "log(1)" of that type already exist stores it as "log(2)".
            file.filename = CalculateUniqueFileName(file.filename, file.type, directory);
            // Sets the data's back-reference after the rename so the file and its data agree on
            // the final filename.
            file.data.file = file;
            file.wasRecentlyAdded = recentlyAdded;
            // Only indexes 0 to Count-1 insert, and inserting also sets the sort type to Default.
            // With 3 files, positions 0-2 insert, while -1, 3 or 5 append and leave the sort type
            // unchanged.
            if (customFolderPosition > -1 && customFolderPosition < directory.fileList.Count)
            {
                directory.fileList.Insert(customFolderPosition, file);
                directory.fileSortType = FileSortType.Default;
            }
            else
            {
                directory.fileList.Add(file);
            }

            await WriteOnDirectoryAsync(directory, file.data, operationType, customUser);
        }

        /// <summary>
        /// Write a file on the provided Directory. This immediately triggers an event to send an action
        /// to the desktop to update the file system.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="file"></param>
        /// <param name="operationType"></param>
        /// <param name="customFolderPosition"></param>
        public static async UniTask WriteFileOnDirectoryByIDAsync(DEDirectory directory, DEFile file,
            DEOSFileOperationType operationType = DEOSFileOperationType.FileWritten,
            int customFolderPosition = -1, DEUser customUser = DEUser.NotSet, bool recentlyAdded = false)
        {
            // Same steps as the string overload, but uses the passed directory as-is without
            // re-reading it. Any unsaved changes already in that instance are saved together with
            // the new file.
            file.filename = CalculateUniqueFileName(file.filename, file.type, directory);
            file.data.file = file;
            file.wasRecentlyAdded = recentlyAdded;
            if (customFolderPosition > -1 && customFolderPosition < directory.fileList.Count)
            {
                directory.fileList.Insert(customFolderPosition, file);
                directory.fileSortType = FileSortType.Default;
            }
            else
            {
                directory.fileList.Add(file);
            }

            await WriteOnDirectoryAsync(directory, file.data, operationType, customUser);
        }

        public static async UniTask<bool> IsFileOnDirectory(string directoryId, string filename, DEUser customUser = DEUser.NotSet)
        {
            var directory = await ReadDirectoryFromIDAsync(directoryId, customUser);
            // Matches the name alone, whatever the file type, unlike the unique-name check, which
            // also compares type. A failed read returns null, so this line then throws.
            return directory.fileList.Any(file => file.filename == filename);
        }
        #endregion

        #region READ
        /// <summary>
        /// Synchronous read that does not take the per-path semaphore. FileShare.ReadWrite lets it
        /// open a file another handle has open for writing. A missing file or malformed JSON throws
        /// to the caller.
        /// </summary>
        private static T ReadJsonFileFromID<T>(string path, string fileID)
        {
            using (var fs = new System.IO.FileStream(GetDirectoryPersistentPath(path, fileID), System.IO.FileMode.Open,
                System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            using (var sr = new System.IO.StreamReader(fs))
            {
                var content = sr.ReadToEnd();
                var file = JsonConvert.DeserializeObject<T>(content, JsonSettings);
                return file;
            }
        }

        /// <summary>
        /// Prepares a directory for render by querying for file generation status
        /// </summary>
        /// <param name="directoryId"></param>
        /// <returns></returns>
        public static async UniTask<DEDirectory> PrepareDirectoryForRender(string directoryId)
        {
            var directory = await ReadDirectoryFromIDAsync(directoryId);
            // Reading goes through the same null-returning directory read; the factory then
            // queries generation status and returns the directory it prepares.
            return await fileFactory.PrepareDirectoryForRender(directory);
        }

        public static async UniTask<DEFile?> PrepareFileForRender(string filepath)
        {
            var file = await ReadFileFromFilePath(filepath);
            return await fileFactory.PrepareFileForRender(file);
        }

        public static async UniTask<DEFile> ReadFileFromFilePath(string filepath, DEUser customUser = DEUser.NotSet)
        {
            // The directory id is derived from the file path. The directory read returns null on
            // any failure, and that null is turned into an exception here so callers always get a
            // file or an exception.
            var directoryPath = DesktopExplorerUtils.GetFilepathDirectory(filepath);

            var directory = await ReadDirectoryFromIDAsync(directoryPath, customUser);
            if (directory == null)
            {
                throw new Exception("Attempting to read a directory that does not exists in filepath: " + filepath);
            }

            var file = directory.GetFile(filepath);
            if (file == null)
            {
                throw new Exception($"Could not find file {filepath} in {directory}");
            }

            return file.Value;
        }

        public static async UniTask<bool> FileExists(string filepath, DEUser deUser = DEUser.NotSet)
        {
            var directoryPath = DesktopExplorerUtils.GetFilepathDirectory(filepath);

            var directory = await ReadDirectoryFromIDAsync(directoryPath, deUser);
            // A failed directory read yields null and therefore false, rather than an exception.
            return directory?.GetFile(filepath) != null;
        }

        public static async UniTask<bool> FileExistsInWastebin(string filepath, string originalDirectoryId, DEUser deUser = DEUser.NotSet)
        {
            var directory = await ReadDirectoryFromIDAsync(DesktopExplorerUtils.GetFilepathDirectory(filepath), deUser);
            // Wastebin entries are looked up under the original directory id joined with the last
            // path segment. For example, "bin/report" with original id "docs" is looked up as
            // "docs/report".
            var wastebinFilepath = originalDirectoryId + "/" + filepath.Split("/").Last();
            return directory?.GetFile(wastebinFilepath) != null;
        }

        public static async UniTask<bool> DirectoryExists(string directoryID)
         {
            // ReadDirectoryFromIDAsync already turns its own failures into null. This catch also
            // turns anything thrown outside that read into false.
            try
            {
                var directory = await ReadDirectoryFromIDAsync(directoryID);
                return directory != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Despite the async signature, the file is read synchronously. Any failure, whether
        /// missing, unreadable or malformed, returns a fresh default object without writing it, so
        /// the file is first created by the next WriteSaveData.
        /// </summary>
        public static async UniTask<DESerializableSaveData> ReadSaveData()
        {
            try
            {
                return ReadJsonFileFromID<DESerializableSaveData>(FileSysConstants.SaveDataPath, FileSysConstants.SaveDataFileID);
            }
            catch (Exception) 
            {
                UnityEngine.Debug.Log("[FileIO] No save data found on disk. Returning in-memory defaults.");
                return new DESerializableSaveData();
            }
        }

        public static bool SaveDataExists()
        {
            try 
            {
                var saveData = ReadJsonFileFromID<DESerializableSaveData>(FileSysConstants.SaveDataPath, FileSysConstants.SaveDataFileID);
                if (saveData == null) return false;
                
                // A file that exists but holds only default values counts as no save data, so an
                // empty save written at startup does not look like progress.
                return !IsDefaultSaveData(saveData);
            }
            catch (Exception e) 
            {
                UnityEngine.Debug.LogWarning("found exception when reading from " + FileSysConstants.SaveDataPath + " - " + e.Message);
                return false;
            }
        }

        private static bool IsDefaultSaveData(DESerializableSaveData saveData)
        {
            // True only when every tracked field is empty or at its unset value. Collections must
            // be null or empty, the hint id and last user empty or equal to the PXUnknown / NotSet
            // enum names (compared as strings, as StringEnumConverter stores them), the time
            // offset equal to a freshly computed initial offset, and chapter persistence empty or
            // empty for every chapter of every user. Any one populated field makes the save
            // non-default.
            return (saveData.puzzlesCleared == null || !saveData.puzzlesCleared.Any()) &&
                (saveData.startedPuzzles == null || !saveData.startedPuzzles.Any()) &&
                (saveData.pausedPuzzles == null || !saveData.pausedPuzzles.Any()) &&
                (saveData.softwareInstalled == null || !saveData.softwareInstalled.Any()) &&
                (string.IsNullOrEmpty(saveData.currentPuzzleHintID) || saveData.currentPuzzleHintID == DEPuzzleId.PXUnknown.ToString()) &&
                (string.IsNullOrEmpty(saveData.lastLoginUser) || saveData.lastLoginUser == DEUser.NotSet.ToString()) &&
                (saveData.dateTimeOffset == DesktopExplorerUtils.CalculateInitialDateTimeOffset()) &&
                (saveData.unlockedCursors == null || !saveData.unlockedCursors.Any()) &&
                (saveData.timeElapsedByPuzzledId == null || !saveData.timeElapsedByPuzzledId.Any()) &&
                (saveData.chapterPersistence == null || !saveData.chapterPersistence.Any() || saveData.chapterPersistence.All(user => user.Value.All(chapter => !chapter.Value.Any())));
        }

        public static Dictionary<string, object> ReadDaemonData()
        {
            try
            {
                using (var sr = new StreamReader(GetDirectoryPersistentPath(FileSysConstants.DaemonDataFilepath,
                    FileSysConstants.DaemonDataFileID)))
                {
                    var content = sr.ReadToEnd();
                    // Uses its own settings, with TypeNameHandling.Auto and the daemon converter,
                    // to rebuild the object values instead of leaving them as raw JSON tokens.
                    var file = JsonConvert.DeserializeObject<Dictionary<string, object>>(content,
                        new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            Converters = new List<JsonConverter>() { new DEDaemonDataConverter() }
                        });
                    return file;
                }
            }
            catch (Exception)
            {
                // On any failure an empty dictionary is returned and also written in the
                // background, so the next read finds a file.
                UnityEngine.Debug.Log("FileIOError - Found no daemon data, creating new file...");
                var newMetrics = new Dictionary<string, object>();
                WriteDaemonData(newMetrics);
                return newMetrics;
            }
        }

        public static DEGlobalConfig ReadGlobalConfig()
        {
            try
            {
                // Empty path: the same location WriteGlobalConfig writes to.
                return ReadJsonFileFromID<DEGlobalConfig>("", FileSysConstants.GlobalConfigFilename);
            }
            catch (Exception)
            {
                UnityEngine.Debug.Log("FileIOError - Found no global config, creating new file...");
                var newConfigFile = new DEGlobalConfig()
                {
                    lastUpdateVersion = "0" // New install, 0 value should be able to catch the first if check for an update
                };
                WriteGlobalConfig(newConfigFile);
                return newConfigFile;
            }
        }

        /// <summary>
        /// Updates the data in the file. Metadata is not changed.
        /// </summary>
        /// <param name="fileToUpdate"></param>
        /// <param name="triggeredByFileExplorer"></param>
        public static async UniTask UpdateFileData(DEFile fileToUpdate, bool triggeredByFileExplorer = false, bool ignoreEventSend = false)
        {
            // No rename: oldFilePath stays empty, so the stored entry is found by the file's
            // current path and no unique-name calculation runs.
            await UpdateFile(fileToUpdate, isTriggeredByAction: triggeredByFileExplorer, ignoreEventSend: ignoreEventSend);
        }

        /// <summary>
        /// Updates the file data and the metadata. Special option to rename file.
        /// </summary>
        /// <param name="fileToUpdate"></param>
        /// <param name="oldFilePath"></param>
        /// <param name="skipFilenameCalc"></param>
        /// <param name="recentlyAdded">If true, this is a newly added file to the directory</param>
        public static async UniTask UpdateFileWithRename(DEFile fileToUpdate, string oldFilePath, bool skipFilenameCalc = false, bool recentlyAdded = false, bool isTriggeredByAction = false)
        {
            // The flag is set on the argument before saving, so the stored entry carries it.
            fileToUpdate.wasRecentlyAdded = recentlyAdded;
            await UpdateFile(fileToUpdate, oldFilePath, skipFilenameCalc, isTriggeredByAction);
        }

        private static async UniTask UpdateFile(DEFile fileToUpdate, string oldFilePath = "", bool skipFilenameCalc = false, bool isTriggeredByAction = false, bool ignoreEventSend = false)
        {
            // Loads the file's parent directory fresh from disk by parentDirectoryID. The stored
            // entry is replaced in that copy and then saved.
            var directoryToSave =
                await ReadDirectoryFromIDAsync(fileToUpdate.parentDirectoryID);

            if (!skipFilenameCalc)
            {
                // Applies only to renames (oldFilePath non-empty). If an entry already sits at the
                // new path, a unique name is computed from a second read of the directory, so
                // renaming "a" to an existing "b" yields "b(1)". skipFilenameCalc bypasses this
                // entirely.
                if (oldFilePath != "" && directoryToSave.fileList.Count(file => file.GetFilepath() == fileToUpdate.GetFilepath()) > 0)
                {
                    fileToUpdate.filename = await CalculateUniqueFileName(fileToUpdate.filename, fileToUpdate.type, fileToUpdate.parentDirectoryID);
                }                
            }

            // For a rename the directory still holds the entry under its old path, so that is what
            // is searched. Otherwise the current path is used.
            var filepathToFind = oldFilePath == "" ? fileToUpdate.GetFilepath() : oldFilePath;
            var fileIndex = directoryToSave.fileList.FindIndex(file => file.GetFilepath() == filepathToFind);
            // The back-reference is set after any rename so the event and the saved data carry the
            // final filename.
            fileToUpdate.data.file = fileToUpdate;

            await UpdateFoundFile(fileIndex, directoryToSave, fileToUpdate, isTriggeredByAction, ignoreEventSend);
        }

        private static async UniTask UpdateFoundFile(int index, DEDirectory directoryToSave, DEFile fileToUpdate, bool isTriggeredByAction, bool ignoreEventSend)
        {
            // The directory is saved only when the entry exists. A missing entry is logged and
            // nothing is written.
            if (index != -1)
            {
                directoryToSave.fileList[index] = fileToUpdate;
                await UpdateDirectory(directoryToSave);
            }
            else
            {
                UnityEngine.Debug.Log("Couldn't find file to update " + fileToUpdate.filename + " by file path in directory " + fileToUpdate.parentDirectoryID);
            }

            // Unless suppressed, the update event is sent even when the entry was not found and
            // nothing was saved.
            if (ignoreEventSend)
            {
                return;
            }
            DEOSEvent.Sender.SendFileUpdatedEvent(fileToUpdate.data, isTriggeredByAction);
        }

        /// <summary>
        /// Delete a file from the associated directory. This triggers an update to send action to the Desktop to update the file system.
        /// </summary>
        /// <param name="fileToDelete">The file to delete</param>
        public static async UniTask DeleteFileOnDirectoryByID(
            DEFile fileToDelete)
        {
            // Uses the current user and the FileDeleted operation type.
            await DeleteFileByFilepath(fileToDelete.GetFilepath());
        }

        public static async UniTask DeleteFileByFilepath(string filepath, DEUser customUser = DEUser.NotSet, DEOSFileOperationType operationType = DEOSFileOperationType.FileDeleted)
        {
            var directory = await ReadDirectoryFromIDAsync(DesktopExplorerUtils.GetFilepathDirectory(filepath), customUser);
            
            // Removes only the first entry whose path matches. Nothing is moved to the wastebin
            // here, unlike DeleteFilesBatch.
            var fileIndex = directory.fileList.FindIndex(file => file.GetFilepath() == filepath);
            DEFile? fileToDelete = null;

            if (fileIndex != -1)
            {
                fileToDelete = directory.fileList[fileIndex];
                directory.fileList.RemoveAt(fileIndex);
                await UpdateDirectory(directory, customUser);
            }
            else
            {
                UnityEngine.Debug.Log("Couldn't find file to delete " + filepath);
            }
            
            
            // The reload event is sent whether or not anything was removed; its data is null when
            // no entry matched.
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload, operationType, fileToDelete?.data));
        }
        
        public static async UniTask DeleteFilesBatch(List<DEFile> filesToDelete, DEUser customUser = DEUser.NotSet)
        {
            if (filesToDelete == null || filesToDelete.Count == 0)
            {
                return;
            }

            // All files are taken to share the first file's parent directory. Only that directory
            // is read, so files from other directories never match and are logged as missing.
            var directoryId = filesToDelete[0].parentDirectoryID;
            var directory = await ReadDirectoryFromIDAsync(directoryId, customUser);
            if (directory == null)
            {
                UnityEngine.Debug.LogWarning("DeleteFilesBatch - Could not read directory " + directoryId);
                return;
            }

            // Paths still to be removed. The set shrinks as matches are found, and whatever is
            // left over is reported as missing.
            var filepathSet = new HashSet<string>(filesToDelete.Select(f => f.GetFilepath()));
            var filesToSendToWastebin = new List<DEFile>();
            DEFileData lastDeletedFileData = null;

            // Walks backwards so RemoveAt does not shift the indexes still to be visited. Each
            // path is removed from the set only once, so if the directory holds two entries with
            // the same path, only the one nearer the end is removed.
            for (int i = directory.fileList.Count - 1; i >= 0; i--)
            {
                var file = directory.fileList[i];
                if (filepathSet.Remove(file.GetFilepath()))
                {
                    directory.fileList.RemoveAt(i);
                    // Because the loop runs backwards, the event ends up carrying the data of the
                    // removed file that was nearest the start of the list.
                    lastDeletedFileData = file.data;

                    // Files with a required file id are dropped from the directory without being
                    // placed in the wastebin.
                    if (string.IsNullOrEmpty(file.requiredFileId))
                    {
                        filesToSendToWastebin.Add(file);
                    }
                }
            }

            foreach (var missingPath in filepathSet)
            {
                UnityEngine.Debug.Log("DeleteFilesBatch - Couldn't find file to delete: " + missingPath);
            }

            // The source directory is saved before the wastebin is read. If the wastebin cannot be
            // read, the files are gone from the source but were never added to the bin.
            await UpdateDirectory(directory, customUser);

            if (filesToSendToWastebin.Count > 0)
            {
                var wastebinDir = await ReadDirectoryFromIDAsync(FileSysConstants.WasteBinDirectory, customUser);
                if (wastebinDir != null)
                {
                    for (int i = 0; i < filesToSendToWastebin.Count; i++)
                    {
                        var file = filesToSendToWastebin[i];
                        // Each name is checked against the bin's current list, including files
                        // added earlier in this loop, so two deleted files named "a" become "a"
                        // and "a(1)". Files are appended in reverse order of their original
                        // positions.
                        file.filename = CalculateUniqueFileName(file.filename, file.type, wastebinDir);
                        file.data.file = file;
                        wastebinDir.fileList.Add(file);
                    }
                    await UpdateDirectory(wastebinDir, customUser);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("DeleteFilesBatch - Could not read wastebin directory");
                }
            }

            // A single reload event covers the whole batch.
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload, DEOSFileOperationType.FileDeleted, lastDeletedFileData));
        }
        
        public static async UniTask DeleteFileOnWastebinByFilepath(string filepath, DEUser customUser = DEUser.NotSet, DEOSFileOperationType operationType = DEOSFileOperationType.FileDeleted)
        {
            // Unlike DeleteFileByFilepath, this always reads the wastebin directory, so filepath
            // must be the path under which the bin stores the file.
            var directory = await ReadDirectoryFromIDAsync(FileSysConstants.WasteBinDirectory, customUser);
            
            var fileIndex = directory.fileList.FindIndex(file => file.GetFilepath() == filepath);
            DEFile? fileToDelete = null;

            if (fileIndex != -1)
            {
                fileToDelete = directory.fileList[fileIndex];
                directory.fileList.RemoveAt(fileIndex);
                await UpdateDirectory(directory, customUser);
            }
            else
            {
                UnityEngine.Debug.Log("Couldn't find file to delete " + filepath);
            }
            
            
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload, operationType, fileToDelete?.data));
        }

        public static void DeleteSaveFile()
        {
            // Synchronous: deletes every file directly inside the save folder except the general
            // settings file. Subfolders and their contents are left alone.
            string dirPath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, FileSysConstants.SaveDataPath);
            if (System.IO.Directory.Exists(dirPath))
            {
                foreach (var file in System.IO.Directory.GetFiles(dirPath))
                {
                    string generalSettingsFilepath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath,
                        FileSysConstants.SaveDataPath, FileSysConstants.GeneralSettingsDataFileId + ".json");
                    if (file != generalSettingsFilepath)
                    {
                        System.IO.File.Delete(file);
                    }
                }
            }
        }
        
        public static async UniTask DeleteSaveFileAsync()
        {
            string dirPath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, FileSysConstants.SaveDataPath);
            if (!System.IO.Directory.Exists(dirPath))
                return;

            // The general settings file survives a save reset.
            string generalSettingsFilepath = System.IO.Path.Combine(dirPath, FileSysConstants.GeneralSettingsDataFileId + ".json");
            foreach (var file in System.IO.Directory.GetFiles(dirPath))
            {
                // Temporary files are also skipped. They belong to in-flight WriteFileAsync calls,
                // which hold the lock of the target path rather than the .tmp path, so deleting
                // one could make that write's final Replace or Move fail.
                if (file == generalSettingsFilepath || file.EndsWith(".tmp")) continue;

                // Waiting on each file's lock lets a WriteFileAsync already writing that file
                // finish first, and keeps a new write from swapping the file in while it is being
                // deleted.
                SemaphoreSlim fileLock = GetFileLock(file);
                await fileLock.WaitAsync();
                try
                {
                    await DeleteWithRetryAsync(file);
                }
                finally
                {
                    fileLock.Release();
                }
            }
        }

        /// <summary>
        /// Only IOException is retried. With the default of 3 attempts there are at most two 100 ms
        /// pauses, and the last failure is logged rather than thrown. Other exception types, such
        /// as UnauthorizedAccessException, propagate to the caller.
        /// </summary>
        private static async UniTask DeleteWithRetryAsync(string path, int attempts = 3)
        {
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    System.IO.File.Delete(path);
                    return;
                }
                catch (System.IO.IOException)
                {
                    if (i < attempts - 1)
                        await UniTask.Delay(TimeSpan.FromMilliseconds(100));
                    else
                        UnityEngine.Debug.LogWarning($"DeleteSaveFileAsync - could not delete '{path}' after {attempts} attempts, skipping.");
                }
            }
        }

        /// <summary>
        /// Restores a file from the wastebin directory
        /// </summary>
        /// <param name="file"></param>
        public static async UniTask RestoreFile(DEFile file)
        {
            var parentFolder =
                await ReadDirectoryFromIDAsync(file.parentDirectoryID);

            // Capacity is checked before anything changes. When the parent folder is full, a
            // warning is shown and the file stays in the wastebin.
            if (parentFolder.fileList.Count >= FileSysConstants.MaxFilesInDirectory)
            {
                DENotificationEvent.Sender.SendWarning("MaxNumberOfFilesInDirectoryTitle", 
                    "MaxNumberOfFilesInDirectoryBody", WindowSpawningType.Centered);
                return;
            }
            
            var directoryToSave =
                await ReadDirectoryFromIDAsync(FileSysConstants.WasteBinDirectory);

            // First throws if no wastebin entry has this path, which leaves both directories
            // untouched.
            var fileToDelete = directoryToSave.fileList.First(x => x.GetFilepath() == file.GetFilepath());
            directoryToSave.fileList.Remove(fileToDelete);
            // The wastebin is saved before the file is written back. WriteFileOnDirectoryByIDAsync
            // then re-reads the parent, renames on a clash, marks the file recently added and
            // sends the reload event.
            await UpdateDirectory(directoryToSave);

            await WriteFileOnDirectoryByIDAsync(file.parentDirectoryID, file, recentlyAdded: true);
        }
        /// <summary>
        /// Re-reads the original version of a file from the resource system and replaces the stored version.
        /// Returns the refreshed DEFile, or null if the file could not be found.
        /// </summary>
        public static async UniTask<DEFile?> RefreshFileFromFileSystem(string filePathToRefresh, DEUser user = DEUser.NotSet, string customWastebinFilepath = "")
        {
            // NotSet resolves to the current session user. The same user then selects both the
            // shipped resource and the persistent directory.
            var currentUser = user == DEUser.NotSet ? SaveDataManager.Instance.GetCurrentUser() : user;

            var directoryId = DesktopExplorerUtils.GetFilepathDirectory(filePathToRefresh);
            // A Resources path without an extension, FileSysDirectory/<user>/<directoryId>. It
            // holds the shipped JSON for the directory and is not affected by changes the player
            // makes.
            var persistentFilesSystemFolder = System.IO.Path.Combine(FileSysConstants.FileSysDirectory, currentUser.ToString(), directoryId);

            var originalContentPackage = UnityEngine.Resources.Load<UnityEngine.TextAsset>(persistentFilesSystemFolder);
            if (!originalContentPackage)
            {
                UnityEngine.Debug.LogError($"[FileIO] RefreshFileFromFileSystem - Could not load original directory from Resources: {persistentFilesSystemFolder}");
                return null;
            }
            var jsonFileModel = JsonConvert.DeserializeObject<DEDirectoryJsonModel>(originalContentPackage.text, JsonSettings);

            var originalDirectory = fileFactory.GeneratePopulatedDirectory(jsonFileModel);
            DEFile? originalFile;
            // A custom wastebin path looks the original up under a different path from the
            // persistent entry. In that case the parentDirectoryID is left as the resource defines
            // it.
            if (customWastebinFilepath.IsNullOrWhitespace())
            { 
                originalFile = originalDirectory.GetFile(filePathToRefresh);
            }
            else
            {
                originalFile = originalDirectory.GetFile(customWastebinFilepath);
            }

            if (originalFile == null)
            {
                UnityEngine.Debug.LogError($"[FileIO] RefreshFileFromFileSystem - Could not find file {filePathToRefresh} in original directory {directoryId}");
                return null;
            }

            var persistentDirectory = await ReadDirectoryFromIDAsync(directoryId, currentUser);
            if (persistentDirectory == null)
            {
                UnityEngine.Debug.LogError($"[FileIO] RefreshFileFromFileSystem - Could not read persistent directory {directoryId} for user {currentUser}");
                return null;
            }

            var refreshedFile = originalFile.Value;

            if (customWastebinFilepath.IsNullOrWhitespace())
            {
                refreshedFile.parentDirectoryID = directoryId;
            }
            refreshedFile.data.file = refreshedFile;

            // The persistent entry is always located by filePathToRefresh, even when the original
            // was found under the custom wastebin path.
            var fileIndex = persistentDirectory.fileList.FindIndex(file => file.GetFilepath() == filePathToRefresh);
            if (fileIndex == -1)
            {
                UnityEngine.Debug.LogWarning($"[FileIO] RefreshFileFromFileSystem - File {filePathToRefresh} not found in persistent directory, adding it instead");
                // When absent, the file is written as a new entry, which may rename it on a clash
                // and sends a reload event. The in-place replacement below saves without sending
                // any event.
                await WriteFileOnDirectoryByIDAsync(directoryId, refreshedFile, customUser: currentUser);
                return refreshedFile;
            }

            persistentDirectory.fileList[fileIndex] = refreshedFile;
            await UpdateDirectory(persistentDirectory, currentUser);
            UnityEngine.Debug.Log($"[FileIO] RefreshFileFromFileSystem - Successfully refreshed file {filePathToRefresh}");
            return refreshedFile;
        }

        /// <summary>
        /// Creates a new instance of the the file and updates it on the following directory.
        /// Useful for events that generate infiltarion logs after cleaning. It does not remove this particular file and Infiltrate logs can have the same name. The same name, should not have the same requiredFileID value.
        /// </summary>
        /// <param name="requiredFileId"></param>
        /// <param name="regenerationFolderId"></param>
        /// <param name="sourceFolderId"></param>
        /// <returns></returns>
        public static async UniTask<DEFile?> RegenerateFileFromFileName(string requiredFileId, string regenerationFolderId, string sourceFolderId = "")
        {
            // An empty source folder means the original lives in the same folder it is regenerated
            // into.
            if(sourceFolderId == "")
            {
                sourceFolderId = regenerationFolderId;
            }
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            
            // Loads the shipped directory for the current user. The null-forgiving operator below
            // only suppresses the warning, so a missing asset throws when its text is read.
            var persistentFilesSystemFolder = System.IO.Path.Combine(FileSysConstants.FileSysDirectory, currentUser.ToString(), sourceFolderId);

            var originalContentPackage = UnityEngine.Resources.Load<UnityEngine.TextAsset>(persistentFilesSystemFolder);
            var jsonFileModel = JsonConvert.DeserializeObject<DEDirectoryJsonModel>(originalContentPackage!.text, JsonSettings);
            
            var originalDirectory = fileFactory.GeneratePopulatedDirectory(jsonFileModel);
            
            // The match is by requiredFileId rather than by name, since several files may share a
            // name.
            var requiredOriginalFile = originalDirectory.fileList.FirstOrDefault(file => file.requiredFileId == requiredFileId);
            if(sourceFolderId != regenerationFolderId)
            {
                requiredOriginalFile.parentDirectoryID = regenerationFolderId;
            }

            // A match is treated as found only when its data is non-null; otherwise the error is
            // logged and null is returned.
            if (requiredOriginalFile.data != null)
            {
                AudioController.PlayOneShot(FMODEvents.Instance.fileRestore, 0.1f);
                //If the regenerated file is a file flattener restore also flattened directory files
                if (requiredOriginalFile.data is DEFileFlattener flattener)
                {
                    // Reads the flattened contents from Resources at
                    // FileSysDirectory/<user>/FileFlattenerPath/<filesLocation> and writes them to
                    // the persistent flattened folder before the flattener file itself reappears.
                    var directoryJsonModel = JsonConvert.DeserializeObject<DEDirectoryJsonModel>(UnityEngine.Resources.Load<UnityEngine.TextAsset>(
                        Path.Combine(FileSysConstants.FileSysDirectory, currentUser.ToString(), FileSysConstants.FileFlattenerPath, flattener.filesLocation)).text, JsonSettings);
                    await WriteFlattenedDirectory(fileFactory.GeneratePopulatedDirectory(directoryJsonModel));                  
                }
              
                // Goes through the unique-name logic, so regenerating next to a surviving copy
                // produces "name(1)", then "name(2)", and so on.
                await WriteFileOnDirectoryByIDAsync(regenerationFolderId, requiredOriginalFile,
                    DEOSFileOperationType.FileRegenerated);
                return requiredOriginalFile;
            }
            
            UnityEngine.Debug.LogError("Couldn't find file with requiredFileID: " + requiredFileId + " in folderId: " + regenerationFolderId);
            return null;
        }

        /// <summary>
        /// Public entry to the synchronous overload. It checks only the in-memory list of the given
        /// directory, not the saved file.
        /// </summary>
        public static string GetUniqueFileName(string filename, DEFileType type, DEDirectory directory)
        {
            return CalculateUniqueFileName(filename, type, directory);
        }

        /// <summary>
        /// Reads the directory from disk first and then applies the same loop as the synchronous
        /// overload. The suffix is always added to the original name, never to the previous
        /// candidate, giving "x", "x(1)", "x(2)" rather than "x(1)(1)". A null directory from a
        /// failed read throws.
        /// </summary>
        private static async UniTask<string> CalculateUniqueFileName(string filename, DEFileType type, string directory, DEUser customUser = DEUser.NotSet)
        {
            var newFilename = filename;

            var suffix = 1;
            var directoryContent =
                await ReadDirectoryFromIDAsync(directory, customUser);
            while (directoryContent.fileList.Any(content => content.filename == newFilename && content.type == type))
            {
                newFilename = $"{filename}({suffix})";
                suffix += 1;
            }
            return newFilename;
        }

        private static string CalculateUniqueFileName(string filename, DEFileType type, DEDirectory directory)
        {
            var newFilename = filename;

            var suffix = 1;

            while (directory.fileList.Any(content => content.filename == newFilename && content.type == type))
            {
                newFilename = $"{filename}({suffix})";
                suffix += 1;
            }

            return newFilename;
        }

        private static string GetDirectoryPersistentPath(string path, string directoryID)
        {
            // For example, path "p" and id "d" give <persistentDataPath>/p/d.json, and an empty
            // path gives <persistentDataPath>/d.json. The file name is always joined with a
            // forward slash.
            return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, path) +
                   System.IO.Path.AltDirectorySeparatorChar + directoryID + ".json";
        }
        
        #endregion

        #region  READ/WRITE PLAYER PREFS FILES 
        public static async UniTask WriteUserSession(DESession session)
        {
            var user = SaveDataManager.Instance.GetCurrentUser();

            // The session file lives in the current user's folder under UserSessionPath, the same
            // place ReadUserSession reads from.
            await WriteFileAsync(Path.Combine(FileSysConstants.GameDataFileSysPath,
                user.ToString(), FileSysConstants.UserSessionPath), session, FileSysConstants.UserSessionFileID);
        }

        public static async UniTask WriteUserSettingsData(DEUserSettings userSettings, DEUser user)
        {
            string path = System.IO.Path.Combine(FileSysConstants.GameDataFileSysPath, user.ToString(), FileSysConstants.UserSettingsFilePath);
            await WriteFileAsync(path, userSettings, FileSysConstants.UserSettingsFileID);
        }
        public static async UniTask WriteGeneralSettingsData(DEUserSettings userSettings)
        {
            // A synchronous write without the file lock. The completed task only keeps the method
            // awaitable like the other writers.
            WriteFile(FileSysConstants.SaveDataPath, userSettings,
                FileSysConstants.GeneralSettingsDataFileId);
            await UniTask.CompletedTask;
        }
        public static async UniTask WriteDeviceSettingsData(DEUserSettings userSettings)
        {
            WriteFile(FileSysConstants.DeviceSettingsDataFilepath, userSettings,
                FileSysConstants.DeviceSettingsDataFileId);
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Saves the current state of user <see cref="user"/> entry registry. 
        /// </summary>
        /// <param name="user"></param>
        /// <param name="entries"></param>
        public static async UniTask WriteChronologEntriesForUser(ChronologUser user, DEChronologEntries entries)
        {
            // The entries file sits directly in the chronolog user's folder, named after
            // ChronologEntriesFileID.
            string entriesPath = System.IO.Path.Combine(FileSysConstants.GameDataFileSysPath, user.ToString());
            await WriteFileAsync(entriesPath, entries, FileSysConstants.ChronologEntriesFileID);
        }

        public static async UniTask WriteFlattenedDirectory(DEDirectory directory)
        {
            var user = SaveDataManager.Instance.GetCurrentUser();

            // Stored in the user's flattened folder with directory.id as the file name.
            // ReadFlattenedDirectory and DeleteFlattenedDirectory expect that id as filesLocation.
            await WriteFileAsync(Path.Combine(FileSysConstants.GameDataFileSysPath, user.ToString(), FileSysConstants.FileFlattenerPath), directory, directory.id);
        }

        /// <summary>
        /// Writes &lt;GameDataFileSysPath&gt;/&lt;user&gt;/&lt;directory.id&gt;.json through the
        /// locked temp-file write. This is the same file ReadDirectoryFromIDAsync reads, so the
        /// directory id alone decides which file is overwritten.
        /// </summary>
        private static async UniTask UpdateDirectory(DEDirectory directory, DEUser user = DEUser.NotSet)
        {
            var currentUser = user == DEUser.NotSet ? SaveDataManager.Instance.GetCurrentUser() : user;
            await WriteFileAsync(Path.Combine(FileSysConstants.GameDataFileSysPath, currentUser.ToString()), directory, directory.id);
        }

        public static async UniTask<DEDirectory> ReadDirectoryFromIDAsync(string folderId,
            DEUser user = DEUser.NotSet)
        {
            DEUser currentUser;
            string persistentFilesSystemPath;

            try
            {
                // User resolution sits inside the try, so a failure there also ends in a null
                // result.
                currentUser = user == DEUser.NotSet ? SaveDataManager.Instance.GetCurrentUser() : user;
                persistentFilesSystemPath =
                    System.IO.Path.Combine(FileSysConstants.GameDataFileSysPath, currentUser.ToString());
                var readPath = GetDirectoryPersistentPath(persistentFilesSystemPath, folderId);
                // The build configuration and persistence flags are gathered before switching to
                // the thread pool and passed to the factory, so how the directory is populated can
                // depend on them.
                var isBuildDevOrQa = DEBuildConfig.IsBuildDevOrQa();
                var satisfiedFlags = DesktopExplorerUtils.GetSatisfiedPersistenceFlags();

                // Same lock that UpdateDirectory's writes of this path take, so a read never
                // overlaps a write of the same directory.
                SemaphoreSlim fileLock = GetFileLock(readPath);
                await fileLock.WaitAsync();
                try
                {
                    return await UniTask.RunOnThreadPool(() =>
                    {
                        using (var sr = new System.IO.StreamReader(readPath))
                        {
                            var content = sr.ReadToEnd();
                            var jsonModel = JsonConvert.DeserializeObject<DEDirectoryJsonModel>(content, JsonSettings);
                            var directory = fileFactory.GeneratePopulatedDirectory(jsonModel, isBuildDevOrQa, satisfiedFlags);
                            return directory;
                        }
                    });
                }
                finally
                {
                    fileLock.Release();
                }
            }
            catch (Exception e)
            {
                // Any failure, whether a missing file, malformed JSON or a population error,
                // becomes null. Root returns quietly while other ids log a warning. Callers that
                // use the result without checking it will throw.
                if (folderId == "root")
                {
                    return null;
                }
                UnityEngine.Debug.LogWarning("FileIO - unable to read directory from id " + folderId + ". " +  e.Message);
                return null;
            }
        }
        
        public static DEDirectory ReadFlattenedDirectory(string filesLocation, DEUser customUser = DEUser.NotSet)
        {
            // Synchronous read without the file lock. A missing or malformed file throws to the
            // caller.
            var currentUser = customUser == DEUser.NotSet ? SaveDataManager.Instance.GetCurrentUser() : customUser;
            var directoryJsonModel = ReadJsonFileFromID<DEDirectoryJsonModel>(Path.Combine(FileSysConstants.GameDataFileSysPath, currentUser.ToString(), FileSysConstants.FileFlattenerPath),
                filesLocation);
            return fileFactory.GeneratePopulatedDirectory(directoryJsonModel);
        }

        public static void DeleteFlattenedDirectory(string filesLocation)
        {
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            // Built the same way as the write in WriteFlattenedDirectory, so filesLocation must be
            // the id the flattened directory was saved under.
            var filePath = GetDirectoryPersistentPath(Path.Combine(FileSysConstants.GameDataFileSysPath, currentUser.ToString(), FileSysConstants.FileFlattenerPath),
                filesLocation);

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            else
            {
                UnityEngine.Debug.LogWarning("[FileIO]: Attempting to delete not existing file: " + filePath);
            }
        }

        public static DESession ReadUserSession()
        {
            var user = SaveDataManager.Instance.GetCurrentUser();

            // Same location as WriteUserSession. This throws when no session file has been written
            // yet.
            return ReadJsonFileFromID<DESession>(Path.Combine(FileSysConstants.GameDataFileSysPath, 
                user.ToString(), FileSysConstants.UserSessionPath), FileSysConstants.UserSessionFileID);
        }

        /// <summary>
        /// Retrieves the entries of the user <see cref="user"/>
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static DEChronologEntries ReadChronologEntriesForUser(ChronologUser user)
        {
            var entriesFilePath = System.IO.Path.Combine(FileSysConstants.GameDataFileSysPath, user.ToString());
            // Synchronous and without the lock. It throws when the file is missing.
            return ReadJsonFileFromID<DEChronologEntries>(entriesFilePath, 
                FileSysConstants.ChronologEntriesFileID);
        }

        /// <summary>
        /// Locked, thread-pool counterpart of ReadChronologEntriesForUser. It returns null both on
        /// any read or parse error and when the JSON deserializes to null, so callers must check
        /// the result.
        /// </summary>
        public static async UniTask<DEChronologEntries> ReadChronologEntriesForUserAsync(ChronologUser user)
        {
            string entriesFilePath = System.IO.Path.Combine(FileSysConstants.GameDataFileSysPath, user.ToString());
            string readPath = GetDirectoryPersistentPath(entriesFilePath, FileSysConstants.ChronologEntriesFileID);
            
            SemaphoreSlim fileLock = GetFileLock(readPath);
            await fileLock.WaitAsync();
            try
            {
                var entries = await UniTask.RunOnThreadPool(() =>
                {
                    using (var sr = new System.IO.StreamReader(readPath))
                    {
                        string content = sr.ReadToEnd();
                        return JsonConvert.DeserializeObject<DEChronologEntries>(content, JsonSettings);
                    }
                });
                
                if (entries != null)
                {
                    return entries;
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"FileIO - Deserialized null DEChronologEntries for user {user}, returning empty registry.");
                    return null;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"FileIO - Error reading DEChronologEntries for user {user}: {e.Message}");
                return null;
            }
            finally
            {
                fileLock.Release();
            }
        }

        public static DEUserSettings ReadUserSettings(DEUser user)
        {
            // No catch: a missing or malformed settings file throws to the caller.
            return ReadJsonFileFromID<DEUserSettings>(Path.Combine(FileSysConstants.GameDataFileSysPath,
                user.ToString(), FileSysConstants.UserSettingsFilePath), FileSysConstants.UserSettingsFileID);
        }

        /// <summary>
        /// Reads general settings from a file
        /// </summary>
        /// <returns></returns>
        public static DEUserSettings ReadGeneralSettings()
        {
            // The general settings file is the one both save-deletion methods deliberately keep.
            return ReadJsonFileFromID<DEUserSettings>(FileSysConstants.SaveDataPath,
                FileSysConstants.GeneralSettingsDataFileId);
        }
        
        public static DEUserSettings ReadDeviceSettings()
        {
            return ReadJsonFileFromID<DEUserSettings>(FileSysConstants.DeviceSettingsDataFilepath,
                FileSysConstants.DeviceSettingsDataFileId);
        }

        #endregion
        
        #region PIZARRO DIALOGUE SETTINGS 

        /// <summary>
        ///  Load the hint blocking dialogue assets from resource folder for the current user
        /// </summary>
        /// <returns></returns>
        public static DEPizarroDialogueList ReadHints()
        {
            // Dialogue lists are read from Resources per user with default JSON settings, without
            // the custom converters.
            var user = SaveDataManager.Instance.GetCurrentUser();
            var persistentFilesSystemFolder = System.IO.Path.Combine(
                FileSysConstants.PizarroDialoguePath, 
                user.ToString(), 
                FileSysConstants.ChapterHintsId);
            
            var assetFile = UnityEngine.Resources.Load<UnityEngine.TextAsset>(persistentFilesSystemFolder);
            try
            {
                // If the asset is missing, Load returns null and reading its text throws. The
                // catch turns that into an empty list, exactly as it does for malformed JSON.
                return JsonConvert.DeserializeObject<DEPizarroDialogueList>(assetFile!.text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"File IO - Error reading DEPizarroDialogueList for user {user.ToString()}. {e}");
                return new DEPizarroDialogueList();
            }
        }

        /// <summary>
        /// Load the Generic Pizarro Dialogues.
        /// </summary>
        /// <returns></returns>
        public static DEPizarroDialogueList ReadGenericPizarroDialogue()
        {
            // Unlike the other dialogue loaders, this path has no user segment: the generic
            // dialogue is shared by all users.
            var genericPizarroDialogueSystemFolder = System.IO.Path.Combine(
                FileSysConstants.PizarroDialoguePath,
                FileSysConstants.GenericDialogueId);
            
            var assetFile = UnityEngine.Resources.Load<UnityEngine.TextAsset>(genericPizarroDialogueSystemFolder);
            try
            {
                // A missing asset or malformed JSON both end in an empty list, logged as an error
                // here rather than a warning.
                return JsonConvert.DeserializeObject<DEPizarroDialogueList>(assetFile!.text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"File IO - Error reading DEPizarroDialogueList for Generic Pizarro Dialogue. {e}");
                return new DEPizarroDialogueList();
            }
        }

        /// <summary>
        /// Load the Pizarro dialogue for cutscenes
        /// </summary>
        /// <returns></returns>
        public static DEPizarroDialogueList LoadPizarroCutsceneDialogue()
        {
            var user = SaveDataManager.Instance.GetCurrentUser();
            // Per-user path: the same cutscene id under each user's dialogue folder.
            var cutscenePizarroDialogueSystemFolder = Path.Combine(
                FileSysConstants.PizarroDialoguePath,
                user.ToString(),
                FileSysConstants.CutsceneDialogueId); 
            
            var assetFile = UnityEngine.Resources.Load<UnityEngine.TextAsset>(cutscenePizarroDialogueSystemFolder);
            try
            {
                // Missing asset and parse failures both fall into the catch and give an empty
                // list.
                return JsonConvert.DeserializeObject<DEPizarroDialogueList>(assetFile!.text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"File IO - Error reading DEPizarroDialogueList for Cutscene Pizarro Dialogue. {e}");
                return new DEPizarroDialogueList();
            }
        }

        /// <summary>
        /// Load the Misc Pizarro Dialogue for the current user
        /// </summary>
        /// <returns></returns>
        public static DEPizarroDialogueList LoadPizarroMiscDialogue()
        {
            var user = SaveDataManager.Instance.GetCurrentUser();
            // Per-user path, as in the other Pizarro loaders.
            var miscPizarroDialogueSystemFolder = Path.Combine(
                FileSysConstants.PizarroDialoguePath,
                user.ToString(),
                FileSysConstants.MiscDialogueId);
            
            var assetFile = UnityEngine.Resources.Load<UnityEngine.TextAsset>(miscPizarroDialogueSystemFolder);
            try
            {
                // Missing asset and parse failures both fall into the catch and give an empty
                // list.
                return JsonConvert.DeserializeObject<DEPizarroDialogueList>(assetFile!.text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"File IO - Error reading DEPizarroDialogueList for Misc Pizarro Dialogue. {e}");
                return new DEPizarroDialogueList();
            }
        }
        #endregion

        #region NextRooms Dialogue Loading

        public static DENextRoomsDialogueList LoadNextRoomsRoomieDialogueList(string roomieId)
        {
            // The roomie id is the final path segment under the roomies dialogue folder.
            var nextRoomsDialogueSystemFolder = Path.Combine(
                FileSysConstants.NextRoomsDialoguePath,
                FileSysConstants.RoomiesDialoguePath,
                roomieId);
            
            var assetFile = UnityEngine.Resources.Load<UnityEngine.TextAsset>(nextRoomsDialogueSystemFolder);
            try
            {
                // No explicit null check, so a missing asset is reported through the catch like a
                // parse error and gives an empty list.
                return JsonConvert.DeserializeObject<DENextRoomsDialogueList>(assetFile!.text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"File IO - Error reading DENextRoomsDialogueList for RommieId: {roomieId}. {e}");
                return new DENextRoomsDialogueList();
            }
        }

        public static DENextRoomsDialogueList LoadNextInteractableDialogueList(string interactableId)
        {
            var interactableDialoguePath = Path.Combine(
                FileSysConstants.NextRoomsDialoguePath,
                FileSysConstants.InteractableDialoguePath,
                interactableId);

            var assetFile = UnityEngine.Resources.Load<UnityEngine.TextAsset>(interactableDialoguePath);
            // The explicit null check logs a missing asset separately from a parse error; both
            // cases return an empty list.
            if (assetFile == null)
            {
                UnityEngine.Debug.LogWarning($"File IO - No dialogue file found for interactable: {interactableId} at path: {interactableDialoguePath}");
                return new DENextRoomsDialogueList();
            }

            try
            {
                return JsonConvert.DeserializeObject<DENextRoomsDialogueList>(assetFile.text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"File IO - Error reading DENextRoomsDialogueList for interactableId: {interactableId}. {e}");
                return new DENextRoomsDialogueList();
            }
        }

        #endregion
    }
}
