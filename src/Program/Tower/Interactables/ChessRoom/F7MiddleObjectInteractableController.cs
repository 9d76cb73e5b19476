/*
 * Starts the glitch transition into the palette only while this interactable's persisted state is
 * still "default"; in any other state the call does nothing.
 */
using UnityEngine;

namespace Program.Tower.Interactables.ChessRoom
{
    public class F7MiddleObjectInteractableController : GlitchTransitionInteractableController
    {
        public void ChangeIntoPalette()
        {
            if (Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(
                    towerInteractableSO.interactableID) != "default")
                return;
            
            StartCoroutine(TransitionToObject());
        }
    }
}
