using Cinemachine;
using Event;
using Event.NextRooms;
using UnityEngine;
using UnityEngine.Serialization;

namespace  Program.NextRooms.CameraZones
{
    /// <summary>
    /// This acts as a way to manage the syncing of an extra camera with the main cinemachine camera.
    /// It listens to toggle events from a manager and syncs the camera view and position to its stack head.
    ///
    /// Intended use is for adding an extra blended image to some more complicated rooms.
    /// Like a color lens and blending.
    /// </summary>
    public class NextRoomCameraSyncController : MonoBehaviour, IDESubscriber<DEMallEvent>
    {
        [FormerlySerializedAs("uICamera")] [SerializeField] private Camera syncCamera;

        private CameraZoneManager zoneManager;


        private void OnEnable()
        {
            DEMallObserver.Instance.AddSubscriber(this, false);
            // Syncs once on enable so the extra camera does not wait for the next LateUpdate or
            // camera-switch message.
            SyncCamera();
        }

        private void OnDisable()
        {
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        private void SyncCamera()
        {
            if (!syncCamera) return;

            // The manager is cached on first use; the singleton may still be missing, so every
            // call checks again.
            if (!zoneManager)
            {
                zoneManager = CameraZoneManager.Instance;
            }

            if (!zoneManager) return;
            ICinemachineCamera vcam = zoneManager.GetActiveCinemachineCamera();
            if (vcam == null) return;

            // Copies the final state, so the extra camera follows blends as well as the active
            // camera.
            syncCamera.transform.position = vcam.State.FinalPosition;
            syncCamera.transform.rotation = vcam.State.FinalOrientation;

            Camera cinemachineBrainCamera = zoneManager.GetCinemachineBrainBaseCamera();
            if (!cinemachineBrainCamera) return;

            // The field of view comes from the brain's camera, not the virtual camera.
            syncCamera.fieldOfView = cinemachineBrainCamera.fieldOfView;
        }
        
        private void LateUpdate()
        {
            SyncCamera();
        }

        //////////////////////////////////////////////////////////////////////////
        // Observer Related

        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            // Only camera-switch events trigger an immediate sync; all others are ignored.
            if (mallEvent.Type != MallEventType.CameraSwitch) return;
            
            SyncCamera();
        }
    }
}
