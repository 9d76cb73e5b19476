using Cinemachine;
using Event;
using UnityEngine;

namespace Program.NextRooms.CameraZones.ZoneTrigger
{
    /// <summary>
    /// Trigger for a trigger collider located on the OUTSIDE of a glass wall or interior zone boundary.
    /// </summary>
    public class OuterCameraZoneTrigger : MonoBehaviour
    {
        [SerializeField] private string cameraZoneName;

        private void OnTriggerExit(Collider otherCollider)
        {
            // Only the player leaving outward counts.
            if (otherCollider.CompareTag("MallPlayer"))
            {
                // If this zone's camera is live, go back to the previous camera. Otherwise just
                // the last stack entry is dropped.
                if (CameraZoneManager.Instance.IsCameraActive(cameraZoneName))
                {
                    CameraZoneManager.Instance.GoToPreviousCamera(false);
                }
                else
                {
                    CameraZoneManager.Instance.RemoveLastCameraFromStack();
                }
            }
        }
    }
}
