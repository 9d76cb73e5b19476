/*
 * Timeline clip asset that builds a TransformLastWindowBehaviour playable and gives it the
 * animation duration set in the Inspector. What is done with that duration is defined in that
 * behaviour.
 */
namespace Cutscene.File
{
    using Files;
    using Models;
    using Program;
    using UnityEngine;
    using UnityEngine.Playables;
    using Windows;

    public class CenterLastWindowAsset : PlayableAsset
    {
        [SerializeField] private float animationDuration;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<TransformLastWindowBehaviour>.Create(graph);

            var behaviour = playable.GetBehaviour();
            behaviour.AnimationDuration = animationDuration;

            return playable;
        }
    }
}
