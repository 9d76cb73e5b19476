/*
 * Turns a horizontal glitch or blur distortion on through PostProcessingVFXController when its
 * clip starts, in one of two modes. In cutscene mode the effect stays on until the clip pauses
 * within AnimationEpsilon of its end. Otherwise a coroutine keeps it on for VFXDuration seconds,
 * independent of the clip's length. Any other VFX id is ignored in every path.
 */
using UnityEngine;
using UnityEngine.Playables;
using OS.Daemon;

namespace Cutscene.VFX
{
	public class TriggerVFXAsset : PlayableAsset
	{
		[SerializeField] private DEDaemonVFXId daemonVFXId;
		[SerializeField] private float vfxDuration;
		[SerializeField] private bool cutsceneMode;
		
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<TriggerVFXBehavior>.Create(graph);
			var triggerVFXBehavior = playable.GetBehaviour();
			triggerVFXBehavior.VFXId = daemonVFXId;
			triggerVFXBehavior.VFXDuration = vfxDuration;
			triggerVFXBehavior.CutsceneMode = cutsceneMode;
			return playable;
		}
	}
	
	public class TriggerVFXBehavior : PlayableBehaviour
	{
		public DEDaemonVFXId VFXId;
		public float VFXDuration;
		public bool CutsceneMode;
		
		/// <summary>
		/// Seconds of tolerance before the clip's end. For a 2 s clip, a pause at 1.9 s or later
		/// turns the effect off, while an earlier pause leaves it on.
		/// </summary>
		private const float AnimationEpsilon = 0.1f;
		
		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			base.OnBehaviourPlay(playable, info);

			if (CutsceneMode)
			{
				switch (VFXId)
				{
					case DEDaemonVFXId.HorizontalGlitchDistortion:
						PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(true);
						break;
					case DEDaemonVFXId.HorizontalBlurDistortion:
						PostProcessingVFXController.Instance.SetHorizontalBlurDistortionActive(true);
						break;
				}
			}
			else
			{
				// Outside cutscene mode, timing comes from VFXDuration instead of the clip's own
				// length.
				DECoroutineRunner.Run(TriggerVFXWithDuration());
			}
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			// Only cutscene mode ends the effect here; the coroutine mode switches it off itself.
			if (!CutsceneMode)
			{
				return;
			}

			if (playable.GetTime() >= playable.GetDuration() - AnimationEpsilon)
			{
				switch (VFXId)
				{
					case DEDaemonVFXId.HorizontalGlitchDistortion:
						PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(false);
						break;
					case DEDaemonVFXId.HorizontalBlurDistortion:
						PostProcessingVFXController.Instance.SetHorizontalBlurDistortionActive(false);
						break;
				}
			}
		}
	
		private System.Collections.IEnumerator TriggerVFXWithDuration()
		{
			switch (VFXId)
			{
				case DEDaemonVFXId.HorizontalGlitchDistortion:
					PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(true);
					break;
				case DEDaemonVFXId.HorizontalBlurDistortion:
					PostProcessingVFXController.Instance.SetHorizontalBlurDistortionActive(true);
					break;
			}
			
   			// WaitForSeconds uses scaled time, so Time.timeScale stretches or shortens how long
   			// the effect stays on.
   			yield return new WaitForSeconds(VFXDuration);
    
			switch (VFXId)
			{
				case DEDaemonVFXId.HorizontalGlitchDistortion:
					PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(false);
					break;
				case DEDaemonVFXId.HorizontalBlurDistortion:
					PostProcessingVFXController.Instance.SetHorizontalBlurDistortionActive(false);
					break;
			}
		}
	}
}
