/*
 * Fires an Animator trigger once from a Timeline clip. The asset resolves its exposed Animator
 * reference through the graph's resolver. It passes the Animator and the trigger name to the
 * behaviour, which sets the trigger on the first frame it processes.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Animation
{
    public class AnimationTriggerAsset : PlayableAsset
    {
        [SerializeField]
        private string triggerName;

        [SerializeField]
        private ExposedReference<Animator> animator;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<AnimatorTriggerPlayableBehaviour>.Create(graph);
            var animatorBehaviour = playable.GetBehaviour();
            animatorBehaviour.animator = animator.Resolve(graph.GetResolver());
            animatorBehaviour.triggerName = triggerName;

            return playable;
        }
    }
    
    
    public class AnimatorTriggerPlayableBehaviour : PlayableBehaviour
    {
        public string triggerName;
        
        public Animator animator;

        /// <summary>
        /// Set after the first trigger and never cleared here, so each behaviour instance triggers
        /// at most once, even across repeated frames.
        /// </summary>
        private bool triggered;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (animator != null && !triggered)
            {
                animator.SetTrigger(triggerName);

                triggered = true;
            }
        }
    }
}
