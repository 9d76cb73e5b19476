/*
 * Holds data for a flattened file set whose contents live in a separate flattened directory named
 * by filesLocation. Opening the file starts extraction instead of opening a window. Duplicating
 * copies the flattened directory under a new name before the duplicate entry is written.
 */
using System;
using System.Threading.Tasks;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using OS;
using OS.Daemon;
using Progress;
using UnityEngine;
using Utils;
using Windows;

#nullable enable
namespace Models
{
    public class DEFileFlattener : DEFileData
    {
        public string filesLocation;

        /// <summary>
        /// Opens no window and always returns null.
        /// </summary>
        protected override Task<WindowController?> OnOpenFile(
            WindowRecipe windowRecipe)
        {
            FileFlattener.DidClickExtract(this);
            return Task.FromResult<WindowController?>(null);
        }

        /// <summary>
        /// Skips the base checks for stopDuplicateAction and unique filenames, and plays the sound
        /// before anything is written.
        /// </summary>
        public override async void DuplicateAction()
        {
            try
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(
                    Desktop.DECursor.Loading);
                var parentDirectory =
                    await FileIO.ReadDirectoryFromIDAsync(file.parentDirectoryID);

                if (parentDirectory.fileList.Count >=
                    StringConstants.FileSysConstants.MaxFilesInDirectory)
                {
                    DENotificationEvent.Sender.SendWarning("MaxNumberOfFilesInDirectoryTitle",
                        "MaxNumberOfFilesInDirectoryBody");
                    return;
                }

                AudioController.PlayOneShot(FMODEvents.Instance.FileDuplicated);
                var currentFileFlattener = file.data as DEFileFlattener;
                var oldFfile = FileIO.ReadFlattenedDirectory(currentFileFlattener.filesLocation);
                // The new store's name encodes local time down to the millisecond, in
                // yyyyMMddHHmmssfff order.
                var generatedFilename = $"ffiles_{DateTime.Now:yyyyMMddHHmmssfff}";
                await FileIO.WriteFlattenedDirectory(new DEDirectory(generatedFilename, oldFfile.fileList));

                // filesLocation is switched to the new store before DuplicateFile copies the
                // struct, so the written duplicate refers to that store.
                currentFileFlattener.filesLocation = generatedFilename;
                file.data = currentFileFlattener;

                var newFile = file.DuplicateFile();
                await FileIO.WriteFileOnDirectoryByIDAsync(file.parentDirectoryID, newFile);
            }
            catch (Exception e)
            {
                Debug.LogError($"Could not duplicate file: {e.Message}");
            }
            finally
            {
                DEInput.InputController.Instance.SetVirtualCursorImage(
                    Desktop.DECursor.Default);
            }
        }
    }
}
