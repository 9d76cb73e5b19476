/*
 * When its clip starts, this clip navigates the open browser window to newUrl, opening a browser
 * first if none is open. The browser is found among the taskbar's open windows by software type.
 * When none is found, a Browser window is spawned from an OS-driven recipe, given a localized
 * title, focused and then told to navigate. OnBehaviourPlay is async void, so the timeline keeps
 * running while spawning, localization and navigation finish.
 */
using Program;
using Program.WebSurfer;
using UnityEngine;
using UnityEngine.Playables;
using Utils;
using Windows;
using Cysharp.Threading.Tasks;
using WebSurferController = Program.WebSurfer.WebSurferController;

namespace Cutscene.WebSurfer
{
	public class UpdateWebSurferUrlAsset : PlayableAsset
	{
		[SerializeField] private string newUrl;
		
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<UpdateWebSurferUrlBehaviour>.Create(graph);
			var updateWebSurferUrlTimelineBehaviour = playable.GetBehaviour();
			updateWebSurferUrlTimelineBehaviour.newUrl = newUrl;
			
			return playable;
		}
	}

	public class UpdateWebSurferUrlBehaviour : PlayableBehaviour
	{
		public string newUrl;

		public override async void OnBehaviourPlay(Playable playable, FrameData info)
		{
			// Requires a Taskbar object in the scene. Only the first open Browser window is used.
			var webSurferWindow = GameObject.Find("Taskbar").GetComponent<TaskbarController>().GetAllOpenWindows()
				.Find(window => window.softwareType == DESoftwareType.Browser);

			if (webSurferWindow)
			{
				await webSurferWindow.GetComponent<WebSurferController>().DidNavigate(newUrl);
				// Returning here keeps an already open browser from getting a second window.
				return;
			}
			
			var recipe = new WindowRecipe(DESoftwareType.Browser, "", WindowSpawningType.OSDriven);
			
			var windowController = 
				(await WindowSpawnerController.SpawnWindow(recipe)).GetComponent<WindowController>();
				
			// The window is set up with its localized title and focused before navigation starts.
			var webSurferWindowTitle = await LocalizationUtils.GetLocalizedFileNamesString("filename_core_webSurfer");
			windowController.SetupAndFocusWindow(webSurferWindowTitle,
				DESoftwareType.Browser, windowController.Filepath);

			await windowController.GetComponent<WebSurferController>().DidNavigate(newUrl);
		}
	}
}
