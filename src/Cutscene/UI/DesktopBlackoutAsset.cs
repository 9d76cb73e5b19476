/*
 * When its clip starts, this clip finds the GameObject named ScreenSaverTransitioner and calls
 * BlackoutDesktop on its ScreenSaverTransitioner component. If no such object is in the scene, it
 * logs an error and does nothing else.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using OS.ScreenSaver;
using Program;
using TMPro;
using UnityEngine.Events;
using Utils;

namespace Cutscene.UI
{
	public class DesktopBlackoutAsset : PlayableAsset
	{
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return ScriptPlayable<DesktopBlackoutBehaviour>.Create(graph);
		}
	}

	public class DesktopBlackoutBehaviour : PlayableBehaviour
	{
		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			var screenSaverTransitioner = GameObject.Find("ScreenSaverTransitioner");
			if (screenSaverTransitioner)
			{
				// The found object must carry a ScreenSaverTransitioner component, or GetComponent
				// returns null and this call throws.
				screenSaverTransitioner.GetComponent<ScreenSaverTransitioner>().BlackoutDesktop();
			}
			else
			{
				Debug.LogError("No ScreenSaverTransitioner found on scene");
			}
		}
	}

}
