/*
 * Checks the stored state of a tower interactable by id, and can force that state in the tower
 * repository. In the normal mode the condition holds when the state equals desiredState. When
 * isUnwantedState is set, it holds whenever the state differs from exceptionState.
 */
using Cysharp.Threading.Tasks;
using Progress.SaveData.Tower;

namespace Progress.Conditions
{
    public class DECheckTowerInteractableStateCondition : DECondition
    {
        [UnityEngine.SerializeField] private string towerInteractableId;
        [UnityEngine.SerializeField] private string desiredState;
        [UnityEngine.SerializeField] private bool isUnwantedState;
        [UnityEngine.SerializeField] private string exceptionState;
        [UnityEngine.SerializeField] private string defaultState;
        
        public DEConditionId ConditionId => DEConditionId.IsTowerInteractableEnabled;

        public UniTask<bool> Completed()
        {
            string interactableState = TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableId);
            if (isUnwantedState)
            {
                // Example: with exceptionState "locked", a stored "open" or "closed" both pass,
                // and only "locked" fails.
                return UniTask.FromResult(interactableState != exceptionState);
            }
            // Equals is called on the stored state itself, so this branch expects the repository
            // to return a non-null string.
            return UniTask.FromResult(interactableState.Equals(desiredState));
        }

        public System.Collections.IEnumerator ForceComplete()
        {
            // Forcing writes desiredState in the normal mode and defaultState in the unwanted
            // mode. The second case passes the check only if defaultState differs from
            // exceptionState.
            TowerPersistenceRepository.Instance.SetInteractableState(towerInteractableId, !isUnwantedState ? desiredState : defaultState);
            yield break;
        }
    }
}
