/*
 * Removes the first-floor entry interactable once its saved state is "disabled". The state is
 * checked at initialization and again whenever a room state-change event names this interactable.
 */
using Event.Tower;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Program.Tower.Interactables.FirstFloor
{
    public class ResEntryInteractableController : TowerInteractableController
    {
        private static readonly string obtainedStatus = "disabled";

        public override void Initialize()
        {
            base.Initialize();

            var interactableState =
                TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            if (interactableState != obtainedStatus)
            {
                return;
            }

            DisableInteractable();
        }

        /// <summary>
        /// Runs the base handling first, then rereads the persisted state only for state changes of
        /// this id; other events and other ids return early.
        /// </summary>
        public override void ReceiveMessage(DETowerRoomEvent deEvent)
        {
            base.ReceiveMessage(deEvent);

            if (deEvent.EventType != DETowerRoomEventType.InteractableStateChanged)
            {
                return;
            }

            if (deEvent.InteractableId != towerInteractableSO.interactableID)
            {
                return;
            }

            var interactableState =
                TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            if (interactableState == obtainedStatus)
            {
                DisableInteractable();
            }
        }

        /// <summary>
        /// Turns off interaction as well as hiding the object, so both checks take the entry fully
        /// out of play.
        /// </summary>
        private void DisableInteractable()
        {
            SetIsInteractableEnabled(false);
            gameObject.SetActive(false);
        }
    }
}
