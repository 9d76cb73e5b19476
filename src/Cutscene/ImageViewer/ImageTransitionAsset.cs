/*
 * Timeline clip asset that builds an ImageTransitionBehavior and passes it the
 * inspector-configured transition action, which the behaviour runs when the clip begins.
 */
using Progress;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.ImageViewer
{
    public class ImageTransitionAsset : PlayableAsset {
        [SerializeField] public DEImageTransitionAction transitionAction;
        

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<ImageTransitionBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.transitionAction = transitionAction;

            return playable;
        }
    }
}
