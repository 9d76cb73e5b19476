/*
 * Turns a sprite each frame to point the same way the active camera faces, optionally ignoring one
 * axis. The camera is taken from the scene controller's Cinemachine brain on enable and replaced
 * whenever Cinemachine reports a camera update. LateUpdate then sets the transform's forward from
 * that camera.
 */
using Cinemachine;
using UnityEngine;

namespace Program.Tower.Interactables
{
    public class SpriteBillboard : MonoBehaviour
    {
        [SerializeField] private Program.Tower.Navigation.TowerSceneController towerSceneController;
        private Camera activeCamera;

        public enum AlignAxis
        {
            X, Y, Z, Free
        }

        [SerializeField] private AlignAxis alignment = AlignAxis.Free;

        private void OnEnable()
        {
            if (towerSceneController != null)
            {
                activeCamera = towerSceneController.GetTowerSectionCinemachineBrain().OutputCamera;
            }
            
            // The listener is added here and removed in OnDisable, so a disabled billboard
            // receives no camera updates.
            CinemachineCore.CameraUpdatedEvent.AddListener(OnCinemachineCameraUpdated);
        }

        private void OnDisable()
        {
            CinemachineCore.CameraUpdatedEvent.RemoveListener(OnCinemachineCameraUpdated);
        }

        private void OnCinemachineCameraUpdated(CinemachineBrain brain)
        {
            activeCamera = brain.OutputCamera;
        }

        private void LateUpdate()
        {
            if (activeCamera == null) return;
            
            // Uses the camera's forward direction rather than the direction toward the camera, so
            // every billboard stays parallel to the view plane.
            Vector3 toCamera = activeCamera.transform.forward;

            // Example: with Y alignment, a forward of (0.3, -0.5, 0.8) becomes (0.3, 0, 0.8), so
            // the sprite turns only around the vertical axis.
            switch (alignment)
            {
                case AlignAxis.X:
                    toCamera.x = 0;
                    break;
            
                case AlignAxis.Y:
                    toCamera.y = 0;
                    break;
            
                case AlignAxis.Z:
                    toCamera.z = 0;
                    break;

                case AlignAxis.Free:
                    break;
            }

            transform.forward = toCamera.normalized;
        }
    }
}
