/*
 * Drives a lever that lowers once when a Use command targets its own interactable ID. Initialize
 * reads the persisted state, enables or disables the lever from it, and sets the lowered flag when
 * the state equals the ID plus "_lowered". Room events reporting a changed interactable state
 * re-run the same state check. A Use command animates the lever, plays the lowering sound and
 * marks it lowered.
 */
using Audio;
using Event.Tower;
using SODefinitions.TerminalSO;
using UnityEngine;

namespace Program.Tower.Interactables.Outside
{
    public class LeverInteractableController : TowerInteractableController
    {
        [SerializeField] private Animator leverAnimator;
        
        private bool isLowered;
        /// <summary>
        /// Hashed once for all instances; reading LeverAnimatorTrigger here is fine because a const
        /// already has its value during static initialization.
        /// </summary>
        private static readonly int LeverLower = Animator.StringToHash(LeverAnimatorTrigger);
        private const string LeverAnimatorTrigger = "LeverLower";
        private string currentState;
        
        public override void Initialize()
        {
            base.Initialize();
            currentState = Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            SetEnabledFromState();
            // Only an exact match with the ID plus "_lowered" sets the flag; SetEnabledFromState
            // still poses the lever lowered for any other state that is neither "default" nor
            // "active".
            isLowered = currentState == towerInteractableSO.interactableID + "_lowered";
        }

        public override void ReceiveMessage(DETowerEvent deEvent)
        {
            base.ReceiveMessage(deEvent);

            if (deEvent.Type != TowerEventType.CommandReceived)
            {
                return;
            }
            
            if (deEvent.Command != TerminalCommandType.Use || deEvent.InteractableID != towerInteractableSO.interactableID)
            {
                return;
            }

            // Once lowered, later Use commands are ignored, so the animation and sound happen at
            // most once per load.
            if (!isLowered)
            {
                // The Animator is switched on before the bool is set, because a disabled Animator
                // does not evaluate its parameters.
                leverAnimator.enabled = true;
                leverAnimator.SetBool(LeverLower, true);
                AudioController.PlayOneShot(FMODEvents.Instance.tower_evt_outside_leverLower, 0.1f);
                isLowered = true;
            }
        }

        public override void ReceiveMessage(DETowerRoomEvent deEvent)
        {
            base.ReceiveMessage(deEvent);
            if (deEvent.EventType != DETowerRoomEventType.InteractableStateChanged)
            {
                return;
            }

            // The state is read again from the repository rather than from the event itself.
            SetEnabledFromState();
        }

        private void SetEnabledFromState()
        {
            currentState = Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            
            // "default" disables the lever, "active" enables it, and any other value enables it
            // and poses it lowered.
            switch (currentState)
            {
                case "default":
                    SetIsInteractableEnabled(false);
                    break;
                 case "active":
                     SetIsInteractableEnabled(true);
                     break;
                 default:
                     leverAnimator.SetBool(LeverLower, true);
                     SetIsInteractableEnabled(true);
                     break;
            }
        }
    }
}
