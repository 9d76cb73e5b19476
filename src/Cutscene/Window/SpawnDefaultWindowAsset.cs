/*
 * Timeline clip asset that copies its inspector settings into a SpawnDefaultWindowBehavior when
 * the graph is built. The settings are software type, an optional title, spawning type, screen
 * position and whether to remove close buttons.
 */
using Cutscene.File;
using UnityEngine;
using UnityEngine.Playables;
using Program;
using Windows;

namespace Cutscene.Window
{
	public class SpawnDefaultWindowAsset : PlayableAsset
	{
		[SerializeField] private DESoftwareType softwareType;
		[SerializeField] private string windowTitle;

		[SerializeField] private WindowSpawningType spawningType;
		[SerializeField] private float screenPositionX;
		[SerializeField] private float screenPositionY;
		[SerializeField] private bool removeCloseButtons;

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<SpawnDefaultWindowBehavior>.Create(graph);
			var newSoftwareWindowBehavior = playable.GetBehaviour();
			newSoftwareWindowBehavior.softwareType = softwareType;
			// An empty title is not copied, so the behaviour keeps whatever title value it already
			// holds.
			if (windowTitle != "")
			{
				newSoftwareWindowBehavior.windowTitle = windowTitle;
			}
			
			newSoftwareWindowBehavior.windowSpawningType = spawningType;
			newSoftwareWindowBehavior.posX = screenPositionX;
			newSoftwareWindowBehavior.posY = screenPositionY;
			newSoftwareWindowBehavior.RemoveCloseButtons = removeCloseButtons;

			return playable;
		}
	}
}
