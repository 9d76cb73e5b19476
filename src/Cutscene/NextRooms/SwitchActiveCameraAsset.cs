/*
 * Timeline clip asset that sets up a SwitchActiveCameraBehaviour either to step back through
 * previous cameras or to switch to a camera by id.
 */
using Program.NextRooms.CameraZones;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class SwitchActiveCameraAsset : PlayableAsset {
        [SerializeField] private bool goToPreviousCamera;
        [SerializeField] private string cameraId;
        /// <summary>
        /// Read only when goToPreviousCamera is set. In that case cameraId is ignored, and in the
        /// other case this count is ignored.
        /// </summary>
        [SerializeField] private int goBackCamerasAmount = 1;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<SwitchActiveCameraBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.cameraId = cameraId;
            behaviour.goToPreviousCamera = goToPreviousCamera;
            behaviour.goBackCamerasAmount = goBackCamerasAmount;

            return playable;
        }
    }
}
