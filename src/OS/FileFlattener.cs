/*
 * Packs a set of desktop files into a single compressed-type file and unpacks it again.
 * CompressFiles writes the chosen files into a separately stored flattened directory named by
 * timestamp. It then removes those files from their directory and adds a cmp file whose
 * DEFileFlattener data points at that stored directory. DidClickExtract reverses this: it reads
 * the stored directory back, deletes it, replaces the cmp file with the extracted files under
 * unique names and reloads the file system. Both run as async void with a loading cursor that the
 * finally block restores, and errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Desktop;
using DEInput;
using Event;
using Files;
using Models;
using Progress;
using Sirenix.Utilities;
using UnityEngine;
using Utils;

namespace OS
{
    public static class FileFlattener
    {
        /// <summary>
        /// Callers cannot await this, so any failure ends in the catch below.
        /// </summary>
        public static async void CompressFiles(List<DEFile> fileList)
        {
            // Null or empty input returns before the cursor changes.
            if (fileList.IsNullOrEmpty())
                return;

            try
            {
                // set cursor
                InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
                
                // check write permissions
                int deniedPermissions = fileList.Count(deFile => !deFile.ValidatePermission());
                // A single file without permission stops the whole operation before anything is
                // written, and the warning shows how many files were denied.
                if (deniedPermissions > 0)
                {
                    DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs(
                        "FileFlattenerExceptionTitle",
                        "FileFlattenerNoAccessBody",
                        new object[] { deniedPermissions });
                    return;
                }
            
                // All files are treated as living in the first file's directory, so only entries
                // of that directory are removed later.
                var workingDirectory = fileList.First().parentDirectoryID;
                // Names the stored directory by local time down to milliseconds, so two
                // flattenings in the same second still get different names.
                var generatedFilename = string.Format("ffiles_{0:yyyyMMddHHmmssfff}", DateTime.Now);
                
                // create compressed directory
                await FileIO.WriteFlattenedDirectory(new DEDirectory(generatedFilename, fileList));
                string fileSizeIdentifier = null;
                var compressedFileSizeTotal = 0f;
                var filepathsToRemove = new HashSet<string>();
                // Each file adds its compression override when that is positive, or else its byte
                // size divided by three and rounded up: a 1000-byte file adds 334, and a 0-byte
                // file adds 0.
                foreach (var file in fileList)
                {
                    filepathsToRemove.Add(file.GetFilepath());
                    // The first non-blank size identifier among the files is kept, and later ones
                    // are ignored.
                    if (!file.overrideFileSizeIdentifier.IsNullOrWhitespace() && fileSizeIdentifier.IsNullOrWhitespace())
                    {
                        fileSizeIdentifier = file.overrideFileSizeIdentifier;
                    }

                    // assume 3x file size compression when no compression size override is set
                    compressedFileSizeTotal += (file.overrideFileCompressionSize > 0
                        ? file.overrideFileCompressionSize
                        : (int)Math.Ceiling(file.fileSizeInBytes / 3.0));
                }
                
                var workingDirectoryData = await FileIO.ReadDirectoryFromIDAsync(workingDirectory);
                // remove files from original directory
                for (var i = workingDirectoryData.fileList.Count - 1; i >= 0; i--)
                {
                    // Walks backwards so RemoveAt does not shift entries that have not been
                    // visited yet; matching is by file path, not by reference.
                    if (filepathsToRemove.Contains(workingDirectoryData.fileList[i].GetFilepath()))
                    {
                        workingDirectoryData.fileList.RemoveAt(i);
                    }
                }
                
                // create ffile
                var newFile = new DEFile
                {
                    filename = FileIO.GetUniqueFileName(StringConstants.FileSysConstants.FileFlattenerDefaultName, DEFileType.cmp, workingDirectoryData),
                    type = DEFileType.cmp,
                    data = new DEFileFlattener { filesLocation = generatedFilename },
                    parentDirectoryID = workingDirectory,
                    author = SaveDataManager.Instance.GetCurrentUserString(),
                    playerCreated = true,
                    createdDate = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString(),  
                    overrideFileSize = compressedFileSizeTotal,
                    overrideFileSizeIdentifier = fileSizeIdentifier,
                };
                // ExtractFiles needs this back-reference, because it reads ffile.file to find the
                // parent directory and the entry to remove.
                newFile.data.file = newFile;
                workingDirectoryData.fileList.Add(newFile);

                // write all files
                await FileIO.WriteOnDirectoryAsync(workingDirectoryData, fileDataWritten:newFile.data, operationType: DEOSFileOperationType.FileCompressed);

                // notify
                var compressedFiles = fileList.Select(deFile => deFile.data).ToList();
                // The event carries the data of the original files, not the new cmp file.
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileFlattened, compressedFiles));
                AudioController.PlayOneShot(FMODEvents.Instance.FileFlattened, 0.1f);
            }
            catch (Exception ex)
            {
                Debug.LogError($"FileFlattener - Error compressing files: {ex}");
            }
            finally
            {
                // Runs on every exit, including the permission early return.
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }
        }


        /// <summary>
        /// Public entry point that starts the extraction without waiting for it.
        /// </summary>
        public static void DidClickExtract(DEFileFlattener ffile)
        {
            ExtractFiles(ffile);
        }

        static async void ExtractFiles(DEFileFlattener ffile)
        {
            try
            {
                // set cursor
                InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
            
                // Fetch data
                var extractedFiles = FileIO.ReadFlattenedDirectory(ffile.filesLocation);
                var workingDirectoryData = await FileIO.ReadDirectoryFromIDAsync(ffile.file.parentDirectoryID);
                // The limit is checked against the current count before any deletion, so a refused
                // extraction leaves the cmp file and its stored directory intact.
                if (workingDirectoryData.fileList.Count >= StringConstants.FileSysConstants.MaxFilesInDirectory)
                {
                    DENotificationEvent.Sender.SendWarning(
                        "MaxNumberOfFilesInDirectoryTitle",
                        "MaxNumberOfFilesInDirectoryBody");
                    return;
                }
                
                // Delete flat directory
                FileIO.DeleteFlattenedDirectory(ffile.filesLocation);
                
                // remove the ffile
                var flattenedFileIndex = workingDirectoryData.fileList.IndexOf(ffile.file);
                // If the cmp entry is not found, extraction still proceeds and only adds the
                // files.
                if (flattenedFileIndex != -1)
                {
                    workingDirectoryData.fileList.RemoveAt(flattenedFileIndex);
                }
            
                // make sure all extracted files have a unique file name
                foreach (var extractedFile in extractedFiles.fileList)
                {
                    var file = extractedFile;
                    file.parentDirectoryID = ffile.file.parentDirectoryID;
                    // Each file is added before the next name is picked, so the uniqueness check
                    // also covers files extracted earlier in this loop; the back-reference mirrors
                    // the one set in CompressFiles.
                    file.filename = FileIO.GetUniqueFileName(file.filename, file.type, workingDirectoryData);
                    file.data.file = file;
                    workingDirectoryData.fileList.Add(file);
                }

                // save updated directory
                await FileIO.WriteOnDirectoryAsync(workingDirectoryData, operationType: DEOSFileOperationType.FileExtracted);
                
                // reload directory and only open the last extracted file
                var lastExtractedFileData = extractedFiles.fileList.Last().data;
                // Reloads as a plain write carrying only the last extracted file's data; Last
                // throws if the stored directory was empty, and the catch logs that after the
                // directory has already been saved.
                DEOSEvent.Sender.SendFileSystemReloadWithOperationType(DEOSFileOperationType.FileWritten, lastExtractedFileData, false);

                // notify
                var decompressedFiles = extractedFiles.fileList.Select(file => file.data).ToList();
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FlatFileExtracted, decompressedFiles));
                AudioController.PlayOneShot(FMODEvents.Instance.FileDeflattened, 0.1f);
            }
            catch (Exception ex)
            {
                Debug.LogError($"FileFlattener - Error extracting files: {ex}");
            }
            finally
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }    
        }
    }
}
