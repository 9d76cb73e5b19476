/*
 * Holds when the last interaction id held by the interaction tracker equals requiredInteractionId.
 * With no tracker instance the comparison is against null, so it fails unless the required id is
 * null too. Forcing does nothing.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Progress.Conditions
{
    [Serializable]
    public class DEMallObjectInteractionCondition : DECondition
    {
        [SerializeField] private string requiredInteractionId;
        public DEConditionId ConditionId => DEConditionId.MallObjectInteraction;

        public UniTask<bool> Completed()
        {
            return UniTask.FromResult(requiredInteractionId == InteractionTracker.Instance?.LastInteractionId);
        }

        public System.Collections.IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
