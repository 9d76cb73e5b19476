/*
 * Deletes the file at filepathToDelete through FileIO, tagging the operation as FileDeleted, and
 * finishes when the deletion task completes. The stored user is passed directly to the delete
 * call.
 */
using Cysharp.Threading.Tasks;
using Event;
using Files;
using System.Collections;
using UnityEngine;

namespace Progress
{
    [System.Serializable]
    public class DEFileDeleteAction : DEAction
    {
        [SerializeField]
        public string filepathToDelete;

        [SerializeField]
        public bool isCustomUserFilesystem;

        [SerializeField]
        public DEUser user;

        public Actions.DEActionId ActionId => Actions.DEActionId.FileDelete;

        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            yield return FileIO.DeleteFileByFilepath(this.filepathToDelete, this.user, DEOSFileOperationType.FileDeleted)
                .ToCoroutine();
        }
    }
}
