/*
 * Passes only when the cave's solved temple path count equals pathsBeaten exactly: with
 * pathsBeaten 2, counts 1 and 3 both fail. ForceComplete changes nothing.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Progress
{
    public class DECheckTemplePathsBeatenCondition : DECondition
    {
        public DEConditionId ConditionId => DEConditionId.CheckTemplePathsBeaten;
        [SerializeField] private int pathsBeaten;

        public UniTask<bool> Completed()
        {
            return UniTask.FromResult(Progress.SaveData.CavePersistenceRepository.Instance.GetSolvedTemplePathsCount() == pathsBeaten);
        }

        public IEnumerator ForceComplete()
        {
            yield return null;
        }
    }
}
