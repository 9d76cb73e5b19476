/*
 * Unlocks a folder by reading the file at folderFilepath, setting its folder state to Unlocked,
 * writing it back and playing the unlock sound. Each async file step is awaited as a coroutine, so
 * the read, the update and the sound happen in that order.
 */
using System.Collections;
using Audio;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using UnityEngine;

namespace  Progress.Actions.FileSystem
{
    public class DEUnlockFolderAction : DEAction
    {
        [SerializeField] private string folderFilepath;
        public DEActionId ActionId => DEActionId.UnlockFolder;
        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            DEFile folderFile = default;
            yield return FileIO.ReadFileFromFilePath(folderFilepath, DEUser.NotSet).ContinueWith((result) => folderFile = result).ToCoroutine();
            // A file whose data is not a DEFolder is left unchanged but is still written back.
            if (folderFile.data is DEFolder folder)
            {
                folder.state = FolderState.Unlocked;
            }

            yield return FileIO.UpdateFileData(folderFile).ToCoroutine();
            AudioController.PlayOneShot(FMODEvents.Instance.UnlockLockedFolder, 0.1f);
            yield return null;
        }
    }
}
