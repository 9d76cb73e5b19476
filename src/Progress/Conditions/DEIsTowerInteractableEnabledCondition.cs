/*
 * Looks up a tower interactable by id through the scene navigation controller. The condition holds
 * when the interactable is found and enabled, and forcing enables it.
 */
using System;
using Cysharp.Threading.Tasks;
using Program.Tower.Interactables;
using Program.Tower.Navigation;
using UnityEngine;

namespace Progress.Conditions
{
    [Serializable]
    public class DEIsTowerInteractableEnabledCondition : DECondition
    {
        [SerializeField] private string towerInteractableId;
        public DEConditionId ConditionId => DEConditionId.IsTowerInteractableEnabled;

        public UniTask<bool> Completed()
        {
            TowerInteractableController interactable = TowerSceneNavigationController.Instance.GetInteractableFromId(towerInteractableId);
            // An interactable that cannot be found counts as not enabled instead of throwing.
            return UniTask.FromResult(interactable && interactable.IsInteractableEnabled);
        }

        public System.Collections.IEnumerator ForceComplete()
        {
            TowerInteractableController interactable = TowerSceneNavigationController.Instance.GetInteractableFromId(towerInteractableId);
            // When no interactable is found, forcing only logs an error and ends, so the condition
            // stays unmet.
            if (!interactable)
            {
                Debug.LogError("trying to force set an interactable as enabled when it can't be found");
                yield break;
            }
            interactable.SetIsInteractableEnabled(true);
        }
    }
}
