/*
 * Casts a ray from the centre of an image viewer's picture into the 3D scene shown in the Mall
 * window's raw image, and reports discoverable objects it hits as start, stay and exit collision
 * events. Update samples on a short timer, but only while the viewer window is focused above the
 * Mall window; otherwise it closes any open collision. The current object and its collider form
 * the only collision state, and every event carries the image path with the object's id.
 * Setup3DCollisions must supply the image rect before any sampling happens. Window-open and
 * scene-load events refresh the render camera and raw image references.
 */
using Cinemachine;
using Event;
using Event.Tower;
using Program;
using Program.NextRooms.CameraZones;
using Program.Tower.Navigation;
using UnityEngine;
using UnityEngine.UI;
using Camera = UnityEngine.Camera;
using Object = System.Object;
using Event.NextRooms;
using Program.Mall;

namespace Windows
{
    public class ImageViewer3DColliderController : MonoBehaviour, IDESubscriber<DEWindowEvent>, IDESubscriber<DEMallEvent>
    {
        /// <summary>
        /// Maximum raycast distance in world units, measured from the render camera.
        /// </summary>
        private readonly float rayLength = 5f;
        private readonly float samplingRate = 0.01f; // 10ms
        /// <summary>
        /// Accumulates Time.deltaTime and is reset to zero on each sample, so any overshoot is
        /// dropped; at 60 fps a frame adds about 0.0167, which passes the 0.01 threshold, so every
        /// frame samples.
        /// </summary>
        private float timeElapsed;

        /// <summary>
        /// Null until Setup3DCollisions runs, and Update does nothing while it is null.
        /// </summary>
        private RectTransform imageRectTransform;
        private string imageFilePath;

        private Camera mainCamera;
        /// <summary>
        /// Camera whose render fills the raw image, and the source of the viewport rays; Awake and
        /// the event handlers only overwrite it when they find a camera.
        /// </summary>
        public Camera RenderCamera { private get; set; }
        private LayerMask discoverableLayerMask;
        /// <summary>
        /// The Mall window's main raw image; screen points are mapped into its rect to get viewport
        /// coordinates for RenderCamera.
        /// </summary>
        private RectTransform rawImageRect;

        // windowing
        private WindowController imageViewerController;
        private WindowController mallWindowController;

        /// <summary>
        /// A non-null value means a Start event has been sent and an Exit is still owed; it is
        /// always set and cleared together with current3dDiscoveredCollider.
        /// </summary>
        private ImageViewer3DDiscoverableObject current3dDiscoveredObject;
        private Collider current3dDiscoveredCollider;

        private void Awake()
        {
            // Only colliders on this named layer can be hit by the raycast.
            discoverableLayerMask = LayerMask.GetMask("Water");
            timeElapsed = 0.0f;

            // If CameraZoneManager has no instance, the null-conditional gives null and
            // RenderCamera keeps its previous value.
            Camera renderCamera = CameraZoneManager.Instance?.GetCinemachineBrainBaseCamera();
            if (renderCamera)
            {
                RenderCamera = renderCamera;
            }

            // Used for every UI screen conversion, both for the image rect and for the raw image
            // rect.
            mainCamera = Camera.main;
            // Each result is dereferenced without a check, so the Mall window, its
            // NextRoomWindowController and its main raw image must all exist when Awake runs.
            mallWindowController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            NextRoomWindowController mallApp = mallWindowController.GetComponent<NextRoomWindowController>();
            rawImageRect = mallApp.GetMainRawImage().GetComponent<RectTransform>();

            // Looks for the WindowController on this GameObject; without one,
            // IsImageViewerOnTopOfNextRooms returns false and no hits are processed.
            TryGetComponent(out imageViewerController);
        }

        /// <summary>
        /// The path is read when each event is sent, so calling this again during a collision makes
        /// the later Stay or Exit report the new path.
        /// </summary>
        public void Setup3DCollisions(string imageFilePath, RectTransform imageRectTransform)
        {
            this.imageRectTransform = imageRectTransform;
            this.imageFilePath = imageFilePath;
        }

