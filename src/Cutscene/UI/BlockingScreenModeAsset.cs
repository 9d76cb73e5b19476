/*
 * Timeline clip that raises or lowers the shared cutscene blocking screen when the clip starts.
 * Raising spawns a blocking window, registers it as focusable, fades it to half alpha, flags it as
 * a cutscene screen and stores it in CutsceneController.CutsceneBlockingScreen. Lowering fades the
 * stored screen to zero and removes it from the window manager once the fade completes. Both
 * directions fade over transitionTime.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Program;
using Windows;
using OS;
using OS.ScreenSaver;
using Utils;
using UnityEngine.Events;
using TMPro;

namespace Cutscene.UI
{
	public class BlockingScreenModeAsset : PlayableAsset
	{
		[SerializeField] private bool blockingCutsceneMode;
		/// <summary>
		/// Fade length in seconds, defaulting to 1.
		/// </summary>
		[SerializeField] private float transitionTime = 1f;
		
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<BlockingScreenModeBehaviour>.Create(graph);
			var blockingBehaviour = playable.GetBehaviour();
			blockingBehaviour.transitionTime = transitionTime;
			blockingBehaviour.blockingCutsceneMode = blockingCutsceneMode;
			return playable;
		}
	}

	public class BlockingScreenModeBehaviour : PlayableBehaviour
	{
		public float transitionTime;
		public bool blockingCutsceneMode;

    	/// <summary>
    	/// Because this method is async void, the timeline does not wait for the window to spawn.
    	/// The steps after the await run only once SpawnBlockingWindow completes.
    	/// </summary>
    	public override async void OnBehaviourPlay(Playable playable, FrameData info)
		{
			if (blockingCutsceneMode)
			{
				var windowController = await WindowSpawnerController.Instance.SpawnBlockingWindow();
				
				BlockingScreenController blockingScreenController = windowController.GetComponent<BlockingScreenController>();
				DEWindowManager.Instance.AddFocusable(blockingScreenController);
				
				// The alpha target is 0.5, so the screen dims the desktop without hiding it.
				blockingScreenController.UpdateBlockingScreenAlpha(0.5f, transitionTime);
				blockingScreenController.SetCutsceneBlockingScreen(true);
				
				CutsceneController.CutsceneBlockingScreen = blockingScreenController;
			}
			else
			{
				// If no screen has been stored, lowering does nothing.
				if (CutsceneController.CutsceneBlockingScreen)
				{
					// don't want to spawn new blocking screen just remove the old one
					var closeBlockingScreen = CutsceneController.CutsceneBlockingScreen;
					closeBlockingScreen.UpdateBlockingScreenAlpha(0f, transitionTime, () =>
					{
						DEWindowManager.Instance.RemoveFocusable(closeBlockingScreen);
					});
				}
			}
		}
	}
}
