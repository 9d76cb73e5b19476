/*
 * Timeline clip that moves Mimi to a scene transform when it starts. The asset resolves the
 * destination from an exposed reference and passes it, together with a model value, to the
 * behaviour. The behaviour starts the move on the first MimiAnimationController it finds.
 */
namespace Cutscene.FullScreenSequence
{
    using Cysharp.Threading.Tasks;
    using OS.FullScreenSequence.MaxPostMall;
    using System;
    using UnityEngine;
    using UnityEngine.Playables;

    [Serializable]
    public class MimiMoveToLocationAsset : PlayableAsset
    {
        [SerializeField] private ExposedReference<Transform> destination;
        [SerializeField] private MimiModel mimiModel;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<MimiMoveToLocationBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            // The ExposedReference is resolved through the graph's resolver, usually the
            // PlayableDirector's bindings, when the playable is created. An unbound reference
            // leaves Destination null.
            behaviour. Destination = destination.Resolve(graph.GetResolver());
            behaviour. MimiModel = mimiModel;
            return playable;
        }
    }

    public class MimiMoveToLocationBehaviour : PlayableBehaviour
    {
        public Transform Destination;
        public MimiModel MimiModel;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var finderObject = UnityEngine.Object.FindObjectOfType<MimiAnimationController>();
            if (finderObject && Application.isPlaying) {
                // Only the destination's position is used, read at the moment the clip starts. The
                // move runs fire-and-forget.
                finderObject.MoveToLocation(Destination.position, MimiModel).Forget();
            }
        }
    }
}