        private void OnEnable()
        {
            DEWindowObserver.Instance.AddSubscriber(this);
            DEMallObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DEWindowObserver.Instance.DeleteSubscriber(this);
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        private void Update()
        {
            // Any missing reference halts sampling, and the timer does not advance while it does.
            if (!RenderCamera || !imageRectTransform || !rawImageRect)
            {
                return;
            }

            timeElapsed += Time.deltaTime;
            if (timeElapsed >= samplingRate)
            {
                timeElapsed = 0f;

                // When the viewer falls behind the Mall window, listeners get an Exit so that no
                // collision is left open.
                if (IsImageViewerOnTopOfNextRooms())
                {
                    Process3DCollisions();
                }
                else
                {
                    if (current3dDiscoveredObject)
                    {
                        DEImage3DColliderEvent.Sender.SendExit3DCollision(imageFilePath, current3dDiscoveredObject.GetImageViewerCollisionId(), current3dDiscoveredCollider);
                        current3dDiscoveredObject = null;
                        current3dDiscoveredCollider = null;
                    }
                }
            }
        }

        private bool IsImageViewerOnTopOfNextRooms()
        {
            if (!imageViewerController || !mallWindowController)
            {
                return false;
            }

            // Equal focus indices count as not on top; only a strictly greater index for the
            // viewer passes.
            return imageViewerController.GetWindowFocusIndex() > mallWindowController.GetWindowFocusIndex();
        }

        /// <summary>
        /// Works as a small state machine: hitting the same discoverable object sends Stay, and
        /// hitting a different one sends Exit for the old object and then Start for the new one. A
        /// hit without the component, a miss, or an image centre outside the raw image each send
        /// Exit only if something is current.
        /// </summary>
        private void Process3DCollisions()
        {
            Rect imageRect = GetImageScreenRect();
            Vector2 rayCenter = imageRect.center;
            if (TryGetRayFromScreenPoint(rayCenter, out Ray ray))
            {
                if (Physics.Raycast(ray, out RaycastHit raycastHit, rayLength, discoverableLayerMask))
                {
                    // Only the GameObject that owns the hit collider is checked for the component,
                    // not its parents.
                    if (raycastHit.collider &&
                        raycastHit.collider.gameObject.TryGetComponent(out ImageViewer3DDiscoverableObject newDiscoveredObject))
                    {
                        // Compares component instances, so a different collider on the same object
                        // still sends Stay, and it passes the stored collider, not the new one.
                        if (current3dDiscoveredObject && newDiscoveredObject == current3dDiscoveredObject)
                        {
                            DEImage3DColliderEvent.Sender.SendStay3DCollision(imageFilePath, current3dDiscoveredObject.GetImageViewerCollisionId(), current3dDiscoveredCollider);
                        }
                        else
                        {
                            // Exit is sent before the fields are overwritten, so listeners see the
                            // old collision end before the new one starts.
                            if (current3dDiscoveredObject)
                            {
                                DEImage3DColliderEvent.Sender.SendExit3DCollision(imageFilePath, current3dDiscoveredObject.GetImageViewerCollisionId(), current3dDiscoveredCollider);
                            }

                            current3dDiscoveredObject = newDiscoveredObject;
                            current3dDiscoveredCollider = raycastHit.collider;
                            DEImage3DColliderEvent.Sender.SendStart3DCollision(imageFilePath, current3dDiscoveredObject.GetImageViewerCollisionId(), current3dDiscoveredCollider);
                        }
                    }
                    else if (current3dDiscoveredObject)
                    {
                        DEImage3DColliderEvent.Sender.SendExit3DCollision(imageFilePath, current3dDiscoveredObject.GetImageViewerCollisionId(), current3dDiscoveredCollider);
                        current3dDiscoveredObject = null;
                        current3dDiscoveredCollider = null;
                    }
                }
                else
                {
                    if (current3dDiscoveredObject)
                    {
                        DEImage3DColliderEvent.Sender.SendExit3DCollision(imageFilePath, current3dDiscoveredObject.GetImageViewerCollisionId(), current3dDiscoveredCollider);
                        current3dDiscoveredObject = null;
                        current3dDiscoveredCollider = null;
                    }
                }
            }
            else
            {
                if (current3dDiscoveredObject)
                {
                    DEImage3DColliderEvent.Sender.SendExit3DCollision(imageFilePath, current3dDiscoveredObject.GetImageViewerCollisionId(), current3dDiscoveredCollider);
                    current3dDiscoveredObject = null;
                    current3dDiscoveredCollider = null;
                }
            }
        }

        /// <summary>
        /// Converts the screen point to local coordinates in the raw image, normalizes them to 0..1
        /// across its rect, and casts a viewport ray from RenderCamera; for a rect with xMin -200
        /// and width 400, a local x of 100 gives (100 + 200) / 400 = 0.75.
        /// </summary>
        private bool TryGetRayFromScreenPoint(Vector2 screenPoint, out Ray ray)
        {
            ray = new Ray();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rawImageRect, screenPoint, mainCamera, out Vector2 localPoint);
            Rect rect = rawImageRect.rect;
            Vector2 normalizedCoords = new Vector2((localPoint.x - rect.xMin) / rect.width, (localPoint.y - rect.yMin) / rect.height);

            // The bounds are inclusive, so points exactly on the edge of the raw image still
            // produce a ray.
            if (normalizedCoords.x < 0 || normalizedCoords.x > 1 || normalizedCoords.y < 0 || normalizedCoords.y > 1)
            {
                return false; // is outside the raw image
            }

            ray = RenderCamera.ViewportPointToRay(normalizedCoords);
            return true;
        }

        /// <summary>
        /// GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
        /// bottom-right, so corners 0 and 2 give the origin and the far corner of the image in
        /// screen pixels.
        /// </summary>
        private Rect GetImageScreenRect()
        {
            Vector3[] worldCorners = new Vector3[4];
            imageRectTransform.GetWorldCorners(worldCorners);
            Vector3 screenCorner0 = mainCamera.WorldToScreenPoint(worldCorners[0]);
            Vector3 screenCorner2 = mainCamera.WorldToScreenPoint(worldCorners[2]);
            return new Rect(screenCorner0.x, screenCorner0.y, screenCorner2.x - screenCorner0.x, screenCorner2.y - screenCorner0.y);
        }

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            // Refreshes the same references Awake collects, so sampling follows the Mall window
            // each time it opens.
            if (windowEvent.WindowEventType == DEWindowEventType.WindowOpen && windowEvent.SoftwareType == DESoftwareType.Mall)
            {
                Camera renderCamera = CameraZoneManager.Instance?.GetCinemachineBrainBaseCamera();
                if (renderCamera)
                {
                    RenderCamera = renderCamera;
                }

                mallWindowController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
                NextRoomWindowController mallApp = mallWindowController.GetComponent<NextRoomWindowController>();
                rawImageRect = mallApp.GetMainRawImage().GetComponent<RectTransform>();
            }
        }

        public void ReceiveMessage(DEMallEvent nextRoomsEvent)
        {
            // Every other Mall event is ignored; only a finished scene load refreshes the render
            // camera.
            if (nextRoomsEvent.Type != MallEventType.FinishLoadingScene)
            {
                return;
            }

            Camera renderCamera = CameraZoneManager.Instance?.GetCinemachineBrainBaseCamera();
            if (renderCamera)
            {
                RenderCamera = renderCamera;
            }
        }
    }
}
