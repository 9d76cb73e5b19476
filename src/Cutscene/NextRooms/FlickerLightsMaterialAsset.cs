/*
 * Timeline clip asset that configures a FlickerLightsMaterialBehaviour. It sets the materials
 * whose named float property gets toggled, an optional scene object that is shown and hidden with
 * them, the number of on/off cycles, the random millisecond ranges for each on and off phase, and
 * whether baked lightmaps switch as well.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class FlickerLightsMaterialAsset : PlayableAsset {
        [SerializeField] private List<Material> flickerMaterials;
        /// <summary>
        /// An asset can't store a scene object directly, so this exposed reference is resolved
        /// through the playing graph's resolver when the playable is created.
        /// </summary>
        [SerializeField] private ExposedReference<GameObject> flickerObject;
        [SerializeField] private string materialPropertyName;


        [SerializeField] private int flickerCount = 5;
        [SerializeField] private int minFlickerDurationMs = 50;
        [SerializeField] private int maxFlickerDurationMs = 150;
        [SerializeField] private int minFlickerDelayMs = 30;
        [SerializeField] private int maxFlickerDelayMs = 100;

        [SerializeField] private bool flickerLightMaps;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<FlickerLightsMaterialBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.flickerMaterials = flickerMaterials;
            // The behaviour gets the same List instance, not a copy, so later changes to this list
            // also reach the behaviour.
            behaviour.flickerObject = flickerObject.Resolve(graph.GetResolver());
            behaviour.materialPropertyName = materialPropertyName;
            behaviour.flickerCount = flickerCount;
            behaviour.minFlickerDurationMs = minFlickerDurationMs;
            behaviour.maxFlickerDurationMs = maxFlickerDurationMs;
            behaviour.minFlickerDelayMs = minFlickerDelayMs;
            behaviour.maxFlickerDelayMs = maxFlickerDelayMs;
            behaviour.flickerLightMaps = flickerLightMaps;

            return playable;
        }
    }
}
