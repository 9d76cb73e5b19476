/*
 * Switches baked lighting at runtime between named sets. Awake turns the serialized per-key
 * texture lists into LightmapData lists and cubemap lists, and the setters later copy one set into
 * LightmapSettings and RenderSettings and remember its key. SetLightMapsFromId also handles the
 * "on" and "off" ids before the lightmap swap: it toggles two object lists and sets a float shader
 * property on a list of materials, optionally through a randomized flicker. A static Instance
 * keeps one active manager, and Awake must run before any setter because the lookup tables start
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using Sirenix.Serialization;

namespace Program.NextRooms.Scene
{
    public class BakedLightsManager: SerializedMonoBehaviour
    {
        /// <summary>
        /// Source data keyed by lighting id; Awake iterates it with no null check, so it must be
        /// assigned in the inspector.
        /// </summary>
        [OdinSerialize] private Dictionary<string, LightMapTextures> lightMapsTextures;
        /// <summary>
        /// Filled only in Awake from lightMapsTextures; a key is absent here when its color list
        /// was null, so setting that id only logs a warning.
        /// </summary>
        private Dictionary<string, List<LightmapData>> lightMapData = new();
        /// <summary>
        /// Holds only the keys whose cubemap list was non-empty.
        /// </summary>
        private Dictionary<string, List<Cubemap>> reflectionCubemapsData = new();
        
        [OdinSerialize] private Dictionary<string, LightProbes> lightProbes;

        private string currentActiveLightMaps;
        [SerializeField] private List<GameObject> objectsToTurnOff;
        [SerializeField] private List<GameObject> objectsToTurnOn;
        [SerializeField] private List<Material> toggleMaterials;
        [SerializeField] private bool shouldMaterialLightsFlicker;
        /// <summary>
        /// Cached shader property id for the float that the on, off and flicker paths write to
        /// every material in toggleMaterials.
        /// </summary>
        private static readonly int Lights = Shader.PropertyToID("_Lights");
        /// <summary>
        /// Random.Range with int bounds excludes the maximum, so with the defaults an on phase
        /// lasts 50 to 149 ms and an off gap lasts 30 to 99 ms.
        /// </summary>
        [SerializeField]  private int flickerCount = 5;
        [SerializeField]  private int minFlickerDurationMs = 50;
        [SerializeField]  private int maxFlickerDurationMs = 150;
        [SerializeField]  private int minFlickerDelayMs = 30;
        [SerializeField]  private int maxFlickerDelayMs = 100;

        public static BakedLightsManager Instance { get; private set; }
        
        public string lightMapDebugString;

        void Awake()
        {
            // A second manager destroys itself and returns before building any tables, so Instance
            // keeps pointing at the first one.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                Instance = this;
            }

            // Prepare light map data
            foreach (var lightMapsTexture in lightMapsTextures)
            {
                if (lightMapsTexture.Value.lightMapColor == null)
                {
                    Debug.LogWarning("LightMapColor is null for key: " + lightMapsTexture.Key);
                    continue;
                }

                // Index i of the color list pairs with index i of the direction and shadow mask
                // lists when those exist; for example, 3 color maps with 2 direction maps give the
                // third LightmapData a null lightmapDir.
                var lightMapToAdd = lightMapsTexture.Value.lightMapColor
                    .Select((t, i) =>
                    {
                        var directionTexture = lightMapsTexture.Value.lightMapDir != null && i < lightMapsTexture.Value.lightMapDir.Count
                            ? lightMapsTexture.Value.lightMapDir[i]
                            : null;

                        var shadowMask = lightMapsTexture.Value.shadowMasks != null && i < lightMapsTexture.Value.shadowMasks.Count
                            ? lightMapsTexture.Value.shadowMasks[i]
                            : null;

                        return new LightmapData
                        {
                            lightmapColor = t,
                            lightmapDir = directionTexture,
                            shadowMask = shadowMask
                        };
                    })
                    .ToList();

                lightMapData[lightMapsTexture.Key] = lightMapToAdd;
            }

            // Prepare reflection cubemap data
            foreach (var lightMapsTexture in lightMapsTextures)
            {
                if (lightMapsTexture.Value.reflectionCubemaps != null && lightMapsTexture.Value.reflectionCubemaps.Count > 0)
                {
                    reflectionCubemapsData[lightMapsTexture.Key] = lightMapsTexture.Value.reflectionCubemaps;
                }
            }
        }

        private void OnDestroy()
        {
            // Only clean up if this is the active instance
            if (Instance != this) return;

            // Only the active instance clears the global lightmap array, so a duplicate destroyed
            // in Awake leaves the live lighting untouched.
            LightmapSettings.lightmaps = null;
            Instance = null;
        }
        
        /// <summary>
        /// Applies a stored set without touching the object lists or materials, unlike
        /// SetLightMapsFromId.
        /// </summary>
        public void SetLightMapFromIdOnly(string lightMapId)
        {
            if (lightMapData.TryGetValue(lightMapId, out var lightMapsToLoad))
            {
                Debug.Log("Updating LightMaps with ID: " + lightMapId);
                LightmapSettings.lightmaps = null;
                // The id is recorded only when a set is found, so GetCurrentLightMapId keeps the
                // previous id after a failed lookup.
                currentActiveLightMaps = lightMapId;
                LightmapSettings.lightmaps = lightMapsToLoad.ToArray();

                // Only the first cubemap is applied; when the id has none, the previous custom
                // reflection texture and mode stay in place.
                if (reflectionCubemapsData.TryGetValue(lightMapId, out var cubemaps) && cubemaps.Count > 0)
                {
                    RenderSettings.customReflectionTexture = cubemaps[0]; // Set first cubemap
                    RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom; // Use custom reflections
                    Debug.Log("Applied custom reflection cubemap for ID: " + lightMapId);
                }
            }
            else
            {
                Debug.LogWarning("Couldn't find light map data for ID: " + lightMapId);
            }
        }

        public async void SetLightMapsFromId(string lightMapId, bool shouldMaterialLightsFlicker = false)
        {
            // The on and off checks ignore case, but the dictionary lookup below uses the id
            // exactly, so "ON" toggles objects yet needs its own key to swap lightmaps.
            if (lightMapId.ToLower() == "off")
            {
                foreach (var obj in objectsToTurnOn)
                {
                    obj.SetActive(false);
                }
                foreach (var obj in objectsToTurnOff)
                {
                    obj.SetActive(true);
                }
                foreach (var mat in toggleMaterials)
                {
                    mat.SetFloat(Lights, 0f);
                }
            }
            else if (lightMapId.ToLower() == "on")
            {
                foreach (var obj in objectsToTurnOff)
                {
                    obj.SetActive(false);
                }
                foreach (var obj in objectsToTurnOn)
                {
                    obj.SetActive(true);
                }
                // The parameter, which shadows the serialized field of the same name, decides
                // whether to flicker; when it does, the lightmap swap below waits until the
                // flicker has finished.
                if (shouldMaterialLightsFlicker)
                {
                     await FlickerLights();
                }
                else
                {
                    foreach (var mat in toggleMaterials)
                    {
                        mat.SetFloat(Lights, 1f);
                    }
                }
            }

            // Every id reaches this lookup, including on and off; a missing key only logs a
            // warning after any toggling has already happened.
            if (lightMapData.TryGetValue(lightMapId, out var lightMapsToLoad))
            {
                Debug.Log("Updating LightMaps with ID: " + lightMapId);
                LightmapSettings.lightmaps = null;
                currentActiveLightMaps = lightMapId;
                LightmapSettings.lightmaps = lightMapsToLoad.ToArray();
                
                if (reflectionCubemapsData.TryGetValue(lightMapId, out var cubemaps) && cubemaps.Count > 0)
                {
                    RenderSettings.customReflectionTexture = cubemaps[0]; // Set first cubemap
                    RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom; // Use custom reflections
                    Debug.Log("Applied custom reflection cubemap for ID: " + lightMapId);
                }
            }
            else
            {
                Debug.LogWarning("Couldn't find light map data for ID: " + lightMapId);
            }
        }
        
        private async UniTask FlickerLights()
        {
            // Each cycle lights the materials for a random on phase and then darkens them for a
            // random gap, and after flickerCount cycles they are left lit; destroying the object
            // cancels the pending delay and ends the loop early.
            for (var i = 0; i < flickerCount; i++)
            {
                // Turn on
                SetMaterialsLightValue(1f);
                await UniTask.Delay(UnityEngine.Random.Range(minFlickerDurationMs, maxFlickerDurationMs), cancellationToken: this.GetCancellationTokenOnDestroy());

                // Turn off
                SetMaterialsLightValue(0f);
                await UniTask.Delay(UnityEngine.Random.Range(minFlickerDelayMs, maxFlickerDelayMs), cancellationToken: this.GetCancellationTokenOnDestroy());
            }
            
            // Ensure lights end ON at the end
            SetMaterialsLightValue(1f);
        }

        private void SetMaterialsLightValue(float value)
        {
            foreach (var mat in toggleMaterials)
            {
                mat.SetFloat(Lights, value);
            }
        }
        
        /// <summary>
        /// Null until a set has been applied successfully.
        /// </summary>
        public string GetCurrentLightMapId()
        {
            return currentActiveLightMaps;
        }

        /// <summary>
        /// Runs the full id path with lightMapDebugString and no flicker.
        /// </summary>
        public void TestLights()
        {
            Debug.Log("🔍 Debug Action Triggered with: " + lightMapDebugString);
            SetLightMapsFromId(lightMapDebugString);
        }
        
    }
}
