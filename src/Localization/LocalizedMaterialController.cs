/*
 * Puts locale-specific textures onto this object's own copy of its renderer material: a base map,
 * plus an emission map when hasEmissiveMap is set. Textures arrive two ways: through the
 * AssetChanged subscriptions made in OnEnable, which fire on load and on locale changes, and
 * through PreloadAsync, which callers can await to load and apply both textures up front. Both
 * routes end in the same handlers, which write to the material copy taken in Awake. OnDestroy
 * destroys that copy.
 */
using UnityEngine;
using UnityEngine.Localization;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Localization
{
    /// <summary>
    /// Swaps the base map (and optionally the emission map) on a material
    /// based on the current locale.
    /// Requires localization packages and localized texture assets.
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class LocalizedMaterialController : MonoBehaviour
    {
        /// <summary>
        /// These names must match the shader's property and keyword names for the textures to show.
        /// </summary>
        private const string BaseMapProperty = "_BaseMap";
        private const string EmissionMapProperty = "_EmissionMap";
        private const string EmissionKeyword = "_EMISSION";

        [Header("Base Map (Required)")]
        [Tooltip("Localized texture applied to the material's base map (_BaseMap)")]
        [SerializeField] private LocalizedTexture baseMap;
        [Header("Emission (Optional)")]
        [Tooltip("Enable to apply a localized emission texture to the material")]
        [SerializeField] private bool hasEmissiveMap = false;

        [Tooltip("Localized texture applied to the material's emission map (_EmissionMap)")]
        [SerializeField] private LocalizedTexture emissiveMap;


        private Renderer objectRenderer;
        /// <summary>
        /// Per-renderer copy returned by Renderer.material; owned by this component and destroyed
        /// in OnDestroy.
        /// </summary>
        private Material materialInstance;

        private void Awake()
        {
            objectRenderer = GetComponent<Renderer>();
            // Create a unique material instance to avoid modifying shared materials
            materialInstance = objectRenderer.material;
        }

        /// <summary>
        /// Preload all localized textures before applying them.
        /// Ensures all assets are loaded asynchronously without blocking.
        /// </summary>
        public async UniTask PreloadAsync(CancellationToken token = default)
        {
            // Only assigned textures are queued, so with nothing assigned WhenAll completes at
            // once.
            var tasks = new System.Collections.Generic.List<UniTask>();

            if (baseMap != null && !baseMap.IsEmpty)
            {
                tasks.Add(LoadAndApplyTexture(baseMap, OnBaseMapChanged, token));
            }

            if (hasEmissiveMap && emissiveMap != null && !emissiveMap.IsEmpty)
            {
                tasks.Add(LoadAndApplyTexture(emissiveMap, OnEmissiveMapChanged, token));
            }

            // Both loads run concurrently; this finishes once both are applied, and a cancellation
            // or load exception surfaces here.
            await UniTask.WhenAll(tasks);
        }

        private static async UniTask LoadAndApplyTexture(LocalizedTexture asset, System.Action<Texture> apply, CancellationToken token)
        {
            // The token is not passed to the load; it is checked only after the texture arrives,
            // so a cancelled call still waits for the load but skips applying it.
            var texture = await asset.LoadAssetAsync().Task;
            token.ThrowIfCancellationRequested();
            if (texture != null)
            {
                apply(texture);
            }
        }

        /// <summary>
        /// Subscribing also starts loading, so the textures reach the material after enabling even
        /// if PreloadAsync is never called.
        /// </summary>
        private void OnEnable()
        {
            SubscribeAsset(baseMap, OnBaseMapChanged);
            if (hasEmissiveMap)
            {
                SubscribeAsset(emissiveMap, OnEmissiveMapChanged);
            }
        }

        private void OnDisable()
        {
            UnsubscribeAsset(baseMap, OnBaseMapChanged);
            if (hasEmissiveMap)
            {
                UnsubscribeAsset(emissiveMap, OnEmissiveMapChanged);
            }
        }

        private void OnDestroy()
        {
            if (materialInstance != null)
            {
                // A material obtained through Renderer.material is not freed with the GameObject,
                // so it is destroyed here.
                Destroy(materialInstance);
            }
        }

        private void OnBaseMapChanged(Texture texture)
        {
            if (materialInstance != null && texture != null)
            {
                materialInstance.SetTexture(BaseMapProperty, texture);
            }
        }

        private void OnEmissiveMapChanged(Texture texture)
        {
            if (materialInstance != null && texture != null)
            {
                materialInstance.SetTexture(EmissionMapProperty, texture);
                // Setting the map alone leaves emission off; the keyword switches the shader to
                // its emission variant.
                materialInstance.EnableKeyword(EmissionKeyword);
            }
        }

        private static void SubscribeAsset(LocalizedTexture asset, LocalizedAsset<Texture>.ChangeHandler handler)
        {
            if (asset != null && !asset.IsEmpty)
                asset.AssetChanged += handler;
        }

        private static void UnsubscribeAsset(LocalizedTexture asset, LocalizedAsset<Texture>.ChangeHandler handler)
        {
            if (asset != null && !asset.IsEmpty)
                asset.AssetChanged -= handler;
        }


    }
}
