using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [System.Serializable]
    public class DELogOffCondition : DECondition
    {
        public DEConditionId ConditionId => DEConditionId.LogOff;

        public UniTask<bool> Completed()
        {
            ProgressController progController = ProgressController.Instance;

            return UniTask.FromResult(progController && progController.IsLoggingOff);
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
