/*
 * Opens the outside gate when a Use command targets the lever interactable, then enables the
 * forward path. Initialize reads the persisted state: if it equals the ID plus "_open", the gate
 * is placed in its raised position at once, the forward interactable is enabled and the gate
 * itself is disabled. Otherwise, the first matching Use sets the beaten flag and waits 1.5
 * seconds. It then plays the sound and runs a DOTween sequence that raises the gate with a small
 * overshoot, enabling the forward interactable when the sequence completes. OnDestroy kills a
 * sequence that is still running.
 */
using System;
using System.Collections;
using Event.Tower;
using Program.Tower.Navigation;
using UnityEngine;
using Audio;
using DG.Tweening;
using SODefinitions.TerminalSO;

namespace Program.Tower.Interactables.Outside
{
    public class OutsideGateInteractableController : TowerInteractableController
    {
        [SerializeField] private float shakeMagnitude = 0.2f;
        [SerializeField] private float initialShakeDuration = 1.0f;
        [SerializeField] private float loweringDistance;
        [SerializeField] private float loweringDuration = 2.0f;
        [SerializeField] private float shakeFrequency = 0.05f;

        /// <summary>
        /// Height and time of the main rise; the fixed open position in Initialize uses the same
        /// 1.75 for y.
        /// </summary>
        private readonly float duration = 0.6f;
        private readonly float raiseAmount = 1.75f;
        /// <summary>
        /// ID of the lever whose Use command opens the gate; events are matched against this, not
        /// the gate's own ID.
        /// </summary>
        private const string LeverInt = "int_Outside_lever";
        private bool isBeatenState;
        private bool isSelected;
        private Sequence doorSequence;
        private const string ForwardInteractableId = "int_Outside_forward_path";

        public override void Initialize()
        {
            base.Initialize();
            var currentState = Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
            isBeatenState = currentState == towerInteractableSO.interactableID + "_open";
            if (isBeatenState)
            {
                // Absolute world position for the already-open gate, not an offset from its placed
                // position.
                gameObject.transform.position = new Vector3(0f, 1.75f, 0.05f);
                EnableForwardInteractable();
            }
            SetIsInteractableEnabled(!isBeatenState);
        }

        private void OnDestroy()
        {
            if (doorSequence != null && doorSequence.IsActive())
            {
                doorSequence.Kill();
            }
        }

        public override void ReceiveMessage(DETowerEvent deEvent)
        {
            // After the gate is beaten, every event is ignored, so the opening can start only
            // once.
            if (isBeatenState)
            {
                return;
            }
            
            if (deEvent.Type != TowerEventType.CommandReceived)
            {
                return;
            }
            
            if (deEvent.InteractableID != LeverInt || deEvent.Command != TerminalCommandType.Use)
            {
                return;
            }
            
            // Set before the coroutine starts, so a second Use during the 1.5 second wait cannot
            // start another opening.
            isBeatenState = true;
            StartCoroutine(OpenGate());
            SetIsInteractableEnabled(false);
        }

        private IEnumerator OpenGate()
        {
            yield return new WaitForSeconds(1.5f);
            
            AudioController.PlayOneShot(FMODEvents.Instance.tower_evt_outside_gateOpen, 0.1f);
            // Captured after the wait, so all three tweens are relative to where the gate stands
            // when the sound plays.
            Vector3 originalPosition = transform.position;

            doorSequence = DOTween.Sequence();
            // Example with y = 0: the gate rises to 1.75 in 0.6 s, overshoots to 1.80 in 0.08 s
            // and settles back to 1.75 in 0.1 s, about 0.78 s in all.
            doorSequence
                .Append(transform.DOMoveY(originalPosition.y + raiseAmount, duration)
                             .SetEase(Ease.OutCubic))
                .Append(transform.DOMoveY(originalPosition.y + raiseAmount + 0.05f, 0.08f)
                             .SetEase(Ease.OutQuad))
                .Append(transform.DOMoveY(originalPosition.y + raiseAmount, 0.1f)
                             .SetEase(Ease.InQuad));
            doorSequence.OnComplete(EnableForwardInteractable);
        }

        private void EnableForwardInteractable()
        {
            // The lookup goes by ID through the navigation controller's current room, and the
            // result is cast to the forward entrance type.
            var forwardInteractable = (OutsideForwardEntranceInteractableController)TowerSceneNavigationController.Instance.GetInteractableFromId(ForwardInteractableId);
            forwardInteractable.EnableOnInteract();
            // Afterwards a room event is sent to refresh the current room's commands.
            DETowerRoomEvent.Sender.SendUpdatedCurrentRoomCommands();
        }
    }
}
