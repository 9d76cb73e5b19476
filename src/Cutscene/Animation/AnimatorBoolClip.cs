/*
 * Sets a bool parameter on an Animator when a Timeline clip starts, and sets a second value when
 * playback pauses at or near the clip's end. The clip asset copies its settings into a new
 * behaviour for each playable. At graph start, the behaviour finds the AnimatorBoolTrack output
 * fed by its own playable and takes that track's Animator binding from the PlayableDirector.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Cutscene.Animation
{
    public class AnimatorBoolClip : PlayableAsset, ITimelineClipAsset
    {
        public string parameterName = "ParameterName";
        public bool valueOnPlay = true;
        public bool valueOnStop;

        /// <summary>
        /// ClipCaps.None gives the clip no blending, looping, extrapolation or speed options in the
        /// editor.
        /// </summary>
        public ClipCaps clipCaps => ClipCaps.None;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<AnimatorBoolBehaviour>.Create(graph);

            var behaviour = playable.GetBehaviour();
            behaviour.parameterName = parameterName;
            behaviour.valueOnPlay = valueOnPlay;
            behaviour.valueOnStop = valueOnStop;

            return playable;
        }
    }
    
    public class AnimatorBoolBehaviour : PlayableBehaviour
    {
        public string parameterName;
        public bool valueOnPlay;
        public bool valueOnStop;
        
        Animator boundAnimator;

        bool hasStarted;

        /// <summary>
        /// A pause at 1.95 s in a 2.0 s clip counts as the end (1.95 &gt;= 1.9); a pause at 1.8 s
        /// does not.
        /// </summary>
        const float AnimationEpsilon = 0.1f;

        public override void OnGraphStart(Playable playable)
        {
            var graph = playable.GetGraph();
            // Without a director, no Animator is bound, so the play and pause handlers do nothing.
            var director = graph.GetResolver() as PlayableDirector;

            if (director == null)
            {
                return;
            }
            
            var trackCount = graph.GetOutputCount();

            for (int i = 0; i < trackCount; i++)
            {
                var output = graph.GetOutput(i);
                var track = output.GetReferenceObject() as AnimatorBoolTrack;

                // Picks the track whose source playable takes this playable's output as its input,
                // which is the track holding this clip.
                if (track != null && output.GetSourcePlayable().GetInput(output.GetSourceOutputPort()).Equals(playable.GetOutput(0)))
                {
                    boundAnimator = director.GetGenericBinding(track) as Animator;
                    break;
                }
            }
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // Pairs each stop write with an earlier play write, so a pause before any play is
            // ignored.
            hasStarted = true;

            if (boundAnimator)
            {
                boundAnimator.SetBool(parameterName, valueOnPlay);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (!boundAnimator || !hasStarted)
            {
                return;
            }

            // A pause well before the end leaves the play value in place and keeps the started
            // flag set.
            if (playable.GetTime() >= (playable.GetDuration() - AnimationEpsilon))
            {
                boundAnimator.SetBool(parameterName, valueOnStop);

                hasStarted = false;
            }
        }
    }
}
