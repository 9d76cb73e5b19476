using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [System.Serializable]
    public class DENotDemoBuildCondition : DECondition
    {
        public DEConditionId ConditionId => DEConditionId.NotDemoBuild;

        public UniTask<bool> Completed()
        {
            return UniTask.FromResult(true);
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
