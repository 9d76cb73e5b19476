/*
 * Starts the glitch transition into gems only while this interactable's persisted state is still
 * "default"; in any other state the call does nothing.
 */
using UnityEngine;

namespace Program.Tower.Interactables.ChessRoom
{
    public class F7LeftObjectInteractableController : GlitchTransitionInteractableController
    {
        public void ChangeIntoGems()
        {
            if (Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(
                    towerInteractableSO.interactableID) != "default")
                return;

            StartCoroutine(TransitionToObject());
        }
    }
}
