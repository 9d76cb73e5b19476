/*
 * Reports each registered discoverable object once, when it sits under the centre of an on-screen
 * lens while a matching colour filter is active. Objects join through RegisterDiscoverable. Each
 * frame Update walks that list and skips objects already found or not matching the current filter.
 * For the rest it casts a ray from the lens centre, mapped through the raw image that shows the
 * render camera's view, into the scene on one physics layer. Colour-lens events set the filter.
 * Window-open and scene-load events refresh the render camera and raw image references, retrying
 * one frame later if the camera is not ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Program.Mall;
using Program.NextRooms.CameraZones;
using UnityEngine;
using Windows;

namespace Program.Colorlens
{
    /// <summary>
    /// Start subscribes to three observers and OnDestroy removes all three, and each event type has
    /// its own ReceiveMessage overload.
    /// </summary>
    public class ColorLensOverlapDetector : MonoBehaviour, IDESubscriber<DEColorLensEvent>, IDESubscriber<DEWindowEvent>, IDESubscriber<DEMallEvent>
    {
        [SerializeField, Range(0f, 1f)]
        private float coverageThreshold = 0.3f;

        [SerializeField]
        private bool showDebugLogs = true;
        
        [Header("Debug Visualization")]
        [SerializeField] private bool showDebugGizmos = true;
        /// <summary>
        /// Maximum distance for both the detection raycast and the debug gizmo ray.
        /// </summary>
        [SerializeField] private float rayLength = 500f;
        /// <summary>
        /// Lens UI element; its world corners are projected through mainCamera to find the lens
        /// rect on screen. Update does nothing while this is unassigned.
        /// </summary>
        [SerializeField] private RectTransform lensRectTransform;
    
        /// <summary>
        /// World camera of the canvas named "WindowCanvas". It converts lens corners to screen
        /// points and screen points into raw image space. It stays null if that object is not
        /// found.
        /// </summary>
        private Camera mainCamera;
        /// <summary>
        /// Camera whose output the raw image shows; every detection ray is cast from it.
        /// </summary>
        private Camera renderCamera;
        private LayerMask discoverableLayerMask;
    
        /// <summary>
        /// Registered objects in registration order, without duplicates.
        /// </summary>
        private List<IColorLensDiscoverable> discoverables = new List<IColorLensDiscoverable>();
        /// <summary>
        /// Objects already reported, so OnDiscoveredByLens fires at most once per object until it
        /// is unregistered.
        /// </summary>
        private HashSet<IColorLensDiscoverable> discoveredObjects = new HashSet<IColorLensDiscoverable>();
        private RectTransform rawImageRect;
        private ColorLensFilter currentFilter = ColorLensFilter.None;

        public Camera RenderCamera
        {
            private get => renderCamera;
            set => renderCamera = value;
        }

        public static ColorLensOverlapDetector Instance { get; private set; }

        private void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
            
            // Detection raycasts only consider colliders on the layer named "Water".
            discoverableLayerMask = LayerMask.GetMask("Water");
            
            // The null-conditional leaves the camera null if CameraZoneManager is missing. The
            // window and mall event handlers obtain it later.
            Camera cinemachineCam = CameraZoneManager.Instance?.GetCinemachineBrainBaseCamera();
            if (cinemachineCam)
            {
                RenderCamera = cinemachineCam;
            }
            
            GameObject canvasObj = GameObject.Find("WindowCanvas"); 
            if (canvasObj)
            {
                Canvas canvas = canvasObj.GetComponent<Canvas>();
                mainCamera = canvas.worldCamera;
            }
            
            // The Mall window's main raw image is the rect that lens screen points are mapped into
            // before becoming viewport coordinates.
            WindowController nextRoomsWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            if (nextRoomsWindow)
            {
                NextRoomWindowController nextRoomController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
                rawImageRect = nextRoomController.GetMainRawImage().GetComponent<RectTransform>();
            }
        }

        private void Start()
        {
            DEColorLensObserver.Instance.AddSubscriber(this, false);
            DEWindowObserver.Instance.AddSubscriber(this, false);
            DEMallObserver.Instance.AddSubscriber(this, false);
        }

        private void OnDestroy()
        {
            DEColorLensObserver.Instance.DeleteSubscriber(this);
            DEWindowObserver.Instance.DeleteSubscriber(this);
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        public void RegisterDiscoverable(IColorLensDiscoverable discoverable)
        {
            // Contains is a linear scan, and registering the same object twice is ignored.
            if (!discoverables.Contains(discoverable))
            {
                discoverables.Add(discoverable);
                if (showDebugLogs)
                {
                    Debug.Log($"[ColorLensOverlapDetector] Registered {discoverable.GetGameObject().name}");
                }
            }
        }

        public void UnregisterDiscoverable(IColorLensDiscoverable discoverable)
        {
            // Removing from both collections means a later re-registration can be discovered
            // again.
            discoverables.Remove(discoverable);
            discoveredObjects.Remove(discoverable);
        }
        private void Update()
        {
            // Detection pauses with no filter, no render camera or no lens rect.
            if (currentFilter == ColorLensFilter.None || !renderCamera || !lensRectTransform)
                return;
            
            // Iterates backwards so RemoveAt on a destroyed entry does not shift indices still to
            // be visited.
            for (int i = discoverables.Count - 1; i >= 0; i--)
            {
                IColorLensDiscoverable discoverable = discoverables[i];
                
                // Unity's overloaded bool check makes a destroyed GameObject test false even while
                // the interface reference is not null.
                if (discoverable == null || !discoverable.GetGameObject())
                {
                    discoverables.RemoveAt(i);
                    discoveredObjects.Remove(discoverable);
                    continue;
                }
                
                if (discoveredObjects.Contains(discoverable))
                    continue;
                
                // The active filter must be one of the object's required filters.
                if (!discoverable.GetRequiredFilters().Contains(currentFilter))
                    continue;
                
                // The object is recorded before its callback runs, so later frames skip it.
                if (IsDiscoverableInLens(discoverable.GetGameObject()))
                {
                    discoveredObjects.Add(discoverable);
                    discoverable.OnDiscoveredByLens();
                    Debug.Log($"[ColorLensOverlapDetector] Discovered {discoverable.GetGameObject().name} with {currentFilter} filter");
                }
            }
        }

        private bool IsDiscoverableInLens(GameObject discoverable)
        {
            // Only the lens centre is tested, not the lens area.
            Rect lensScreenRect = GetLensScreenRect();
            
            Vector2 center = lensScreenRect.center;
            
            if (!TryGetRayFromScreenPoint(center, out Ray ray)) return false;
            
            if (Physics.Raycast(ray, out RaycastHit hit, rayLength, discoverableLayerMask))
            {
                // A hit counts only when the first collider on the layer belongs to this exact
                // GameObject, so a collider in front of it or on a child does not match.
                if (hit.collider != null && discoverable == hit.collider.gameObject) return true;
            }
            return false;
        }
        
        private bool TryGetRayFromScreenPoint(Vector2 screenPoint, out Ray ray)
        {
            ray = new Ray();

            // Converts the screen point into the raw image's local coordinates, using mainCamera
            // as the canvas camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rawImageRect, screenPoint, mainCamera, out Vector2 localPoint);
            
            Rect rectBounds = rawImageRect.rect;

            // Normalises local coordinates to 0–1 across the rect. For example, with xMin -200 and
            // width 400, local x 100 gives (100 + 200) / 400 = 0.75.
            Vector2 normalized = new Vector2(
                (localPoint.x - rectBounds.xMin) / rectBounds.width,
                (localPoint.y - rectBounds.yMin) / rectBounds.height
            );
            
            // A lens centre outside the raw image yields no ray, so nothing is discovered.
            if (normalized.x < 0f || normalized.x > 1f || normalized.y < 0f || normalized.y > 1f) return false;

            Vector2 viewportPoint = new Vector2(normalized.x, normalized.y);
            // Treats the normalised position in the raw image as a viewport point of the render
            // camera.
            ray = renderCamera.ViewportPointToRay(viewportPoint);
            return true;
        }

        private Rect GetLensScreenRect()
        {
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0
            // and 2 are opposite corners.
            Vector3[] corners = new Vector3[4];
            lensRectTransform.GetWorldCorners(corners);

            Vector3 bottomLeft = mainCamera.WorldToScreenPoint(corners[0]);
            Vector3 topRight = mainCamera.WorldToScreenPoint(corners[2]);

            // Width and height come from those two opposite corners in screen pixels.
            float width = topRight.x - bottomLeft.x;
            float height = topRight.y - bottomLeft.y;

            return new Rect(bottomLeft.x, bottomLeft.y, width, height);
        }
        
        private void OnDrawGizmos()
        {
            // Gizmos draw only in play mode and need the same references as Update.
            if (!showDebugGizmos || !Application.isPlaying || !renderCamera || !lensRectTransform) return;
            
            Rect lensScreenRect = GetLensScreenRect();
            Vector2 center = lensScreenRect.center;
            
            // The gizmo ray treats the lens centre directly as a screen point of the render camera
            // and hits any layer.
            Ray ray = renderCamera.ScreenPointToRay(new Vector3(center.x, center.y, 0f));
            
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(ray.origin, 0.1f);
            
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(ray.origin, ray.origin + ray.direction * rayLength);
            
            // Green marks the hit point; red shows its surface normal scaled to 2 units.
            if (Physics.Raycast(ray, out RaycastHit hit, rayLength))
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(hit.point, 0.2f);
                Gizmos.DrawLine(ray.origin, hit.point);
                
                Gizmos.color = Color.red;
                Gizmos.DrawLine(hit.point, hit.point + hit.normal * 2f);
            }
            
            Vector3[] corners = new Vector3[4];
            lensRectTransform.GetWorldCorners(corners);
            
            Gizmos.color = Color.magenta;
            // Magenta spheres sit 10 units along rays through each of the four lens corners.
            for (int i = 0; i < 4; i++)
            {
                Vector3 screenPoint = mainCamera.WorldToScreenPoint(corners[i]);
                Ray sampleRay = renderCamera.ScreenPointToRay(screenPoint);
                Gizmos.DrawSphere(sampleRay.GetPoint(10f), 0.05f);
            }
        }

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            // Only the opening of the Mall window refreshes references.
            if (windowEvent.WindowEventType == DEWindowEventType.WindowOpen && windowEvent.SoftwareType == DESoftwareType.Mall)
            {
                Camera cinemachineCam = CameraZoneManager.Instance?.GetCinemachineBrainBaseCamera();
            
                if (!cinemachineCam)
                {
                    // The camera may not exist yet on the same frame, so references are fetched
                    // again one frame later.
                    StartCoroutine(RefreshReferencesNextFrame());
                    return;
                }
            
                renderCamera = cinemachineCam;

                WindowController nextRoomsWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
                if (nextRoomsWindow)
                {
                    NextRoomWindowController nextRoomController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
                    rawImageRect = nextRoomController.GetMainRawImage().GetComponent<RectTransform>();
                }
            }
        }

        /// <summary>
        /// Only UpdatedFilter events change the filter. Setting it to None halts detection, and
        /// objects already discovered stay recorded across filter changes.
        /// </summary>
        public void ReceiveMessage(DEColorLensEvent colorLensEvent)
        {
            if (colorLensEvent.ColorLensEventType == ColorLensEventType.UpdatedFilter)
            {
                currentFilter = colorLensEvent.FilterColor;
                if (showDebugLogs)
                {
                    Debug.Log($"[ColorLensOverlapDetector] Filter updated to {currentFilter}");
                }
            }
        }

        public void ReceiveMessage(DEMallEvent nextRoomsEvent)
        {
            // Scene loading can replace the camera, so references are refreshed once loading
            // finishes.
            if (nextRoomsEvent.Type != MallEventType.FinishLoadingScene) return;
    
            Camera cinemachineCam = CameraZoneManager.Instance?.GetCinemachineBrainBaseCamera();
            
            if (!cinemachineCam)
            {
                StartCoroutine(RefreshReferencesNextFrame());
                return;
            }
            
            renderCamera = cinemachineCam;

            WindowController nextRoomsWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            if (nextRoomsWindow)
            {
                NextRoomWindowController nextRoomController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
                rawImageRect = nextRoomController.GetMainRawImage().GetComponent<RectTransform>();
            }
        }

        /// <summary>
        /// Waits one frame and does not retry again. If the camera is still missing, the previous
        /// renderCamera is kept.
        /// </summary>
        private IEnumerator RefreshReferencesNextFrame()
        {
            yield return null;
            
            Camera cinemachineCam = CameraZoneManager.Instance?.GetCinemachineBrainBaseCamera();
            if (cinemachineCam) renderCamera = cinemachineCam;

            WindowController nextRoomsWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            if (nextRoomsWindow)
            {
                NextRoomWindowController nextRoomController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
                rawImageRect = nextRoomController.GetMainRawImage().GetComponent<RectTransform>();
            }
        }
    }
}
