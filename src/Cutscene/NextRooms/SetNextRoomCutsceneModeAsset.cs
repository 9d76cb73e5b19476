/*
 * Timeline clip asset that passes one flag to a SetNextRoomCutsceneModeBehaviour, telling it
 * whether to turn the NextRooms window's cutscene mode on or off when the clip starts.
 */
using Program;
using Program.Mall;
using UnityEngine;
using UnityEngine.Playables;
using Windows;

namespace Cutscene.NextRooms {
    public class SetNextRoomCutsceneModeAsset : PlayableAsset {
        [SerializeField] private bool isCutsceneMode;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<SetNextRoomCutsceneModeBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.IsCutsceneMode = isCutsceneMode;

            return playable;
        }
    }
}
