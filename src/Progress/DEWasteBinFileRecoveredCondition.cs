using System.Collections;
using System.Linq;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    public class DEWasteBinFileRecoveredCondition : DECondition
    {
        [SerializeField] private string requiredFilePath;
        public DEConditionId ConditionId => DEConditionId.WasteBinFileRecovered;

        public async UniTask<bool> Completed()
        {
            DEDirectory wasteBinDirectoryData =
                await FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.WasteBinDirectory, DEUser.NotSet);

            return !wasteBinDirectoryData.fileList
                .Select(file => file.GetFilepath())
                .Contains(requiredFilePath);
        }

        public IEnumerator ForceComplete()
        {
            DEDirectory wasteBinDirectoryData = null;
            yield return FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.WasteBinDirectory, DEUser.NotSet)
                .ContinueWith(x => wasteBinDirectoryData = x)
                .ToCoroutine();

            DEFile file = wasteBinDirectoryData.fileList.FirstOrDefault(file => file.GetFilepath() == requiredFilePath);
            yield return FileIO.RestoreFile(file).ToCoroutine();
        }
    }
}
