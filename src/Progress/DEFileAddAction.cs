/*
 * Runs a file-add step: it loads a file from a path, writes it into a target directory or the
 * waste bin, and can then unlock it and raise a system notification. Each asynchronous FileIO or
 * localization call is turned into a coroutine step with ToCoroutine. Its result is copied into a
 * local through ContinueWith, so the following steps see the loaded value. The user is passed to
 * FileIO only when isCustomUserFilesystem is set; otherwise default(DEUser) is used. The steps run
 * in a fixed order: read, optional existence check, write, unlock, notify, and finally a wait for
 * end of frame.
 */
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Sirenix.Utilities;
using StringConstants;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Utils;

namespace Progress
{
    [System.Serializable]
    public class DEFileAddAction : DEAction
    {
        [SerializeField]
        public string filepathToAdd;

        [SerializeField]
        public string directoryID;

        [SerializeField]
        public bool isWasteBin;

        [SerializeField]
        public bool verifyIfFileExists;

        [SerializeField]
        public bool sendSystemNotification;

        [SerializeField]
        public bool muteSystemNotificationAudio;

        /// <summary>
        /// When false, writes pass -1 as the folder position instead of customFolderPosition.
        /// </summary>
        [SerializeField]
        public bool overrideFolderPosition;

        public int customFolderPosition;

        [SerializeField]
        public bool isCustomUserFilesystem;

        [SerializeField]
        public DEUser user;

        [SerializeField]
        public bool markAsRecentlyAdded;

        [SerializeField]
        public bool markAsFileUnlocked;

        public Actions.DEActionId ActionId => Actions.DEActionId.FileAdd;

        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            DEFile newFile = default;
            // The yield waits for the read to finish, so newFile is filled before any later line
            // touches it.
            yield return FileIO.ReadFileFromFilePath(this.filepathToAdd, this.isCustomUserFilesystem ? this.user : default(DEUser))
                .ContinueWith((result) =>
                {
                    return newFile = result;
                })
                .ToCoroutine();

            // The parent is set from directoryID before any branch runs, including the waste-bin
            // write.
            newFile.parentDirectoryID = this.directoryID;

            // verifyIfFileExists is checked first, so isWasteBin only matters when verification is
            // off. When verifying, the file is written to directoryID only if no file with that
            // name is already there; otherwise nothing is written.
            if (this.verifyIfFileExists)
            {
                bool isFileInDirectory = false;
                yield return FileIO.IsFileOnDirectory(this.directoryID, newFile.filename, this.isCustomUserFilesystem ? this.user : default(DEUser))
                    .ContinueWith(result => isFileInDirectory = result)
                    .ToCoroutine();


                if (!isFileInDirectory)
                {
                    // The two calls differ only in the position argument: customFolderPosition, or
                    // -1 when no override is requested.
                    if (overrideFolderPosition)
                        yield return FileIO.WriteFileOnDirectoryByIDAsync(this.directoryID, newFile, DEOSFileOperationType.FileWritten, customFolderPosition, this.isCustomUserFilesystem ? this.user : default(DEUser), this.markAsRecentlyAdded).ToCoroutine();
                    else
                        yield return FileIO.WriteFileOnDirectoryByIDAsync(this.directoryID, newFile, DEOSFileOperationType.FileWritten, -1, this.isCustomUserFilesystem ? this.user : default(DEUser), this.markAsRecentlyAdded).ToCoroutine();
                }
            }
            else if (this.isWasteBin)
            {
                if (overrideFolderPosition)
                    yield return FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.WasteBinDirectory, newFile, DEOSFileOperationType.FileWritten, customFolderPosition, this.isCustomUserFilesystem ? this.user : default(DEUser), this.markAsRecentlyAdded).ToCoroutine();
                else
                    yield return FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.WasteBinDirectory, newFile, DEOSFileOperationType.FileWritten, -1, this.isCustomUserFilesystem ? this.user : default(DEUser), this.markAsRecentlyAdded).ToCoroutine();
            }
            else
            {
                if (overrideFolderPosition)
                    yield return FileIO.WriteFileOnDirectoryByIDAsync(this.directoryID, newFile, DEOSFileOperationType.FileWritten, customFolderPosition, this.isCustomUserFilesystem ? this.user : default(DEUser), this.markAsRecentlyAdded).ToCoroutine();
                else
                    yield return FileIO.WriteFileOnDirectoryByIDAsync(this.directoryID, newFile, DEOSFileOperationType.FileWritten, -1, this.isCustomUserFilesystem ? this.user : default(DEUser), this.markAsRecentlyAdded).ToCoroutine();
            }

            // Runs after the write has finished. The nested unlock action is yielded inline, so
            // the notification below waits for it to complete.
            if (this.markAsFileUnlocked)
            {
                // Without a requiredFileId there is nothing to unlock, so only a warning is logged
                // and the action carries on.
                if (newFile.requiredFileId.IsNullOrWhitespace())
                {
                    Debug.LogWarning($"Cannot mark file {newFile.filename} as unlocked cause it doesn't have a requiredFileId");
                }
                else
                {
                    Actions.DEUnlockFileAction unlockFileAction = new Actions.DEUnlockFileAction
                    {
                        requiredFileId = newFile.requiredFileId
                    };
                    yield return unlockFileAction.Execute();
                }
            }

            if (this.sendSystemNotification)
            {
                string localizedFileName = "";

                // if the file could be localized otherwise the localization has to be done here
                if (newFile.type == DEFileType.res)
                {
                    // Files of type res get a chronolog-date localization built from their
                    // filename. Every other type looks up its fileNameLocKey asynchronously.
                    localizedFileName = LocalizationUtils.GetLocalizedChronologDate(newFile.filename);
                }
                else
                {
                    yield return LocalizationUtils.GetLocalizedFileNamesString(newFile.fileNameLocKey)
                        .ContinueWith((result) =>
                        {
                            return localizedFileName = result;
                        }
                    ).ToCoroutine();
                }

                // Path.GetExtension keeps the leading dot and returns an empty string when the
                // path has none.
                string fileExtension = Path.GetExtension(filepathToAdd);
                // Falls back to the raw filename when localization yields nothing or the
                // BAD_LOCALIZATION_KEY marker. Example: filename "notes", a failed lookup and the
                // path "x/notes.txt" give the placeholder "<b>notes.txt</b>".
                localizedFileName = localizedFileName.IsNullOrWhitespace() || localizedFileName == "BAD_LOCALIZATION_KEY"
                    ? newFile.filename
                    : localizedFileName;

                DESysNotificationEvent.Sender.SendSystemNotificationWithDescriptionPlaceholderArgs(DESystemNotificationType.Default,
                        "SystemNotificationNewFileAdded",
                        new System.Collections.Generic.List<object>() { $"<b>{localizedFileName}{fileExtension}</b>" }, this.muteSystemNotificationAudio, null);
            }

            // The action completes only at the end of the current frame, after everything above
            // has run.
            yield return new WaitForEndOfFrame();
        }
    }
}
