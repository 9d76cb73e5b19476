using System.Collections;
using Cysharp.Threading.Tasks;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [System.Serializable]
    public class DELogInCondition : DECondition
    {
        //	serialize
        [SerializeField] private DEUser user;

        public DEConditionId ConditionId => DEConditionId.LogIn;

        public UniTask<bool> Completed()
        {
            Scene currentScene = SceneManager.GetActiveScene();
            DEUser currentUser = SaveDataManager.Instance.GetCurrentUser();

            return UniTask.FromResult(
                DesktopExplorerUtils.IsDesktopScene(currentScene) &&
                currentUser == user
            );
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
