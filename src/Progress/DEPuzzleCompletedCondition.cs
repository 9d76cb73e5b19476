using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [Serializable]
    public class DEPuzzleCompletedCondition : DECondition
    {
        [SerializeField]
        private List<Puzzles.DEPuzzleId> requiredCompletedPuzzles;

        public DEConditionId ConditionId => DEConditionId.PuzzleCompleted;

        public UniTask<bool> Completed()
        {
            return UniTask.FromResult(
                requiredCompletedPuzzles.All(puzzle => SaveDataManager.Instance.IsPuzzleCleared(puzzle))
            );
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }

        public List<Puzzles.DEPuzzleId> GetRequiredPuzzles()
        {
            return requiredCompletedPuzzles;
        }
    }
}
