/*
 * Reloads one file from the file system for a user. When isProgressDirectory is set, it also
 * replaces a matching file in the directory of afterProgressFilepath with that refreshed copy.
 * Each async FileIO call becomes a coroutine step, and ContinueWith captures its result into a
 * local before the next step reads it. The replacement deletes the old file first, then writes the
 * refreshed file with its parent set to the target directory.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Progress.Actions;
using StringConstants;
using UnityEngine;
using Utils;

namespace Progress
{
    [System.Serializable]
    public class DERefreshFileFromFileSystemAction : DEAction
    {
        [SerializeField] private string filePathToRefresh;
        [SerializeField] private DEUser user;
        
        [SerializeField] private bool isProgressDirectory;
        [SerializeField] private string afterProgressFilepath;
        [SerializeField] private string afterProgressRequireFileId;

        public DEActionId ActionId => Actions.DEActionId.RefreshFileFromFileSystem;
        public bool IsDebugIgnorable => true;
        public System.Collections.IEnumerator Execute()
        {
            var refreshedFile = default(Models.DEFile?);

            yield return FileIO.RefreshFileFromFileSystem(filePathToRefresh, user).ContinueWith(result => refreshedFile = result)
                .ToCoroutine();

            if (isProgressDirectory)
            {
                var afterProgresDirectoryFilepath = DesktopExplorerUtils.GetFilepathDirectory(afterProgressFilepath);
                Models.DEDirectory afterProgressDirectory = default;

                yield return FileIO.ReadDirectoryFromIDAsync(afterProgresDirectoryFilepath, user)
                    .ContinueWith(result => afterProgressDirectory = result)
                    .ToCoroutine();

                // A file matches if its requiredFileId equals afterProgressRequireFileId or its
                // path equals afterProgressFilepath. The first match in list order wins, and a
                // null directory gives a null result.
                var afterProgressFile = afterProgressDirectory?.fileList.Where(file =>
                    file.requiredFileId == afterProgressRequireFileId || file.GetFilepath() == afterProgressFilepath)
                    .Select(file => (Models.DEFile?)file).FirstOrDefault();

                // If either the refreshed file or the match is missing, nothing is deleted or
                // written.
                if (afterProgressFile != null && refreshedFile != null)
                {
                    yield return FileIO.DeleteFileByFilepath(afterProgressFile.Value.GetFilepath(), user, DEOSFileOperationType.FileDeleted).ToCoroutine();
                    var file = refreshedFile.Value;
                    file.parentDirectoryID = afterProgresDirectoryFilepath;
                    yield return FileIO.WriteFileOnDirectoryByIDAsync(afterProgresDirectoryFilepath, file, DEOSFileOperationType.FileWritten, -1, user).ToCoroutine();
                }
            }
        }
    }
}
