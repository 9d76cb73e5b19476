/*
 * Timeline clip that switches the tower scene's active camera when the clip starts. CreatePlayable
 * copies the serialized camera id into a new behaviour, and OnBehaviourPlay passes that id to
 * TowerSceneNavigationController.Instance.SetActiveCameraById.
 */
using Program.Tower.Navigation;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Tower
{
	public class SetTowerCinemachineCameraAsset : PlayableAsset
	{
		[SerializeField] private string additionalCameraId;
		
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			var playable = ScriptPlayable<SetTowerCinemachineCameraBehaviour>.Create(graph);
			var behaviour = playable.GetBehaviour();
			behaviour.additionalCameraId = additionalCameraId;
			return playable;
		}
	}

	public class SetTowerCinemachineCameraBehaviour : PlayableBehaviour
	{
		public string additionalCameraId;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			TowerSceneNavigationController.Instance.SetActiveCameraById(additionalCameraId);
		}
	}
}
