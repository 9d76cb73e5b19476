/*
 * Timeline clip asset with no settings. It only creates a TimeMazeDoorGlitchBehaviour for its
 * clip.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class TimeMazeDoorGlitchAsset : PlayableAsset {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) =>
            ScriptPlayable<TimeMazeDoorGlitchBehaviour>.Create(graph);
    }
}
