/*
 * Makes images in open image-viewer windows for one filepath flicker with a glitch shader. Execute
 * finds every window showing the path and gives each valid image its own copy of glitchMaterial.
 * It then starts GlitchLoop as a coroutine on that window and returns after one frame while the
 * loops keep running. Each loop alternates a glitch phase, in which the shader's noise and
 * posterize values rise to their maximum and fall back, with a rest phase on the original
 * material. It stops once the window or image is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace Progress
{
    [System.Serializable]
    public class DEImageGlitchAction : DEAction
    {
        [SerializeField]
        private string filepath;

        [SerializeField]
        private Material glitchMaterial;

        /// <summary>
        /// Each cycle picks its glitch length uniformly from this range. Half of it is spent
        /// ramping up and half ramping down.
        /// </summary>
        [Header("Glitch Timing")]
        [SerializeField]
        private float minGlitchDuration = 0.3f;

        [SerializeField]
        private float maxGlitchDuration = 0.8f;

        /// <summary>
        /// Each cycle's pause on the original material is picked uniformly from this range.
        /// </summary>
        [SerializeField]
        private float minRestDuration = 1f;

        [SerializeField]
        private float maxRestDuration = 2f;

        /// <summary>
        /// These are the peak shader values, reached at the middle of a glitch phase.
        /// </summary>
        [Header("Glitch Intensity")]
        [SerializeField]
        private float noiseMax = 500f;

        [SerializeField]
        private float posterizeMax = 64f;

        /// <summary>
        /// The property IDs are looked up once and shared by every instance, which avoids string
        /// lookups on each frame.
        /// </summary>
        private static readonly int Noise = Shader.PropertyToID("_Noise");
        private static readonly int Posterize = Shader.PropertyToID("_Posterize");

        private struct GlitchInstance
        {
            public WindowController windowController;

            public Image image;

            public Material materialInstance;

            public Material originalMaterial;
        }

        public Actions.DEActionId ActionId => Actions.DEActionId.ImageGlitch;

        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            var window = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(filepath);
            // Only a warning is logged when no windows are open, so the action still completes.
            if ((window == null) || (window.Count == 0))
            {
                Debug.LogWarning("DEImageGlitchAction: no open windows found for filepath " + filepath);
                yield break;
            }

            // Destroyed windows, windows without an ImageViewerController and viewers without an
            // image are skipped one by one, so one bad window does not stop the others.
            foreach (var win in window)
            {
                if (!win)
                    continue;

                ImageViewerController imageViewer = win.gameObject.GetComponent<ImageViewerController>();
                if (!imageViewer)
                    continue;

                Image image = imageViewer.GetImage();
                if (!image)
                    continue;

                // Every image gets its own material copy, so setting intensity on one window never
                // changes another or the shared asset. The hide flags keep the runtime copy out of
                // saved scenes and builds.
                Material materialInstance = new Material(glitchMaterial)
                {
                    hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild
                };

                // The material is captured before any swap, so the loop can restore exactly what
                // the image had.
                Material originalMaterial = image.material;

                // The coroutine runs on the window, so its lifetime is tied to that window rather
                // than to this action.
                win.StartCoroutine(GlitchLoop(win, image, materialInstance, originalMaterial));
            }

            yield return null;
        }

        /// <summary>
        /// The loop condition is rechecked on every frame of both ramps, so a closed window or
        /// destroyed image ends the cycle early.
        /// </summary>
        private IEnumerator GlitchLoop(WindowController window, Image image, Material materialInstance, Material originalMaterial)
        {
            while (window && image)
            {
                float glitchPhaseDuration = UnityEngine.Random.Range(minGlitchDuration, maxGlitchDuration);
                float restDuration = UnityEngine.Random.Range(minRestDuration, maxRestDuration);
                // Example: a glitch phase of 0.6 s gives 0.3 s per ramp. At 0.15 s into the ramp
                // up, t is 0.5, so noise is 250 and posterize is 32 with the default maxima.
                float halfGlitch = glitchPhaseDuration / 2f;

                image.material = materialInstance;

                // Ramp up: 0 -> max
                float elapsed = 0f;
                while (elapsed < halfGlitch && window && image)
                {
                    float t = elapsed / halfGlitch;
                    materialInstance.SetFloat(Noise, Mathf.Lerp(0f, noiseMax, t));
                    // Posterize is a vector property, so the same scalar fills all four
                    // components.
                    materialInstance.SetVector(Posterize, Vector4.one * Mathf.Lerp(0f, posterizeMax, t));
                    elapsed += Time.deltaTime;
                    yield return null;
                }

                // Ramp down: max -> 0
                elapsed = 0f;
                while (elapsed < halfGlitch && window && image)
                {
                    // t runs from 1 toward 0, mirroring the ramp up.
                    float t = 1f - (elapsed / halfGlitch);
                    materialInstance.SetFloat(Noise, Mathf.Lerp(0f, noiseMax, t));
                    materialInstance.SetVector(Posterize, Vector4.one * Mathf.Lerp(0f, posterizeMax, t));
                    elapsed += Time.deltaTime;
                    yield return null;
                }

                // Restore original material
                if (image)
                    image.material = originalMaterial;

                // Restoring before the wait means the image looks normal during the whole rest
                // phase.
                yield return new WaitForSeconds(restDuration);
            }

            // Cleanup: restore original material if image still exists
            if (image)
                image.material = originalMaterial;

            if (materialInstance)
                UnityEngine.Object.Destroy(materialInstance);
        }

        private void ApplyGlitchMaterials(List<GlitchInstance> instances)
        {
            foreach (GlitchInstance instance in instances.Where(IsInstanceValid))
            {
                instance.image.material = instance.materialInstance;
            }
        }

        private void SetGlitchIntensity(List<GlitchInstance> instances, float t)
        {
            float noiseValue = Mathf.Lerp(0f, noiseMax, t);
            float posterizeValue = Mathf.Lerp(0f, posterizeMax, t);

            foreach (GlitchInstance instance in instances.Where(instance => IsInstanceValid(instance) && instance.materialInstance))
            {
                instance.materialInstance.SetFloat(Noise, noiseValue);
                instance.materialInstance.SetVector(Posterize, new Vector4(posterizeValue, posterizeValue, posterizeValue, posterizeValue));
            }
        }

        private void RestoreOriginalMaterials(List<GlitchInstance> instances)
        {
            foreach (GlitchInstance instance in instances.Where(IsInstanceValid))
            {
                instance.image.material = instance.originalMaterial;
            }
        }

        private static bool IsInstanceValid(GlitchInstance instance)
        {
            return instance.windowController && instance.image;
        }

        private static bool HasAnyActiveInstance(List<GlitchInstance> instances)
        {
            return instances.Any(IsInstanceValid);
        }

        private void PurgeDestroyedInstances(List<GlitchInstance> instances)
        {
            for (int i = instances.Count - 1; i >= 0; i--)
            {
                if (!IsInstanceValid(instances[i]))
                {
                    if (instances[i].materialInstance)
                        UnityEngine.Object.Destroy(instances[i].materialInstance);

                    instances.RemoveAt(i);
                }
            }
        }

        private void CleanupAll(List<GlitchInstance> instances)
        {
            foreach (GlitchInstance instance in instances)
            {
                if (instance.image && instance.windowController)
                    instance.image.material = instance.originalMaterial;

                if (instance.materialInstance)
                    UnityEngine.Object.Destroy(instance.materialInstance);
            }

            instances.Clear();
        }
    }

}
