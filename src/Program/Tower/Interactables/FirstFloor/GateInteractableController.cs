/*
 * Shows or hides each half of the first-floor gate based on the set of cleared puzzles, at
 * initialization and again on every PuzzleCompleted progress event. A saved post-interlude state
 * overrides this: both halves are shown and the forward entrance is hidden. Otherwise the orb
 * puzzle opens the left half and the portrait puzzle opens the right. Only when both are cleared
 * is the gate disabled and deactivated, and the forward entrance shown and enabled.
 */
using System.Linq;
using Event;
using Event.Progress;
using Progress;
using Progress.Puzzles;
using Progress.SaveData.Tower;
using Program.Tower.Interactables.Outside;
using UnityEngine;

namespace Program.Tower.Interactables.FirstFloor
{
    public class GateInteractableController : TowerInteractableController, IDESubscriber<DEProgressEvent>
    {
        private const string postF7State = "IntState_F1MainHall_gate_postInterlude";
        
        [SerializeField] private GameObject gateLeft;
        [SerializeField] private GameObject gateRight;
        [SerializeField] private MainHallForwardEntranceInteractableController forwardEntranceInteractable;

        public override void Initialize()
        {
            base.Initialize();
            CheckGateState();
        }

        private void OnEnable()
        {
            DEProgressObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DEProgressObserver.Instance.DeleteSubscriber(this);
        }

        private void CheckGateState()
        {
            // The cleared puzzles are materialized into an array once so that both Contains checks
            // below read the same snapshot.
            var completedPuzzles = SaveDataManager.Instance.GetClearedPuzzles().ToArray();
            var postF7Progress =
                TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            if (postF7Progress == postF7State)
            {
                gateLeft.SetActive(true);
                gateRight.SetActive(true);
                forwardEntranceInteractable.gameObject.SetActive(false);
                return;
            }

            var gateOpenedLeftSide = false;
            var gateOpenedRightSide = false;
            if (completedPuzzles.Contains(DEPuzzleId.A_1AOrb))
            {
                gateOpenedLeftSide = true;
                gateLeft.SetActive(false);
            }

            if (completedPuzzles.Contains(DEPuzzleId.A_1BPortrait))
            {
                gateOpenedRightSide = true;
                gateRight.SetActive(false);
            }

            // Example: with only the orb puzzle cleared, the left half is hidden while the gate
            // stays interactable and active and the entrance stays hidden. Deactivating the gate
            // once both puzzles are cleared also runs OnDisable, which ends its progress
            // subscription.
            SetIsInteractableEnabled(!(gateOpenedLeftSide && gateOpenedRightSide));
            gameObject.SetActive(!(gateOpenedLeftSide && gateOpenedRightSide));

            forwardEntranceInteractable.gameObject.SetActive(gateOpenedLeftSide && gateOpenedRightSide);
            if (gateOpenedLeftSide && gateOpenedRightSide)
            {
                forwardEntranceInteractable.EnableOnGateOpening();
            }
        }

        public void ReceiveMessage(DEProgressEvent deEvent)
        {
            if (deEvent.Type == DEProgressEventType.PuzzleCompleted)
            {
                CheckGateState();
            }
        }
    }
}
