/*
 * Timeline clip asset that creates a MimiFlipOnYAxisBehaviour for its clip and gives it the
 * inspector-set duration, which defaults to 0.5.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.FullScreenSequence {
    [Serializable]
    public class MimiFlipOnYAxisAsset : PlayableAsset {
        /// <summary>
        /// Copied only in CreatePlayable, so edits take effect the next time the graph is built.
        /// </summary>
        [SerializeField] private float duration = 0.5f;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<MimiFlipOnYAxisBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.Duration = duration;

            return playable;
        }
    }
}
