/*
 * Timeline clip asset that passes one on/off flag to a TurnTVStackBehaviour, which sets the TV
 * stack's feed when the clip starts.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms
{
    public class TurnTVStackAsset : PlayableAsset {
        [SerializeField] private bool turnTVStack;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<TurnTVStackBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            
            behaviour.turnTVStack = turnTVStack;

            return playable;
        }
    }
}
