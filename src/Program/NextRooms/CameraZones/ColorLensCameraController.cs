/*
 * Drives a second camera that renders colour-lens layers from the same viewpoint as the live
 * Cinemachine camera. Each LateUpdate it copies the live camera's final pose. Filter events from
 * the colour lens observer rewrite six layer bits in its culling mask. Camera-switch events from
 * the mall observer set its Player bit to match the active zone. It subscribes to both observers
 * while enabled and gets the zone manager through its static Instance.
 */
using System;
using UnityEngine;
using Cinemachine;
using Event.NextRooms;
using Event;

namespace Program.NextRooms.CameraZones
{
    public class ColorLensCameraController : MonoBehaviour, IDESubscriber<DEMallEvent>, IDESubscriber<DEColorLensEvent>
    {
        [SerializeField] private Camera colorLensCamera;
        /// <summary>
        /// These fields hold layer indices returned by NameToLayer, not bit masks; each use shifts
        /// 1 by the index.
        /// </summary>
        private int RedChannelLayerMask;
        private int BlueChannelLayerMask;
        private int YellowChannelLayerMask;
        private int ExcludeRedLayerMask;
        private int ExcludeBlueLayerMask;
        private int ExcludeYellowLayerMask;

        
        private CameraZoneManager zoneManager;

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable limits messages to the enabled
            // period.
            DEColorLensObserver.Instance.AddSubscriber(this);
            DEMallObserver.Instance.AddSubscriber(this);

            zoneManager = CameraZoneManager.Instance;
            RedChannelLayerMask = LayerMask.NameToLayer("RedMaskImg");
            BlueChannelLayerMask = LayerMask.NameToLayer("BlueMaskImg");
            YellowChannelLayerMask = LayerMask.NameToLayer("YellowMaskImg");
            ExcludeRedLayerMask = LayerMask.NameToLayer("ExcludeRedMask");
            ExcludeBlueLayerMask = LayerMask.NameToLayer("ExcludeBlueMask");
            ExcludeYellowLayerMask = LayerMask.NameToLayer("ExcludeYellowMask");

            // If the manager does not exist yet, the Player bit is left until the next
            // camera-switch event.
            if (zoneManager)
            {
                UpdatePlayerMask();
            }
        }

        private void OnDisable()
        {
            DEColorLensObserver.Instance.DeleteSubscriber(this);
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        private void LateUpdate()
        {
            if (!colorLensCamera)
            {
                return;
            }
            
            if (!zoneManager)
            {
                // Fetched again because the manager may not have existed when OnEnable ran.
                zoneManager = CameraZoneManager.Instance;
            }

            var activeCam = zoneManager.GetActiveCinemachineCamera();
            if (activeCam == null)
            {
                return;
            }

            // Copying the live camera's computed final pose keeps the lens view aligned with the
            // main output camera.
            colorLensCamera.transform.position = activeCam.State.FinalPosition;
            colorLensCamera.transform.rotation = activeCam.State.FinalOrientation;
        }
        
        

        public void ReceiveMessage(DEColorLensEvent colorLensEvent)
        {
            switch (colorLensEvent.ColorLensEventType)
            {
                case ColorLensEventType.UpdatedFilter:
                    // Each filter writes all six colour bits, so the result does not depend on the
                    // previous filter, and other layers such as Player keep their bits. Red, for
                    // example, shows RedMaskImg and hides ExcludeRedMask, while hiding the other
                    // two MaskImg layers and showing their Exclude layers.
                    switch (colorLensEvent.FilterColor)
                    {
                        // With no filter, all three MaskImg layers are hidden and all three
                        // Exclude layers are shown.
                        case ColorLensFilter.None:
                            colorLensCamera.cullingMask &= ~(1 << RedChannelLayerMask);//removed red from the layer mask
                            colorLensCamera.cullingMask &= ~(1 << YellowChannelLayerMask);//removed yellow from the layer mask
                            colorLensCamera.cullingMask &= ~(1 << BlueChannelLayerMask);//removed blue from the layer mask
                            colorLensCamera.cullingMask |= (1 << ExcludeRedLayerMask);
                            colorLensCamera.cullingMask |= (1 << ExcludeBlueLayerMask);
                            colorLensCamera.cullingMask |= (1 << ExcludeYellowLayerMask);
                            break;
                        case ColorLensFilter.Red:
                            colorLensCamera.cullingMask |= (1 << RedChannelLayerMask);
                            colorLensCamera.cullingMask &= ~(1 << YellowChannelLayerMask);
                            colorLensCamera.cullingMask &= ~(1 << BlueChannelLayerMask);
                            colorLensCamera.cullingMask |= (1 << ExcludeBlueLayerMask);
                            colorLensCamera.cullingMask |= (1 << ExcludeYellowLayerMask); 
                            colorLensCamera.cullingMask &= ~(1 << ExcludeRedLayerMask);
                            break;
                        case ColorLensFilter.Blue:
                            colorLensCamera.cullingMask |= (1 << BlueChannelLayerMask);
                            colorLensCamera.cullingMask &= ~(1 << YellowChannelLayerMask);//removed yellow from the layer mask
                            colorLensCamera.cullingMask &= ~(1 << RedChannelLayerMask);//removed red from the layer mask
                            colorLensCamera.cullingMask |= (1 << ExcludeRedLayerMask);
                            colorLensCamera.cullingMask |= (1 << ExcludeYellowLayerMask); 
                            colorLensCamera.cullingMask &= ~(1 << ExcludeBlueLayerMask);
                            break;
                        case ColorLensFilter.Yellow:
                            colorLensCamera.cullingMask |= (1 << YellowChannelLayerMask);

                            colorLensCamera.cullingMask &= ~(1 << BlueChannelLayerMask);//removed blue from the layer mask
                            colorLensCamera.cullingMask &= ~(1 << RedChannelLayerMask);//removed red from the layer mask
                            colorLensCamera.cullingMask |= (1 << ExcludeRedLayerMask);
                            colorLensCamera.cullingMask |= (1 << ExcludeBlueLayerMask);
                            colorLensCamera.cullingMask &= ~(1 << ExcludeYellowLayerMask);
                            break;
                        default:
                            // An unhandled filter value throws; other event types fall through the
                            // outer switch and are ignored.
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
            }
        }

        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            switch (mallEvent.Type)
            {
                case MallEventType.CameraSwitch:
                    // The manager is re-fetched here in case it was missing when this component
                    // was enabled.
                    if (!zoneManager)
                    {
                        zoneManager = CameraZoneManager.Instance;
                    }

                    if (zoneManager)
                    {
                        UpdatePlayerMask();
                    }

                    break;
            }
        }

        private void UpdatePlayerMask()
        {
            var activeCam = zoneManager.GetActiveCinemachineCamera();
            // Uses the zone of the camera the manager already marks live when it sends the switch
            // event, so this camera shows the player exactly when the output camera does.
            var czc = zoneManager.GetCameraZoneConfigFromCamera(activeCam);
            var playerMask = 1 << LayerMask.NameToLayer("Player");		
            if (czc.showPlayerInCamera)
            {
                colorLensCamera.cullingMask |= playerMask; 
            }
            else
            {
                colorLensCamera.cullingMask &= ~playerMask; 
            }
        }
    }
}
