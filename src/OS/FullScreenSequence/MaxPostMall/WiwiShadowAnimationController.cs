/*
 * Drives the walk animation of a shadow figure. While idle, it copies the player's current
 * animation speed into the animator every frame; MoveToLocation takes over to walk the figure to a
 * point. The isMovingThroughFunction flag is the shared state that stops Update from overwriting
 * the walk speed during a scripted move. During such a move, footstep sounds play on a fixed
 * interval, using either a custom event or the default step event.
 */
using System;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using FMODUnity;
using Program.NextRooms.Player;
using UnityEngine;

namespace OS.FullScreenSequence.MaxPostMall {
    public class WiwiShadowAnimationController : MonoBehaviour {
        [Header("Footstep SFX")]
        [SerializeField] private bool enableFootstepSFX = true;
        private const float DefaultFootstepInterval = 0.4f;
        [SerializeField] private float footstepInterval = DefaultFootstepInterval;

        
        /// <summary>
        /// Hash of the animator parameter named Speed, used both for idle mirroring and for
        /// scripted walking.
        /// </summary>
        private static readonly int WalkAnimation = Animator.StringToHash("Speed");

        [SerializeField] private PlayerMovementController playerMovementController;

        [SerializeField] private Animator animator;
        [SerializeField] private WiwiAnimationEvents shadowAnimationEvents;

        public float standardControlsRotationSpeed = 10f;
        public float movementSpeed = 1f;

        [SerializeField] private bool useCustomFootstepSFX;
        [SerializeField] private EventReference customFootstepSFXEvent;

        private bool isMovingThroughFunction;

        private void Update() {
            if (isMovingThroughFunction) return;
            var speed = playerMovementController.GetCurrentAnimationSpeed();
            animator.SetFloat(WalkAnimation, speed);
        }


        /// <summary>
        /// The parameter hides the field of the same name. Because PlayFootstepSFX checks the
        /// field, a step sound plays only when both are true.
        /// </summary>
        public async UniTask MoveToLocation(Vector3 location, bool enableFootstepSFX = false) {
            isMovingThroughFunction = true;
            var footstepTimer = 0f; // Timer que controla quando tocar o som

            // Toca o som imediatamente se necessário, mesmo antes de iniciar o movimento
            if (enableFootstepSFX) PlayFootstepSFX();

            // The loop ends within 0.2 units of the target, or when the component or its transform
            // is destroyed mid-move. A target already closer than 0.2 ends the move at once, after
            // only the initial step sound.
            while (this && transform && Vector3.Distance(transform.position, location) > 0.2f) {
                var directionToMove = (location - transform.position).normalized;

                if (directionToMove != Vector3.zero) {
                    var lookRotation = Quaternion.LookRotation(directionToMove);
                    // Slerping by rotation speed times frame time eases the facing toward the
                    // direction of travel instead of snapping it.
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, standardControlsRotationSpeed * Time.deltaTime);
                }

                animator.SetFloat(WalkAnimation, 1f);

                // Movimenta a sombra
                transform.position = Vector3.MoveTowards(transform.position, location, movementSpeed * Time.deltaTime);

                // Tocar o som apenas se o tempo do intervalo tiver passado
                if (enableFootstepSFX) {
                    footstepTimer += Time.deltaTime;
                    if (footstepTimer >= footstepInterval) {
                        // Example: with an interval of 0.4, a frame that brings the timer to 0.43
                        // leaves 0.03, so the next step comes 0.37 s later and the cadence does
                        // not drift.
                        footstepTimer -= footstepInterval; // Resetar o timer considerando o tempo excedente
                        PlayFootstepSFX();
                    }
                }

                await UniTask.Yield(); // Aguarda o próximo frame
            }

            isMovingThroughFunction = false;
            // If the object was destroyed during the move, the animator is not touched.
            if (!this) return;
            animator.SetFloat(WalkAnimation, 0f); // Para a animação de caminhada
        }

        /// <summary>
        /// Toggles footstep handling in the animation events component, which is separate from the
        /// sounds MoveToLocation plays itself.
        /// </summary>
        public void SetWalkingAnimationSfxEnabled(bool enabled) {
            shadowAnimationEvents.EnableFootstepSFX(enabled);
        }

        private void PlayFootstepSFX() {
            if (!enableFootstepSFX) {
                return;
            }
            // FMODEvents.Instance is read only when no custom event is selected.
            AudioController.PlayFSS3DOneshot(useCustomFootstepSFX ? customFootstepSFXEvent : FMODEvents.Instance.nr_wiwiSteps, transform);
        }
    }
}
