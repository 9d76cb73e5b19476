/*
 * Keeps a registry of named camera zones and switches which Cinemachine camera is live by
 * rewriting priorities. The registry is held twice, as a list and as a dictionary keyed by name. A
 * single static Instance is shared with the other controllers. Each switch does these steps in
 * order: it sets the brain's default blend, pushes the outgoing zone onto a history stack, raises
 * the deactivate and activate UnityEvents, toggles the Player layer on the output camera, and
 * broadcasts a camera-switch event before priorities change. The sandbox handlers and Update drive
 * follow and orbit cameras from input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using Cinemachine;
using Event.NextRooms;
using Event;

namespace Program.NextRooms.CameraZones
{
    /// <summary>
    /// One named zone. cameraType selects which of the two camera fields is used. The remaining
    /// fields apply when the zone becomes active: the blend into it, the transition effect, Player
    /// visibility, and the activation and deactivation events.
    /// </summary>
    [Serializable]
    public class CameraZoneConfig
    {
        public string cameraName;
        public CinemachineCameraType cameraType;
        public CinemachineVirtualCamera cinemachineCamera;
        public CinemachineFreeLook cinemachineFreeLook;
        public CinemachineBlendDefinition blendDefinition;
        public CameraZoneEffect cameraZoneEffect;
        public bool showPlayerInCamera;

        public UnityEngine.Events.UnityEvent OnActivateEvent;
        public UnityEngine.Events.UnityEvent OnDeactivateEvent;
    }

    public class CameraZoneManager : MonoBehaviour
    {
        [Header("Camera Zone Manager Settings")]
        [SerializeField] 
        private CinemachineBrain cinemachineBrain;
        
        [Header("Camera Zones")] 
        [SerializeField] 
        private List<CameraZoneConfig> camerasZones;

        private ICinemachineCamera activeCamera;
        private string activeCameraId;
        /// <summary>
        /// Name-keyed copy of camerasZones, which AddCameraZone keeps in step with the list.
        /// </summary>
        private Dictionary<string, CameraZoneConfig> camerasZonesDictionary;
        /// <summary>
        /// Zones that were live before each stacked switch, with the most recent on top.
        /// </summary>
        private Stack<CameraZoneConfig> camerasZonesStack;

        private const bool ShowCameraManagerLogs = true;
        
        public static CameraZoneManager Instance { get; private set; }

        private void Awake()
        {
            // The first manager to wake becomes Instance; any later one destroys its own
            // GameObject.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
            
            // ToDictionary throws ArgumentException if two zones share a cameraName, so names must
            // be unique.
            camerasZonesDictionary = camerasZones.ToDictionary(z => z.cameraName, z => z);
            camerasZonesStack = new Stack<CameraZoneConfig>();
            
            // The start camera is the zone with the highest Priority, read from whichever
            // component is assigned. Ties go to the earlier entry because OrderByDescending is
            // stable, so priorities 5, 10, 10 pick the second zone. First throws on an empty list.
            var initialCamera = camerasZones.OrderByDescending(cameraZone => cameraZone.cinemachineCamera ? cameraZone.cinemachineCamera.Priority : cameraZone.cinemachineFreeLook.Priority).First();
            activeCamera = initialCamera.cameraType switch
            {
                CinemachineCameraType.Virtual => initialCamera.cinemachineCamera,
                CinemachineCameraType.FreeLook => initialCamera.cinemachineFreeLook,
                _ => throw new ArgumentOutOfRangeException()
            };
            activeCameraId = initialCamera.cameraName;
        }
        
        [Header("Camera Priorities")]
        [SerializeField]
        private int activeCameraPriority = 10;
        
        [SerializeField]
        private int nonActiveCameraPriority = 1;
        
        // Start is called before the first frame update
        void Start()
        {
            // Without a scene InputController it creates and enables its own controls and flags
            // isTestControls, so OnDisable disables only controls this component created.
            if (!DEInput.InputController.Instance)
            {
                isTestControls = true;
                mallCameraControls = new PlayerControls();
                mallCameraControls.Enable();
            }
            else
            {
                mallCameraControls = DEInput.InputController.Instance.PlayerControls;
            }
        }

        private void OnDisable()
        {
            if (isTestControls)
            {
                mallCameraControls.Disable();
            }
        }

        public Camera GetCinemachineBrainBaseCamera()
        {
            return cinemachineBrain.OutputCamera;
        }
        
        public ICinemachineCamera GetActiveCinemachineCamera()
        {
            return activeCamera;
        }

        public CinemachineBrain GetCinemachineBrain()
        {
            return cinemachineBrain;
        }

        public string GetActiveCameraId()
        {
            return activeCameraId;
        }

        public CameraZoneConfig GetCameraZoneConfigFromCamera(ICinemachineCamera cinemachineCamera) {
            // Matches by reference against the component the config's type selects; a camera of
            // the other type never matches, and an unregistered camera yields null.
            return camerasZones.FirstOrDefault(cameraZoneConfig => cameraZoneConfig.cameraType switch
            {
                CinemachineCameraType.Virtual => cinemachineCamera is CinemachineVirtualCamera
                                                 && cameraZoneConfig.cinemachineCamera == (cinemachineCamera as CinemachineVirtualCamera),
                CinemachineCameraType.FreeLook => cinemachineCamera is CinemachineFreeLook
                                                  && cameraZoneConfig.cinemachineFreeLook == (cinemachineCamera as CinemachineFreeLook),
                _ => throw new ArgumentOutOfRangeException()
            });
        }

        public void AddCameraZone(CameraZoneConfig cameraZoneConfig)
        {
            // An existing name is replaced: the dictionary entry is overwritten and the new config
            // moves to the end of the list. The live camera is not switched.
            if (camerasZonesDictionary.ContainsKey(cameraZoneConfig.cameraName))
            {
                camerasZonesDictionary[cameraZoneConfig.cameraName] = cameraZoneConfig;
                camerasZones.RemoveAll(cameraZone => cameraZone.cameraName == cameraZoneConfig.cameraName);
                camerasZones.Add(cameraZoneConfig);
                return;
            }
            
            camerasZones.Add(cameraZoneConfig);
            camerasZonesDictionary.Add(cameraZoneConfig.cameraName, cameraZoneConfig);
        }

        /// <summary>
        /// Public switches always push the outgoing zone onto the stack; an unknown name only logs
        /// an error.
        /// </summary>
        public void SwitchActiveCamera(string cameraName)
        {
            if (!camerasZonesDictionary.ContainsKey(cameraName))
            {
                Debug.LogError($"No camera found with the name {cameraName}");
                return;
            }
            
            SwitchActiveCamera(camerasZonesDictionary[cameraName], true);
        }

        /// <summary>
        /// A null or whitespace value means nothing is pending (checked with the Sirenix.Utilities
        /// string extension).
        /// </summary>
        private string potentialNewCamera;
        
        // This is to store a new camera that a CameraTrigger will transition to
        public void CachePotentialNewCamera(string cameraName)
        {
            potentialNewCamera = cameraName;
        }

        public bool HasPotentialNewCamera()
        {
            return !potentialNewCamera.IsNullOrWhitespace();
        }

        public void SwitchToCachedCamera()
        {
            if (!potentialNewCamera.IsNullOrWhitespace())
            {
                SwitchActiveCamera(potentialNewCamera);
                // Cleared after use so the same name is not applied twice and
                // HasPotentialNewCamera turns false.
                potentialNewCamera = null;
            }
            else
            {
                Debug.LogWarning("No Potential New Camera was found");
            }
        }

        private void SwitchActiveCamera(CameraZoneConfig cameraZoneConfig, bool shouldAddToCameraStack = true,
            bool usePreviousCameraBlending = false)
        {
            // Going back from B to A with this flag reuses B's blend, so the return mirrors the
            // transition that entered B.
            if (usePreviousCameraBlending && activeCamera != null)
            {
                var previousCameraZoneConfig = GetCameraZoneConfigFromCamera(activeCamera);
                cinemachineBrain.m_DefaultBlend = previousCameraZoneConfig.blendDefinition;
            }
            else
            {
                cinemachineBrain.m_DefaultBlend = cameraZoneConfig.blendDefinition;
            }
            
            // Only zones found in the registry are pushed; switching to the already-active camera
            // pushes it as well.
            if (shouldAddToCameraStack && activeCamera != null)
            {
                var previousCameraZoneConfig = GetCameraZoneConfigFromCamera(activeCamera);
                if (previousCameraZoneConfig != null)
                {
                    camerasZonesStack.Push(previousCameraZoneConfig);
                }
            }

            if (activeCamera != null)
            {
                // This lookup must run before activeCamera is overwritten below, since afterwards
                // the outgoing zone can no longer be found.
                var previousCameraZoneConfig = GetCameraZoneConfigFromCamera(activeCamera);
                previousCameraZoneConfig?.OnDeactivateEvent?.Invoke();
            }
                
            activeCamera = cameraZoneConfig.cameraType switch
            {
                CinemachineCameraType.Virtual => cameraZoneConfig.cinemachineCamera,
                CinemachineCameraType.FreeLook => cameraZoneConfig.cinemachineFreeLook,
                _ => throw new ArgumentOutOfRangeException()
            };
            activeCameraId = cameraZoneConfig.cameraName;
            
            Debug.Log($"[CameraZoneManager]: Switching to camera {cameraZoneConfig.cameraName}");

            // If Player were layer 8, the mask is 256. OR sets that bit so the output camera
            // renders the player, and AND with its complement clears it.
            var playerMask = 1 << LayerMask.NameToLayer("Player");
            var strictCamera = GetCinemachineBrainBaseCamera();
            if (cameraZoneConfig.showPlayerInCamera)
            {
                strictCamera.cullingMask |= playerMask;
            }
            else
            {
                strictCamera.cullingMask &= ~playerMask;  
            }
            
            cameraZoneConfig.OnActivateEvent?.Invoke();
            
            // activeCamera is already updated here, so subscribers such as the colour lens
            // controller read the new camera when they handle this event.
            DEMallEvent.Sender.SendCameraSwitchEvent(activeCamera, cinemachineBrain);

            // An exception inside the loop is only logged, and it stops the loop, so zones after
            // the failing one keep their old priorities.
            try
            {
                foreach (var cameraZone in camerasZones)
                {
                    switch (cameraZone.cameraType)
                    {
                        case CinemachineCameraType.Virtual:
                            cameraZone.cinemachineCamera.Priority =
                                cameraZone.cameraName == cameraZoneConfig.cameraName
                                    ? activeCameraPriority
                                    : nonActiveCameraPriority;
                            break;
                        case CinemachineCameraType.FreeLook:
                            cameraZone.cinemachineFreeLook.Priority =
                                cameraZone.cameraName == cameraZoneConfig.cameraName
                                    ? activeCameraPriority
                                    : nonActiveCameraPriority;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message ?? "");
            }
        }

        /// <summary>
        /// Pops without pushing, so repeated calls walk back through the history; an empty stack
        /// returns null and switches nothing.
        /// </summary>
        public CameraZoneConfig GoToPreviousCamera(bool usePreviousCameraBlending = false)
        {
            if (camerasZonesStack.Count == 0)
            {
                return null;
            }

            var previousCameraZoneConfig = camerasZonesStack.Pop();
            SwitchActiveCamera(previousCameraZoneConfig, false, usePreviousCameraBlending);
            return previousCameraZoneConfig;
        }

        public bool IsCameraActive(string cameraZoneName)
        {
            if (!camerasZonesDictionary.TryGetValue(cameraZoneName, out var cameraZoneConfig))
            {
                return false;
            }

            // Any type other than FreeLook is compared as a virtual camera; an unknown name
            // returns false.
            return cameraZoneConfig.cameraType == CinemachineCameraType.FreeLook
                ? cameraZoneConfig.cinemachineFreeLook == (activeCamera as CinemachineFreeLook)
                : cameraZoneConfig.cinemachineCamera == (activeCamera as CinemachineVirtualCamera);
        }
        
        public CameraZoneConfig RemoveLastCameraFromStack()
        {
            if (camerasZonesStack.Count <= 0)
            {
                return null;
            }

            // Drops the top entry without switching, so the next GoToPreviousCamera goes past it.
            return camerasZonesStack.Pop();
        }

        private bool isTestControls;
        private PlayerControls mallCameraControls;
        [Header("Sandbox Settings")] 
        [SerializeField] 
        private string playerFollowCameraId;
        
        [SerializeField] 
        private string playerOrbitCameraId;

        private bool enableOrbit;
        private bool enableThirdPersonRotation;

        public float smoothTime = 0.08f;

        private GameObject playerReference;
        
        /// <summary>
        /// currentVelocity is SmoothDamp's running state and must persist between frames for the
        /// smoothing to work.
        /// </summary>
        private Vector2 lookInput, currentVelocity;
        private Vector2 rawLookInput;

        private void UseFollowCamera(InputAction.CallbackContext obj)
        {
            SwitchActiveCamera(playerFollowCameraId);
            enableThirdPersonRotation = true;
            enableOrbit = false;
        }

        private void UseOrbitCamera(InputAction.CallbackContext obj)
        {
            SwitchActiveCamera(playerOrbitCameraId);
            enableOrbit = true;
            enableThirdPersonRotation = false;
        }

        private void ResetTestCameras(InputAction.CallbackContext obj)
        {
            var cameraZoneConfig = GoToPreviousCamera();
            // Keeps popping until a zone that is neither sandbox camera is live or the stack is
            // empty; each pop is a full switch with its events.
            while (cameraZoneConfig != null && (cameraZoneConfig.cameraName == playerFollowCameraId || cameraZoneConfig.cameraName == playerOrbitCameraId))
            {
                cameraZoneConfig = GoToPreviousCamera();
            }

            enableOrbit = false;
            enableThirdPersonRotation = false;
        }

        private void Update()
        {
            if (enableThirdPersonRotation)
            {
                // Each frame, turns the live camera to the player's forward direction, keeping
                // world up.
                activeCamera.VirtualCameraGameObject.transform.rotation = Quaternion.LookRotation(playerReference.transform.forward, Vector3.up);
            }
            else if (enableOrbit)
            {
                var freeLook = activeCamera as CinemachineFreeLook;
                if (freeLook == null)
                {
                    return;
                }

                // lookInput eases toward rawLookInput over roughly smoothTime, which is 0.08 s.
                lookInput = Vector2.SmoothDamp(lookInput, rawLookInput, ref currentVelocity, smoothTime);
                    
                // X gets an unscaled per-second term and later one scaled by m_MaxSpeed. Y first
                // drops by 0.01 per input unit, so a y of 10 lowers it by 0.1; it is then clamped
                // to 0..1 before its speed-scaled term is added.
                freeLook.m_XAxis.Value += lookInput.x * Time.deltaTime;
                freeLook.m_YAxis.Value -= lookInput.y * 0.01f;
                freeLook.m_YAxis.Value = Mathf.Clamp01(freeLook.m_YAxis.Value);
                
                freeLook.m_XAxis.Value += lookInput.x * Time.deltaTime * freeLook.m_XAxis.m_MaxSpeed;
                freeLook.m_YAxis.Value += lookInput.y * Time.deltaTime * freeLook.m_YAxis.m_MaxSpeed;
            }
        }
    }
}
