/*
 * When the clip starts playing, runs the transition action's Execute coroutine through
 * DEInterruptableCoroutine, and does nothing on pause or stop.
 */
using Progress;
using UnityEngine.Playables;
using Utils;

namespace Cutscene.ImageViewer
{
    public class ImageTransitionBehavior : PlayableBehaviour
    {
        public DEImageTransitionAction transitionAction;

        public override void OnBehaviourPlay(Playable playable, FrameData info) =>
            DEInterruptableCoroutine.RunCoroutine(transitionAction.Execute());
    }
}
