/*
 * When its clip starts, this clip finds the first open taskbar window whose Filepath equals the
 * clip's filepath and sets whether that window can be closed. DisableClosing set to true makes it
 * uncloseable, and false allows closing again.
 */
using System.Linq;
using Program;
using UnityEngine;
using UnityEngine.Playables;
using Windows;

namespace Cutscene.Window
{
	public class EnableClosableWindowAsset : PlayableAsset
	{
		[SerializeField] private string filepath;
		[SerializeField] private bool disableClosing;
		
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<EnableClosableWindowBehavior>.Create(graph);
			var behaviour = playable.GetBehaviour();
			behaviour.Filepath = filepath;
			behaviour.DisableClosing = disableClosing;
			return playable;
		}
	}

	public class EnableClosableWindowBehavior : PlayableBehaviour
	{
		public string Filepath;
		public bool DisableClosing;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			// Requires a Taskbar object in the scene.
			var targetWindow = GameObject.Find("Taskbar").GetComponent<TaskbarController>()
				.GetAllOpenWindows().FirstOrDefault(window => window.Filepath == Filepath);

			// If no open window matches the filepath, nothing changes.
			targetWindow?.SetCanCloseWindow(!DisableClosing);
		}
	}
}
