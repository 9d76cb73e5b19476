/*
 * Handles only the entering side of a zone boundary. When MallPlayer enters and the named camera
 * is not active, it switches to that camera, saves navigation data if a spawn point name is set,
 * and marks the section visited unless it is None; the component does nothing on exit.
 */
using Cinemachine;
using Event;
using Sirenix.Utilities;
using UnityEngine;

namespace Program.NextRooms.CameraZones.ZoneTrigger
{
    /// <summary>
    /// Trigger for a trigger collider located on the INSIDE of a glass wall or interior zone boundary.
    /// </summary>
    public class InnerCameraZoneTrigger : MonoBehaviour
    {
        [SerializeField] private string cameraZoneName;
        [SerializeField] private string spawningPointName;
        [SerializeField] private global::Program.Mall.NextRoomsSceneController nextRoomsSceneController;
        [SerializeField] private NextRooms.Scene.DENextRoomSection section;

        private void OnTriggerEnter(Collider otherCollider)
        {
            if (otherCollider.CompareTag("MallPlayer"))
            {
                // Entering while this camera is already active skips the switch and both saves.
                if (!CameraZoneManager.Instance.IsCameraActive(cameraZoneName))
                {
                    CameraZoneManager.Instance.SwitchActiveCamera(cameraZoneName);

                    // A blank spawn point name skips saving, so nextRoomsSceneController is only
                    // needed when a name is set.
                    if (!spawningPointName.IsNullOrWhitespace())
                    {
                        var navData = new Progress.SaveData.NextRooms.DENextRoomsNavigationData(
                            nextRoomsSceneController.GetNextRoomsScene(), section, cameraZoneName, spawningPointName);
                    
                        Progress.SaveData.NextRoomsPersistenceRepository.Instance.UpdateNavigationData(navData);
                    }

                    // A section of None is never recorded as visited.
                    if (section != NextRooms.Scene.DENextRoomSection.None)
                    {
                        Progress.SaveData.NextRoomsPersistenceRepository.Instance.AddVisitedSection(section);
                    }
                }
            }
        }
    }
}
