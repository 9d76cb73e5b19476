/*
 * Applies a progress change in two stages. First, four folders of the GHalibut user are each read,
 * flagged with disableNavigation and written back, one after another. Then the two photo files in
 * the Halibut pictures folder get their createdDate replaced by a fixed date string, and that
 * folder is written back. Each read finishes before its write starts, because every step yields a
 * UniTask converted to a coroutine.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress.Actions;
using UnityEngine.Serialization;

namespace Progress {
    public class MemoryMazeAndBigCatchDate : DEAction {
        private const string WHATISLEFT_FOLDER_ID = "whatIsLeft";
        private const string ISSLOWLY_FOLDER_ID = "isSlowly";
        private const string FADING_FOLDER_ID = "fading";
        private const string AWAY_FOLDER_ID = "away";
        private const string FAMILYPHOTOS_FOLDER_ID = "pictures";
        private const string BIGCATCH_FILEPATH = "pictures/bigCatch.img";
        private const string ANGLERTRIO_FILEPATH = "pictures/anglerTrio.img";
        private const string FISHINGPHOTOSUPLOAD_NEWDATE = "04/19/1998";
        public DEActionId ActionId { get; }
        public bool IsDebugIgnorable => true;


        public IEnumerator Execute() {
            yield return SetGHalibutDirectoryDisableNavigation(WHATISLEFT_FOLDER_ID);
            yield return SetGHalibutDirectoryDisableNavigation(ISSLOWLY_FOLDER_ID);
            yield return SetGHalibutDirectoryDisableNavigation(FADING_FOLDER_ID);
            yield return SetGHalibutDirectoryDisableNavigation(AWAY_FOLDER_ID);
            Models.DEDirectory directory = null;
            // The continuation stores the read result in the local. Yielding the coroutine holds
            // Execute until that has happened, so directory is filled before the loop.
            yield return FileIO.ReadDirectoryFromIDAsync(FAMILYPHOTOS_FOLDER_ID, DEUser.Halibut)
                .ContinueWith(result => directory = result).ToCoroutine();
            for (var i = 0; i < directory.fileList.Count; i++) {
                var file = directory.fileList[i];
                // Only the big catch and angler trio files match; every other entry is left as
                // read.
                if (file.GetFilepath() != BIGCATCH_FILEPATH && file.GetFilepath() != ANGLERTRIO_FILEPATH) continue;
                file.createdDate = FISHINGPHOTOSUPLOAD_NEWDATE;
                directory.fileList[i] = file;
            }

            yield return FileIO.WriteOnDirectoryAsync(directory, null, Event.DEOSFileOperationType.FileWritten,
                DEUser.Halibut);
        }

        private IEnumerator SetGHalibutDirectoryDisableNavigation(string folderId)
        {
            Models.DEDirectory directory = null;
            yield return FileIO.ReadDirectoryFromIDAsync(folderId, DEUser.GHalibut)
                .ContinueWith(result => directory = result).ToCoroutine();
            // The folder must exist for this user, since the result is used without a null check.
            directory!.disableNavigation = true;
            yield return FileIO.WriteOnDirectoryAsync(directory, null, Event.DEOSFileOperationType.FileWritten,
                DEUser.GHalibut);
        }


    }
}
