/*
 * Writes the configured int into one save value chosen by repository and key. Cave with
 * HasWrittenGuppysSecondEntry sets the guppy second-entry value, Mall with
 * MaxSecurityQuestionsAnsweredIndex sets the user recovery question index; every other repository
 * or key writes nothing.
 */
using System.Collections;
using Progress.Actions;
using Progress.SaveData;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Progress
{
    [System.Serializable]
    public class DESetIntPersistenceValueAction : DEAction
    {
        [SerializeField] private DEPersistenceRepository repository;
        [SerializeField] private DECavePersistenceKeys cavePersistenceKey;
        [SerializeField] private DEMallPersistenceKeys mallPersistenceKey;
        /// <summary>
        /// Stored as is, with no range check; for example 0 resets the second-entry value, which
        /// DECheckIntPersistenceValueCondition.ForceComplete would then seed again.
        /// </summary>
        [SerializeField] private int value;

        public DEActionId ActionId => DEActionId.SetIntPersistenceValue;
        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            switch (repository)
            {
                case DEPersistenceRepository.Cave:
                {
                    if(cavePersistenceKey == DECavePersistenceKeys.HasWrittenGuppysSecondEntry)
                    {
                        CavePersistenceRepository.Instance.SetHasWrittenGuppySecondEntry(value);
                    }
                    break;
                }
                case DEPersistenceRepository.Mall:
                {
                    if(mallPersistenceKey == DEMallPersistenceKeys.MaxSecurityQuestionsAnsweredIndex)
                    {
                        NextRoomsPersistenceRepository.Instance.SetUserRecoveryQuestionIndex(value);
                    }
                    break;
                }
            }
            
            yield return null;
        }
    }
}
