/*
 * Powers up an elevator material once per graph run when its clip starts. A fire-and-forget
 * UniTask zeroes _Going_Down, then flickers the _Power and _LightLevel shader floats between 1 and
 * 0. After that it turns power on with the light at 0 and raises the light to 1 frame by frame
 * over powerUpDuration. OnGraphStart resets the run flags, and pausing mid-sequence or stopping
 * the graph sets both floats to 1.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class TurnOnElevatorBehaviour : PlayableBehaviour {
        public Material elevatorMaterial;
        public float powerUpDuration;
        public int flickerCount;
        public int minFlickerDurationMs;
        public int maxFlickerDurationMs;
        public int minFlickerDelayMs;
        public int maxFlickerDelayMs;

        /// <summary>
        /// Property ids are looked up once for the type, so each SetFloat call skips the string
        /// lookup.
        /// </summary>
        private static readonly int Power = Shader.PropertyToID("_Power");
        private static readonly int LightLevel = Shader.PropertyToID("_LightLevel");
        private static readonly int GoingDown = Shader.PropertyToID("_Going_Down");

        private bool hasExecuted;
        /// <summary>
        /// True only while the sequence runs. It blocks a second loop and tells OnBehaviourPause
        /// whether to restore full power.
        /// </summary>
        private bool isFlickering;

        public override void OnGraphStart(Playable playable) {
            hasExecuted = false;
            isFlickering = false;
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            if (hasExecuted) {
                Debug.Log("[TurnOnElevatorBehaviour] Already executed, skipping");
                return;
            }

            // A missing material returns without setting hasExecuted, so nothing is marked as
            // done.
            if (!elevatorMaterial) {
                Debug.LogWarning("[TurnOnElevatorBehaviour] No materials assigned to flicker");
                return;
            }

            hasExecuted = true;

            FlickerLightsAndPowerUpElevator().Forget();
        }

        private async UniTaskVoid FlickerLightsAndPowerUpElevator() {
            if (isFlickering) return;

            try {
                isFlickering = true;
                elevatorMaterial.SetFloat(GoingDown, 0.0f);
                for (var i = 0; i < flickerCount; i++) {
                    // Turn on
                    SetMaterialsLightValue(1.0f);

                    await UniTask.Delay(UnityEngine.Random.Range(minFlickerDurationMs, maxFlickerDurationMs),
                        cancellationToken: Application.exitCancellationToken);

                    // Turn off
                    SetMaterialsLightValue(0.0f);

                    await UniTask.Delay(UnityEngine.Random.Range(minFlickerDelayMs, maxFlickerDelayMs),
                        cancellationToken: Application.exitCancellationToken);
                }

                // The flicker loop ends in the off state. Power then comes back on while the light
                // level starts again from 0 for the ramp.
                elevatorMaterial.SetFloat(Power, 1.0f);

                elevatorMaterial.SetFloat(LightLevel, 0.0f);

                Debug.Log("[TurnOnElevatorBehaviour] Flicker completed successfully");

                var elapsed = 0f;

                // Clamp01 caps the last step at 1 when the summed deltaTime overshoots. For
                // example, with powerUpDuration 2 at 60 fps, t rises by about 0.0083 per frame for
                // roughly 120 frames. A zero or negative duration skips the ramp.
                while (elapsed < powerUpDuration) {
                    elapsed += Time.deltaTime;
                    var t = Mathf.Clamp01(elapsed / powerUpDuration);

                    elevatorMaterial.SetFloat(LightLevel, Mathf.Lerp(0f, 1f, t));

                    await UniTask.Yield(); // Wait for next frame
                }

                Debug.Log("[TurnOnElevatorBehaviour] Powering Up completed successfully");

                // Leave on final state
                SetMaterialsLightValue(1.0f);
            } catch (Exception ex) {
                Debug.LogError($"[TurnOnElevatorBehaviour] Error during flicker: {ex}");
            } finally {
                isFlickering = false;
            }
        }

        /// <summary>
        /// Both floats get the same value, so 1 means powered and lit and 0 means off and dark.
        /// Nothing happens when no material is set.
        /// </summary>
        private void SetMaterialsLightValue(float value) {
            if (elevatorMaterial == null) return;

            elevatorMaterial.SetFloat(Power, value);
            elevatorMaterial.SetFloat(LightLevel, value);
        }

        public override void OnBehaviourPause(Playable playable, FrameData info) {
            if (isFlickering) SetMaterialsLightValue(1.0f);
        }

        /// <summary>
        /// Runs on every graph stop, even if the sequence never started, and leaves the material
        /// powered and lit.
        /// </summary>
        public override void OnGraphStop(Playable playable) => SetMaterialsLightValue(1.0f);
    }
}
