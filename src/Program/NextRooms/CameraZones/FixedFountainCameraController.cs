using UnityEngine;

namespace Program.NextRooms.CameraZones
{
    /// <summary>
    /// Camera that stays at its placed position and only turns to follow the player. The field of
    /// view widens as the player moves away from the fountain, measured in the horizontal plane.
    /// </summary>
    public class FixedFountainCameraController : MonoBehaviour
    {
        [Header("Movement Settings")] [SerializeField]
        private Transform player;
        [SerializeField] private float rotationSpeed = 2f;
        [SerializeField] private float downwardAngle = 15f;
        
        [Header("Zoom Settings")]
        [SerializeField] private float minFOV = 40f;
        [SerializeField] private float maxFOV = 70f;
        [SerializeField] private float minDistance = 2f;
        [SerializeField] private float maxDistance = 12f;
        [SerializeField] private float zoomSpeed = 3f;
        
        [Header("Fountain Reference")]
        [SerializeField] private Transform fountainCenter;

        private Cinemachine.CinemachineVirtualCamera vcam;
        private Vector3 fixedPosition;
        private Camera cameraComponent;

        private void Awake()
        {
            // The FOV written by the zoom goes to this camera (Camera.main by default), not to the
            // virtual camera's lens.
            if (cameraComponent == null)
            {
                cameraComponent = Camera.main;
            }

            if (vcam == null)
            {
                vcam = GetComponent<Cinemachine.CinemachineVirtualCamera>();
            }

            // Without an assigned player, the virtual camera's LookAt target is used.
            if (player == null && vcam != null && vcam.LookAt != null)
            {
                player = vcam.LookAt;
            }
            
            // Create fountain center at ground level if not assigned
            if (fountainCenter == null)
            {
                // The generated center is placed under this camera at y = 0. Only its x and z
                // matter, since the zoom flattens both positions.
                GameObject centerObj = new GameObject("FountainCenter");
                fountainCenter = centerObj.transform;
                fountainCenter.position = transform.position;
                fountainCenter.position = new Vector3(fountainCenter.position.x, 0, fountainCenter.position.z);
            }

            // Captured once. HandleRotation writes it back every frame, so any other movement of
            // this transform is undone.
            fixedPosition = transform.position;

            // Initialize with player looking
            Quaternion lookRotation = Quaternion.LookRotation((player.position - transform.position).normalized);
            // Multiplying on the right pitches in local space. Positive values tilt further down
            // than the direct line to the player.
            lookRotation *= Quaternion.Euler(downwardAngle, 0, 0);
            transform.rotation = lookRotation;
        }

        /// <summary>
        /// Runs after Update so the camera aims at the player's final position for this frame.
        /// </summary>
        private void LateUpdate()
        {
            HandleRotation();
        }

        private void HandleRotation()
        {
            // Keep fixed horizontal position
            transform.position = fixedPosition;

            if (player != null)
            {
                // Calculate look rotation towards player
                Quaternion lookRotation = Quaternion.LookRotation((player.position - transform.position).normalized);

                // Add optional downward angle to keep player centered vertically
                lookRotation *= Quaternion.Euler(downwardAngle, 0, 0);

                transform.rotation = lookRotation;
                
                // Calculate zoom based on player distance from fountain
                HandleDistanceBasedZoom();
            }
        }
        
        
        private void HandleDistanceBasedZoom()
        {
            // With no camera or center, rotation still runs and only the zoom is skipped.
            if (fountainCenter == null || cameraComponent == null)
            {
                return;
            }
            
            // Get positions on same horizontal plane
            Vector3 playerPos2D = new Vector3(player.position.x, 0, player.position.z);
            Vector3 fountainPos2D = new Vector3(fountainCenter.position.x, 0, fountainCenter.position.z);
            

            // Calculate distance between player and fountain (based on center positions)
            float currentDistance = Vector3.Distance(playerPos2D, fountainPos2D);
            
            // Map distance to 0-1 range (0 = close, 1 = far)
            // When player is close to fountain (small distance), we want narrow FOV (zoomed in)
            // When player is far from fountain (large distance), we want wide FOV (zoomed out)
            float distanceNormalized = Mathf.Clamp01((currentDistance - minDistance) / (maxDistance - minDistance));

            // Interpolate FOV between minFOV (when close) and maxFOV (when far)
            float targetFOV = Mathf.Lerp(minFOV, maxFOV, distanceNormalized);

            // Smoothly transition to target FOV using camera's current FOV
            float newFOV = Mathf.Lerp(cameraComponent.fieldOfView, targetFOV, zoomSpeed * Time.deltaTime);
            cameraComponent.fieldOfView = newFOV;
        }

        // Find fountain if not assigned in Inspector
        private void FindFountainAutomatically()
        {
            GameObject fountainObj = GameObject.Find("Fountain");
            if (fountainObj != null)
            {
                fountainCenter = fountainObj.transform;
            }
        }
        
        
        
        private void OnDrawGizmosSelected()
        {
            if (fountainCenter != null)
            {
                // Visualize the fountain center
                Gizmos.color = Color.green;
                // The green and red spheres mark where the FOV reaches minFOV and maxFOV.
                Gizmos.DrawWireSphere(fountainCenter.position, minDistance);

                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(fountainCenter.position, maxDistance);

                // Mark the fountain center itself
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireCube(fountainCenter.position, Vector3.one * 0.5f);
            }
        }

        private void OnDrawGizmos()
        {
            // Draw direction gizmos for easier debugging
            Debug.DrawRay(transform.forward, transform.forward * 10, Color.blue);
            Debug.DrawRay(transform.right, transform.right * 10, Color.yellow);
        }
    }
}
