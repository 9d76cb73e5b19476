/*
 * Checks whether the cave's stored int for the guppy second-entry key is one of a configured list,
 * and can seed that int while it is still 0. Only the Cave repository with
 * HasWrittenGuppysSecondEntry is handled; any other choice makes Completed false and ForceComplete
 * only yield.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Progress.SaveData.Tower;
using SODefinitions;
using UnityEngine;

namespace Progress
{
    public class DECheckIntPersistenceValueCondition : DECondition
    {
        public DEConditionId ConditionId => DEConditionId.CheckIntPersistenceValue;

        [SerializeField] private DEPersistenceRepository repository;
        [SerializeField] private Progress.SaveData.DECavePersistenceKeys cavePersistenceKey;
        [SerializeField] private Progress.SaveData.DEMallPersistenceKeys mallPersistenceKey;
        
        [SerializeField] private Progress.SaveData.Tower.DETowerPersistenceKeys towerPersistenceKey;
        [SerializeField] private Progress.SaveData.Tower.DEGuppyPersistenceKeys guppyPersistenceKey;

        /// <summary>
        /// Values accepted by Completed; ForceComplete stores the first entry.
        /// </summary>
        [SerializeField] private List<int> permittedValues;

        public UniTask<bool> Completed()
        {
            bool isComplete = false;
            if (repository == DEPersistenceRepository.Cave
                && cavePersistenceKey == Progress.SaveData.DECavePersistenceKeys.HasWrittenGuppysSecondEntry)
            {
                isComplete = permittedValues.Contains(Progress.SaveData.CavePersistenceRepository.Instance.GetHasWrittenGuppySecondEntry());
            }

            return UniTask.FromResult(isComplete);
        }

        public IEnumerator ForceComplete()
        {
            if (repository == DEPersistenceRepository.Cave
                && cavePersistenceKey == Progress.SaveData.DECavePersistenceKeys.HasWrittenGuppysSecondEntry)
            {
                // An empty list gets an error log and no write.
                if (permittedValues.Count == 0)
                {
                    Debug.LogError("Please configure permitted values");
                }
                else
                {
                    // Writes only when the stored value is 0: with permittedValues {2, 3}, a
                    // stored 0 becomes 2, while a stored 5 is left as is and Completed stays
                    // false.
                    if (Progress.SaveData.CavePersistenceRepository.Instance.GetHasWrittenGuppySecondEntry() == 0)
                    {
                        Progress.SaveData.CavePersistenceRepository.Instance.SetHasWrittenGuppySecondEntry(permittedValues.First());
                    }
                }
            }

            yield return null;
        }
    }
}
