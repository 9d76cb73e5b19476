using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [System.Serializable]
    public class DEFileOpenedCondition : DECondition
    {
        [SerializeField] private string openedFilepath;

        public DEConditionId ConditionId => DEConditionId.FileOpened;

        public UniTask<bool> Completed()
        {
            ActiveFolderTracker activeDirTracker = ActiveFolderTracker.Instance;

            bool didOpenDir = activeDirTracker && activeDirTracker.CurrentActiveFolderFilepath == openedFilepath;

            InteractionTracker interactionTracker = InteractionTracker.Instance;

            bool didOpenFile = interactionTracker && interactionTracker.LastOpenedFilepath == openedFilepath;

            return UniTask.FromResult(didOpenDir || didOpenFile);
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
