using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    public class DEFileExistsCondition : DECondition
    {
        [SerializeField] private string filePath;
        [SerializeField] public string filePathToAdd;
        [SerializeField] public string directoryID;
        public DEConditionId ConditionId => DEConditionId.FileExists;

        public async UniTask<bool> Completed()
        {
            return await FileIO.FileExists(filePath, DEUser.NotSet);
        }

        public IEnumerator ForceComplete()
        {
            DEFileAddAction action = new()
            {
                filepathToAdd = filePathToAdd,
                directoryID = directoryID,
                verifyIfFileExists = true,
                markAsFileUnlocked = true,
                markAsRecentlyAdded = true
            };

            yield return action.Execute();
        }
    }
}
