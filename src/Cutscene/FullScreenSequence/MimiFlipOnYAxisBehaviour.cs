/*
 * Timeline clip behaviour that, in play mode only, finds the scene's MimiAnimationController and
 * starts its Y-axis flip over Duration without waiting for it to finish.
 */
namespace Cutscene.FullScreenSequence
{
    using Cysharp.Threading.Tasks;
    using OS.FullScreenSequence.MaxPostMall;
    using UnityEngine;
    using UnityEngine.Playables;

    public class MimiFlipOnYAxisBehaviour : PlayableBehaviour
    {
        public float Duration;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var finderObject = Object.FindObjectOfType<MimiAnimationController>();
            if (finderObject && Application.isPlaying) {
                finderObject.FlipOnYAxis(Duration).Forget();
            }
        }
    }
}
