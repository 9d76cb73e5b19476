/*
 * Toggles the tower ripple when the terminal Use command targets this orb. It starts the toggle
 * sound when the ripple turns on and stops it when the ripple turns off, then broadcasts the new
 * state. Once the orb's saved state is the after-solution state, Use commands no longer toggle it.
 * OverrideRippleState sets the flag and the sound the same way but sends no ripple event.
 */
using Audio;
using Event.Tower;
using Progress.SaveData.Tower;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;

namespace Program.Tower.Interactables.FirstFloor
{
    public class OrbInteractableController : TowerInteractableController
    {
        private const string OrbAfterSolutionState = "int_F1OrbRoom_orb_afterBannerSequence";

        private bool isRippling;

        /// <summary>
        /// The instance stays at its default until the first play, so isValid is false and the stop
        /// calls here and in OnDestroy are skipped until a sound has started.
        /// </summary>
        private FMOD.Studio.EventInstance OrbTriggerEventInstance;

        private void OnDestroy()
        {
            if (OrbTriggerEventInstance.isValid())
            {
                AudioController.Instance.StopOneShotEvent(OrbTriggerEventInstance);
            }
        }

        public override void ReceiveMessage(DETowerEvent deEvent)
        {
            base.ReceiveMessage(deEvent);

            if (deEvent.Type != TowerEventType.CommandReceived)
            {
                return;
            }

            if (deEvent.Command != TerminalSO.TerminalCommandType.Use ||
                deEvent.InteractableID != towerInteractableSO.interactableID)
            {
                return;
            }

            var originalProgress =
                TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            if (originalProgress == OrbAfterSolutionState)
            {
                return;
            }

            // Each Use flips the state: off to on starts the sound and on to off stops it. The
            // broadcast then carries the new state to ActivateTowerRipple listeners.
            isRippling = !isRippling;

            if (isRippling)
            {
                OrbTriggerEventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.tower_orb_toggle);
            }
            else if (OrbTriggerEventInstance.isValid())
            {
                AudioController.Instance.StopOneShotEvent(OrbTriggerEventInstance);
            }

            DETowerEvent.Sender.SendActivateTowerRipple(isRippling);
        }

        public void OverrideRippleState(bool rippleState)
        {
            isRippling = rippleState;
            
            if (isRippling)
            {
                OrbTriggerEventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.tower_orb_toggle);
            }
            else if (OrbTriggerEventInstance.isValid())
            {
                AudioController.Instance.StopOneShotEvent(OrbTriggerEventInstance);
            }
        }
    }
}
