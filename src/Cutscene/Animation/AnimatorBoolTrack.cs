/*
 * Timeline track, drawn green, that holds AnimatorBoolClip clips and binds to an Animator.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Cutscene.Animation
{
    [TrackColor(0.4f, 0.8f, 0.4f)]
    [TrackClipType(typeof(AnimatorBoolClip))]
    [TrackBindingType(typeof(Animator))]
    public class AnimatorBoolTrack : TrackAsset
    {
    }
}
