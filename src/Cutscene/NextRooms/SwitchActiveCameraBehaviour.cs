/*
 * On clip start, uses the CameraZoneManager singleton either to step back goBackCamerasAmount
 * times or to activate the camera named by cameraId. If no manager is present, it does nothing.
 */
using Program.NextRooms.CameraZones;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class SwitchActiveCameraBehaviour : PlayableBehaviour {
        public string cameraId;
        public bool goToPreviousCamera;
        public int goBackCamerasAmount;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            var cameraZoneManager = CameraZoneManager.Instance;

            if (!cameraZoneManager) {
                return;
            }

            if (goToPreviousCamera) {
                for (var i = 0; i < goBackCamerasAmount; i++) {
                    var newCamera = cameraZoneManager.GoToPreviousCamera(false);

                    // Stops at the first null result, so a request for 3 steps ends after one move
                    // if the second call returns null. A count of zero or less makes no call.
                    if (newCamera == null) {
                        break;
                    }
                }
            } else {
                cameraZoneManager.SwitchActiveCamera(cameraId);
            }
        }
    }
}
