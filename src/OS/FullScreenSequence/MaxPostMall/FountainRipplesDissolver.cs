/*
 * Fades every renderer in rippleRenderers out by raising the shader's _Dissolve value from 0 to 1
 * over dissolveDuration seconds, then deactivates their GameObjects. DissolveRipples runs this as
 * a coroutine on this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OS.FullScreenSequence.MaxPostMall {
    /// <summary>
    /// Dissolves the fountain's water ripples together with the fountain, then turns them off.
    /// </summary>
    public class FountainRipplesDissolver : MonoBehaviour {

        [SerializeField] private float dissolveDuration = 1f;
        [SerializeField] private List<Renderer> rippleRenderers = new List<Renderer>();

        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");

        public void DissolveRipples() {
            StartCoroutine(DissolveRipplesRoutine());
        }

        private IEnumerator DissolveRipplesRoutine() {
            var propertyBlock = new MaterialPropertyBlock();
            var elapsed = 0f;

            // A duration of 0 or less skips the loop, so the ripples switch off at once.
            while (elapsed < dissolveDuration) {
                elapsed += Time.deltaTime;
                // With a duration of 2, a frame at 0.5 s sets 0.25; the clamp holds the last frame
                // at 1.
                propertyBlock.SetFloat(Dissolve, Mathf.Clamp01(elapsed / dissolveDuration));
                rippleRenderers.ForEach(rippleRenderer => rippleRenderer.SetPropertyBlock(propertyBlock));
                yield return null;
            }

            rippleRenderers.ForEach(rippleRenderer => rippleRenderer.gameObject.SetActive(false));
        }
    }
}
