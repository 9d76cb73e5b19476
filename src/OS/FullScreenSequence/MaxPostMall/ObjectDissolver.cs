/*
 * Animates shader float properties on a main renderer and a list of extra renderers: a dissolve
 * amount, a blackness amount and, on a separate renderer, a crack level. Each public transition
 * wraps a frame-by-frame IEnumerator in a UniTask so callers can await the whole transition. All
 * of them share one propertyBlock field, which several methods replace. Each transition therefore
 * starts from whatever value the most recently created or read block holds for its property.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace OS.FullScreenSequence.MaxPostMall {
    public class ObjectDissolver : MonoBehaviour {
        
        /// <summary>
        /// Length in seconds of the dissolve and blackness transitions started by the public
        /// methods.
        /// </summary>
        [SerializeField] private float dissolveDuration = 1.5f;
        
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");
        private static readonly int CrackLevel = Shader.PropertyToID("_CrackLevel");
        private static readonly int Blackness = Shader.PropertyToID("_Blackness");

        /// <summary>
        /// Values serialized under either listed name are loaded into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("renderer"), FormerlySerializedAs("fountainRenderer")]
        private Renderer dissolverRenderer;

        [SerializeField]
        private List<Renderer> additionalRenderers;

        [SerializeField] private List<GameObject> objectsToEnabledAfterDissolve = new List<GameObject>();

        private MaterialPropertyBlock propertyBlock;
        
        [SerializeField]
        private Renderer crackRenderer;

        /// <summary>
        /// Seeds the shared block from the main renderer's current overrides. The dissolve and
        /// blackness coroutines also create the block themselves if it is still null.
        /// </summary>
        private void Start() {
            propertyBlock = new MaterialPropertyBlock();
            dissolverRenderer.GetPropertyBlock(propertyBlock);
        }

        public async UniTask DissolveObject() {
            await DissolveObject(1f, dissolveDuration).ToUniTask(PlayerLoopTiming.Update);
        }

        public async UniTask GoToBlackness() {
            await GoToBlackObject(1f, dissolveDuration).ToUniTask(PlayerLoopTiming.Update);
        }

        /// <summary>
        /// Forces dissolve to 1 on the main renderer, then animates back to 0 over
        /// dissolveDuration. The listed objects are activated only after that transition reaches 0.
        /// </summary>
        public async UniTask ShowDissolvedObject() {
            propertyBlock = new MaterialPropertyBlock();
            dissolverRenderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetFloat(Dissolve, 1f);
            dissolverRenderer.SetPropertyBlock(propertyBlock);

            await DissolveObject(0f, dissolveDuration).ToUniTask(PlayerLoopTiming.Update);
            foreach (var objectToEnable in objectsToEnabledAfterDissolve) {
                objectToEnable.SetActive(true);
            }
        }

        /// <summary>
        /// It just sets the dissolve value, without any transition
        /// </summary>
        public void SetDissolveValue(float value) {
            // A fresh, empty block drops any other per-renderer overrides on the main renderer.
            // The additional renderers are left untouched.
            propertyBlock = new MaterialPropertyBlock();
            propertyBlock.SetFloat(Dissolve, value);
            dissolverRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Moves the crack level from its current value to targetValue with a cool crack effect
        /// </summary>
        public async UniTask CrackObject(float targetValue, float duration) {
            // The shared block is replaced with one read from the crack renderer, so the crack
            // starts from that renderer's current level. Later dissolve or blackness transitions
            // also start from this block.
            propertyBlock = new MaterialPropertyBlock();
            crackRenderer.GetPropertyBlock(propertyBlock);

            await CrackingObject(targetValue, duration).ToUniTask(PlayerLoopTiming.Update);
        }
        
        /// <summary>
        /// Example: going from 0 to a target of 1 with duration 2, the level is 0.25 once 0.5 s of
        /// frames have passed.
        /// </summary>
        IEnumerator CrackingObject(float targetValue, float duration) {
            var startValue = propertyBlock.GetFloat(CrackLevel);
            var elapsed = 0f;

            while (elapsed < duration) {
                elapsed += Time.deltaTime;

                var t = elapsed / duration;

                var value = Mathf.Lerp(startValue, targetValue, t);

                propertyBlock.SetFloat(CrackLevel, value);
                crackRenderer.SetPropertyBlock(propertyBlock);
                
                yield return null;
            }

            // This final write makes the end value exact and covers a zero or negative duration,
            // where the loop never runs.
            propertyBlock.SetFloat(CrackLevel, targetValue);
            crackRenderer.SetPropertyBlock(propertyBlock);
        }


        /// <summary>
        /// Same interpolation as DissolveObject, applied to the blackness property. Each frame, the
        /// same block is pushed to the main renderer and to every additional renderer.
        /// </summary>
        private IEnumerator GoToBlackObject(float targetValue, float duration) {
            if (propertyBlock == null) {
                propertyBlock = new MaterialPropertyBlock();
                dissolverRenderer.GetPropertyBlock(propertyBlock);
            }

            var startValue = propertyBlock.GetFloat(Blackness);
            var elapsed = 0f;

            while (elapsed < duration) {
                elapsed += Time.deltaTime;

                var t = elapsed / duration;
                
                var value = Mathf.Lerp(startValue, targetValue, t);

                propertyBlock.SetFloat(Blackness, value);
                dissolverRenderer.SetPropertyBlock(propertyBlock);
                additionalRenderers.ForEach(additionalRenderer => {
                    additionalRenderer.SetPropertyBlock(propertyBlock);
                });

                
                yield return null;
            }

            propertyBlock.SetFloat(Blackness, targetValue);
            dissolverRenderer.SetPropertyBlock(propertyBlock);
            additionalRenderers.ForEach(additionalRenderer => {
                additionalRenderer.SetPropertyBlock(propertyBlock);
            });
        }

        /// <summary>
        /// Lerps from the block's current dissolve value to targetValue. Mathf.Lerp clamps t, so
        /// even the overshooting last frame stays within range. Example: going from 1 to 0 over 1.5
        /// s, the value is 0.5 after 0.75 s.
        /// </summary>
        private IEnumerator DissolveObject(float targetValue, float duration) {
            if (propertyBlock == null) {
                propertyBlock = new MaterialPropertyBlock();
                dissolverRenderer.GetPropertyBlock(propertyBlock);
            }

            var startValue = propertyBlock.GetFloat(Dissolve);
            var elapsed = 0f;

            while (elapsed < duration) {
                elapsed += Time.deltaTime;

                var t = elapsed / duration;
                
                var value = Mathf.Lerp(startValue, targetValue, t);

                propertyBlock.SetFloat(Dissolve, value);
                dissolverRenderer.SetPropertyBlock(propertyBlock);
                additionalRenderers.ForEach(additionalRenderer => {
                    additionalRenderer.SetPropertyBlock(propertyBlock);
                });

                
                yield return null;
            }

            // This final write also handles a non-positive duration, where the loop never runs.
            propertyBlock.SetFloat(Dissolve, targetValue);
            dissolverRenderer.SetPropertyBlock(propertyBlock);
            additionalRenderers.ForEach(additionalRenderer => {
                additionalRenderer.SetPropertyBlock(propertyBlock);
            });
        }
    }
}
