/*
 * Timeline clip that, on play, asks the canvas manager to delete spawned cutscene objects using
 * the id chosen in the asset.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.CutsceneAssets
{
    public class DestroyCutsceneGameObjectAsset: PlayableAsset
    {
        [SerializeField]
        private DeleteCutsceneAsset deleteCutsceneAsset;
        [SerializeField] private String assetId;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<DestroyCutsceneGameObjectBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();
            // Choosing All replaces the configured assetId with an empty id; any other option
            // passes assetId through unchanged.
            behaviour.assetId = deleteCutsceneAsset == DeleteCutsceneAsset.All ? "" : assetId;
            return playable;
        }
    }

    public class DestroyCutsceneGameObjectBehavior : PlayableBehaviour
    {
        public string assetId;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            CanvasManager.Instance.DeleteInstancedAsset(assetId);
        }
    }
}
