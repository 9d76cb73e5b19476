/*
 * Timeline clip that switches to another cutscene when it starts. It stops the cutscene that is
 * playing and starts the one set on the asset.
 */
namespace Cutscene.File
{
    using UnityEngine;
    using UnityEngine.Playables;

    public class PlayCutsceneAsset : PlayableAsset
    {
        [SerializeField] DECutscene cutscene;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<PlayCutsceneBehavior>.Create(graph);
            var behavior = playable.GetBehaviour();
            behavior.cutscene = cutscene;
            return playable;
        }
    }

    public class PlayCutsceneBehavior : PlayableBehaviour
    {
        public DECutscene cutscene;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var cutsceneController = CutsceneController.Instance;
            // Stop runs before Play, so the controller does not start the new cutscene while the
            // current one, which may contain this clip, is still running.
            cutsceneController.StopCutscene();
            cutsceneController.PlayCutscene(cutscene);
        }
    }
}
