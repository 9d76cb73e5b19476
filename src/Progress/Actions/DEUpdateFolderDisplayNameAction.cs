/*
 * Renames a folder by reading the file at the serialized path, setting its folder data's display
 * name and writing the file data back, waiting on each async step as a coroutine.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using UnityEngine;

namespace Progress.Actions
{
    [System.Serializable]
    public class DEUpdateFolderDisplayNameAction : DEAction
    {
        public  DEActionId ActionId => DEActionId.UpdateFolderDisplayName;
        public bool IsDebugIgnorable => false;
        
        [SerializeField] private string folderFilepath;
        [SerializeField] private string newDisplayName;

        
        public IEnumerator Execute()
        {
            // setter to ensure it saves back in filesystem
            var folderToUpdate = default(DEFile);
            // ContinueWith stores the read result in a local, because a coroutine cannot receive
            // the task's return value directly.
            yield return FileIO.ReadFileFromFilePath(folderFilepath, DEUser.NotSet).ContinueWith(result => folderToUpdate = result).ToCoroutine();

            // The explicit cast throws if the file's data is not a folder.
            var folder = (DEFolder)folderToUpdate.data;
            folder.displayName = newDisplayName;
            
            yield return FileIO.UpdateFileData(folderToUpdate).ToCoroutine();
        }
    }
}
