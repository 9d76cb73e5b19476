/*
 * Swaps an existing file for another one. It reads both files, gives the replacement the old
 * file's parent directory (and, optionally, its filename), then hands the result to
 * FileIO.UpdateFileWithRename against the old path. The two reads happen one after another, so
 * both values are set before they are combined.
 */
using Cysharp.Threading.Tasks;
using Files;
using Models;
using System.Collections;
using UnityEngine;

namespace Progress
{
    [System.Serializable]
    public class DEFileReplaceAction : DEAction
    {
        [SerializeField]
        public string filepathToReplace;

        [SerializeField]
        public string newFilepath;

        [SerializeField]
        public bool keepOriginalFileName;

        [SerializeField]
        public bool markAsRecentlyAdded;

        public Actions.DEActionId ActionId => Actions.DEActionId.FileReplace;

        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            DEFile replacedFile = default;
            DEFile updateFile = default;

            // Both reads use DEUser.NotSet, so this action always works on the default filesystem.
            yield return FileIO.ReadFileFromFilePath(this.filepathToReplace, DEUser.NotSet)
                .ContinueWith((result) =>
                {
                    return replacedFile = result;
                })
                .ToCoroutine();

            yield return FileIO.ReadFileFromFilePath(this.newFilepath, DEUser.NotSet)
                .ContinueWith((result) =>
                {
                    return updateFile = result;
                })
                .ToCoroutine();

            // Example: replacing "docs/old.txt" with "tmp/new.txt" while keepOriginalFileName is
            // set keeps the filename "old". When it is not set, the replacement keeps "new".
            if (this.keepOriginalFileName)
                updateFile.filename = replacedFile.filename;

            // Update updated file infos
            updateFile.parentDirectoryID = replacedFile.parentDirectoryID;

            // The old file's path is what gets updated, so the replacement takes over the old
            // entry in the original directory.
            yield return FileIO.UpdateFileWithRename(updateFile, this.filepathToReplace, this.keepOriginalFileName, markAsRecentlyAdded, true)
                .ToCoroutine();
        }
    }
}
