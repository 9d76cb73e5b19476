/*
 * When the object tagged MallPlayer enters and this zone's camera is not already active,
 * CameraZoneManager switches to it. A spawn point name saves navigation data, and a section other
 * than None is marked visited. On exit, the previous camera is restored if this zone's camera is
 * still active; otherwise only the last camera is dropped from the manager's stack.
 */
using Cinemachine;
using Event;
using Sirenix.Utilities;
using UnityEngine;

namespace Program.NextRooms.CameraZones
{
    public class CameraZoneTrigger : MonoBehaviour
    {
        [SerializeField] private string cameraZoneName;
        [SerializeField] private string spawningPointName;
        [SerializeField] private Mall.NextRoomsSceneController nextRoomsSceneController;
        [SerializeField] private NextRooms.Scene.DENextRoomSection section;

        private void OnTriggerEnter(Collider collider)
        {
            if (collider.CompareTag("MallPlayer"))
            {
                // Re-entering while this camera is active does nothing, so no repeated switch or
                // save happens.
                if (!CameraZoneManager.Instance.IsCameraActive(cameraZoneName))
                {
                    CameraZoneManager.Instance.SwitchActiveCamera(cameraZoneName);

                    if (!spawningPointName.IsNullOrWhitespace())
                    {
                        // Requires nextRoomsSceneController to be assigned whenever
                        // spawningPointName is set.
                        var navData = new Progress.SaveData.NextRooms.DENextRoomsNavigationData(
                            nextRoomsSceneController.GetNextRoomsScene(), section, cameraZoneName, spawningPointName);

                        Progress.SaveData.NextRoomsPersistenceRepository.Instance.UpdateNavigationData(navData);
                    }

                    if (section != NextRooms.Scene.DENextRoomSection.None)
                    {
                        Progress.SaveData.NextRoomsPersistenceRepository.Instance.AddVisitedSection(section);
                    }
                }
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (collider.CompareTag("MallPlayer"))
            {
                if (CameraZoneManager.Instance.IsCameraActive(cameraZoneName))
                {
                    CameraZoneManager.Instance.GoToPreviousCamera(false);
                }
                else
                {
                    // Another camera is active, so the active view is left alone and only the last
                    // stack entry is removed.
                    CameraZoneManager.Instance.RemoveLastCameraFromStack();
                }
            }
        }
    }
}
