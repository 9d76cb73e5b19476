/*
 * Timeline clip asset that passes the DEScene chosen in the inspector to a SceneLoadBehaviour,
 * which loads that scene when the clip starts.
 */
using OS;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace Cutscene.Scene {
    public class SceneLoadAsset : PlayableAsset {
        [SerializeField] private DEScene scene;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<SceneLoadBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.scene = scene;

            return playable;
        }
    }
}
