using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using UnityEngine;
using Random = UnityEngine.Random;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [Serializable]
    public class DEDirectoryUnlockedCondition : DECondition
    {
        [SerializeField] private string unlockedFilepath;

        public DEConditionId ConditionId => DEConditionId.DirectoryUnlocked;

        public async UniTask<bool> Completed()
        {
            try
            {
                DEFile folderFile = await FileIO.ReadFileFromFilePath(unlockedFilepath, DEUser.NotSet);

                if (folderFile.type == DEFileType.folder)
                {
                    DEFolder folder = folderFile.data as DEFolder;


                    return folder?.state == FolderState.Unlocked;
                }

                return false;
            }
            catch (Exception )
            {
                // ignored
            }

            return false;
        }

        public IEnumerator ForceComplete()
        {
            DEFile folder = default;
            Exception caught = null;
            yield return FileIO.ReadFileFromFilePath(unlockedFilepath, DEUser.NotSet)
                .ContinueWith(result => folder = result)
                .ToCoroutine(ex => caught = ex);

            if (caught != null)
            {
                string[] filepathParams = unlockedFilepath.Split("/");
                string parentDirId = filepathParams[0];
                string directoryID = parentDirId + "_progress";
                string folderFilepath = directoryID + "/" + filepathParams[1];

                bool exists = false;
                yield return FileIO.FileExists(folderFilepath, DEUser.NotSet)
                    .ContinueWith(result => exists = result)
                    .ToCoroutine();

                if (exists)
                {
                    yield return FileIO.ReadFileFromFilePath(folderFilepath, DEUser.NotSet)
                        .ContinueWith(result => folder = result).ToCoroutine();

                    FileIO.WriteFileOnDirectoryByIDAsync(parentDirId, folder,
                        DEOSFileOperationType.FileWritten, -1, DEUser.NotSet);
                }
                else
                {
                    //  log Attempts
                    UnityEngine.Debug.Log("Failed attempt to force add and unlock " + unlockedFilepath);

                    yield break;
                }
            }

            if (folder.data is not DEFolder folderData)
            {
                Debug.LogWarning($"directoryId: {unlockedFilepath} is not a valid folder");

                yield break;
            }


            folderData.state = FolderState.Unlocked;
            folderData.file = folder;

            Debug.Log("Unlocking Directory: " + unlockedFilepath);

            yield return folderData.UpdateFileData().ToCoroutine();
        }
    }
}
