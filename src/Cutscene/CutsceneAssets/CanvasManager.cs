using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cutscene.CutsceneAssets
{
    /// <summary>
    /// Holds the scene's main canvas and the objects cutscenes spawn on it, by asset id, so a later clip can delete them.
    /// </summary>
    public class CanvasManager : MonoBehaviour
    {
        public Canvas mainCanvas;

        private readonly Dictionary<string, List<GameObject>> instancedAssets = new Dictionary<string, List<GameObject>>();

        /// <summary>
        /// Cached singleton, filled in by Awake or by the first Instance lookup.
        /// </summary>
        private static CanvasManager instance;

        public static CanvasManager Instance
        {
            get
            {
                if (instance) return instance;

                // Falls back to a scene search when Awake has not run yet or the cached object was
                // destroyed. Returns null if the scene has no CanvasManager.
                instance = FindObjectOfType<CanvasManager>();
                return instance;
            }
        }

        private void Awake()
        {
            // The first instance to wake keeps the slot. Later duplicates destroy their whole
            // GameObject.
            if (!instance)
            {
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        public void AddInstancedAsset(string assetId, GameObject asset)
        {
            // A null id is stored under the empty key. Those objects are removed only by the
            // delete-everything call.
            assetId ??= "";
            if (!instancedAssets.TryGetValue(assetId, out var assets))
            {
                assets = new List<GameObject>();
                instancedAssets[assetId] = assets;
            }

            assets.Add(asset);
        }

        /// <summary>
        /// Deletes the objects spawned under assetId; an empty id deletes them all.
        /// </summary>
        public void DeleteInstancedAsset(string assetId)
        {
            // Copies the keys first, because Remove changes the dictionary during the loop.
            var ids = string.IsNullOrEmpty(assetId) ? instancedAssets.Keys.ToList() : new List<string> { assetId };

            foreach (var id in ids)
            {
                // An id with nothing spawned is ignored.
                if (!instancedAssets.Remove(id, out var assets)) continue;

                // Skips objects that were already destroyed elsewhere.
                foreach (var asset in assets.Where(asset => asset))
                {
                    Destroy(asset);
                }
            }
        }
    }
}
