/*
 * When its clip starts, this clip passes its serialized stopGlitchEffect flag to
 * PostProcessingVFXController.Instance.ToggleStopHorizontalGlitchDistortion. The flag is copied
 * into the behaviour when the graph is built.
 */
using UnityEngine;
using UnityEngine.Playables;
using OS.Daemon;

namespace Cutscene.VFX
{
	public class PauseVFXAsset : PlayableAsset
	{
		[SerializeField] private bool stopGlitchEffect;        
		
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<PauseVFXBehaviour>.Create(graph);
			var pauseVFXBehaviour = playable.GetBehaviour();
			pauseVFXBehaviour.StopGlitchEffect = stopGlitchEffect;
			return playable;
		}
	}
	
	public class PauseVFXBehaviour : PlayableBehaviour
	{
		public bool StopGlitchEffect;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			PostProcessingVFXController.Instance.ToggleStopHorizontalGlitchDistortion(StopGlitchEffect);
		}
	}
}
