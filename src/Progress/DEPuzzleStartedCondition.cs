using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [System.Serializable]
    public class DEPuzzleStartedCondition : DECondition
    {
        [SerializeField] private bool multiStepPuzzle;
        [SerializeField] private Puzzles.DEPuzzleId requiredStartedPuzzle;
        [SerializeField] private System.Collections.Generic.List<Puzzles.DEPuzzleId> anyRequiredPuzzleIds;

        public DEConditionId ConditionId => DEConditionId.PuzzleStarted;

        public UniTask<bool> Completed()
        {
            if (!multiStepPuzzle)
                return UniTask.FromResult(
                    SaveDataManager.Instance.IsPuzzleStarted(requiredStartedPuzzle)
                );

            foreach (Puzzles.DEPuzzleId puzzle in anyRequiredPuzzleIds)
            {
                if (SaveDataManager.Instance.IsPuzzleStarted(puzzle))
                    return UniTask.FromResult(true);
            }

            return UniTask.FromResult(false);
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
