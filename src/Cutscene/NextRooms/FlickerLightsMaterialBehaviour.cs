/*
 * Plays a light flicker once per graph run when its clip starts. A fire-and-forget UniTask sets a
 * named float on each material to 1 or 0, shows or hides an optional object to match, and, if
 * enabled, switches baked lightmaps between "on" and "off". OnGraphStart clears both run flags so
 * that a replayed timeline can flicker again. Pausing mid-flicker or stopping the graph forces the
 * lit state on materials, object and lightmaps.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Program.NextRooms.Scene;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class FlickerLightsMaterialBehaviour : PlayableBehaviour {
        public List<Material> flickerMaterials;
        public int flickerCount;
        public int minFlickerDurationMs;
        public int maxFlickerDurationMs;
        public int minFlickerDelayMs;
        public int maxFlickerDelayMs;

        /// <summary>
        /// Set once the flicker has started, so any further OnBehaviourPlay calls in the same graph
        /// run, such as a resume after a pause, are skipped.
        /// </summary>
        private bool hasExecuted;
        /// <summary>
        /// True only while FlickerLightsAsync runs. It stops a second loop from starting and tells
        /// OnBehaviourPause whether it needs to restore the lit state.
        /// </summary>
        private bool isFlickering;
        public string materialPropertyName;
        public bool flickerLightMaps;

        public GameObject flickerObject;

        public override void OnGraphStart(Playable playable) {
            hasExecuted = false;
            isFlickering = false;
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            if (hasExecuted) {
                Debug.Log("[FlickerLightsMaterialBehaviour] Already executed, skipping");
                return;
            }

            // An empty or null list returns without setting hasExecuted, and nothing is toggled,
            // not even flickerObject.
            if (flickerMaterials == null || flickerMaterials.Count == 0) {
                Debug.LogWarning("[FlickerLightsMaterialBehaviour] No materials assigned to flicker");
                return;
            }

            hasExecuted = true;
            Debug.Log($"[FlickerLightsMaterialBehaviour] Starting flicker on {flickerMaterials.Count} materials");

            // Forget starts the task without awaiting it, so playback goes on while the flicker
            // spreads over later frames. Any exceptions are caught inside the method.
            FlickerLightsAsync().Forget();
        }

        private async UniTaskVoid FlickerLightsAsync() {
            if (isFlickering) return;

            try {
                isFlickering = true;
                // Each cycle is on, then off. With flickerCount 5 that gives five on/off pairs
                // before the final on, and a zero or negative count goes straight to the lit
                // state.
                for (var i = 0; i < flickerCount; i++) {
                    // Turn on
                    SetMaterialsLightValue(1.0f);
                    if (flickerLightMaps)
                        BakedLightsManager.Instance.SetLightMapFromIdOnly("on");

                    // Random.Range with ints excludes its upper bound, so the defaults 50 and 150
                    // give an on time of 50 to 149 ms. The exit token cancels the wait when the
                    // application quits, and that cancellation ends in the catch block.
                    await UniTask.Delay(UnityEngine.Random.Range(minFlickerDurationMs, maxFlickerDurationMs),
                        cancellationToken: Application.exitCancellationToken);

                    // Turn off
                    SetMaterialsLightValue(0.0f);
                    if (flickerLightMaps)
                        BakedLightsManager.Instance.SetLightMapFromIdOnly("off");

                    await UniTask.Delay(UnityEngine.Random.Range(minFlickerDelayMs, maxFlickerDelayMs),
                        cancellationToken: Application.exitCancellationToken);
                }

                // Leave on final state
                SetMaterialsLightValue(1.0f);
                if (flickerLightMaps)
                    BakedLightsManager.Instance.SetLightMapFromIdOnly("on");

                Debug.Log("[FlickerLightsMaterialBehaviour] Flicker completed successfully");
            } catch (Exception ex) {
                Debug.LogError($"[FlickerLightsMaterialBehaviour] Error during flicker: {ex}");
            } finally {
                isFlickering = false;
            }
        }

        /// <summary>
        /// Writes the value to the named float on every non-null material, and keeps flickerObject
        /// active only when the value is above 0.5, so 1 means lit and visible and 0 means dark and
        /// hidden.
        /// </summary>
        private void SetMaterialsLightValue(float value) {
            if (flickerMaterials == null) return;

            foreach (var material in flickerMaterials) {
                if (material) material.SetFloat(materialPropertyName, value);
            }

            if (flickerObject) flickerObject.SetActive(value > 0.5f);
        }

        /// <summary>
        /// Acts only while the loop runs, putting materials, object and lightmap back into the lit
        /// state.
        /// </summary>
        public override void OnBehaviourPause(Playable playable, FrameData info) {
            if (isFlickering) {
                SetMaterialsLightValue(1.0f);
                if (flickerLightMaps)
                    BakedLightsManager.Instance.SetLightMapFromIdOnly("on");
            }
        }

        public override void OnGraphStop(Playable playable) {
            // Ensure light is on when graph stops
            SetMaterialsLightValue(1.0f);
            // This runs whether or not a flicker ever happened, so when flickerLightMaps is set
            // every graph stop reapplies the "on" lightmap.
            if (flickerLightMaps)
                BakedLightsManager.Instance.SetLightMapFromIdOnly("on");
        }
    }
}
