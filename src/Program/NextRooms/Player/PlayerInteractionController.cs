/*
 * Finds which interactable the player is aimed at and starts interactions on the Interact input. A
 * coroutine samples a sphere around interactionOrigin every interactableCheckSampleRate seconds
 * while checking is active, picks the nearest collider whose interactable passes a facing test for
 * its type, highlights it and shows the interaction UI. AttemptInteraction, bound to the input
 * action in Awake, disables manual movement and calls InteractAction on that target. It stays
 * blocked until OnInteractionDismissed is called and for DISMISS_COOLDOWN seconds after. Checking
 * starts off and begins only after ActivateCheckForInteractions.
 */
using System.Collections;
using Program.Mall;
using UnityEngine;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;

namespace Program.NextRooms.Player
{
    public class PlayerInteractionController : MonoBehaviour
    {
        [SerializeField] private float interactableCheckRadius = 5f;
        [SerializeField] private float interactableCheckSampleRate = 0.05f;
        [SerializeField] private float directionalInteractableAngleTreshold = 45f;
        [SerializeField] private float omnidirectionalInteractableAngleTreshold = 30f;
        [SerializeField] private Transform interactionOrigin;
        [SerializeField] private Animator animator;

        private static readonly int Interact = Animator.StringToHash("Interact");
        private static readonly int Pickup = Animator.StringToHash("PickupItem");

        private bool isTestControls = false;
        private bool checkForInteractions = false;
        private PlayerControls mallControls;
        private INextRoomsInteractable currentNextRoomsInteractable;
        public IMallUIListener MallUIListener;
        public PlayerMovementController playerMovementController;

        /// <summary>
        /// Fixed buffer for the overlap query: with more than 20 colliders in range, only 20 are
        /// returned and the rest are not considered.
        /// </summary>
        private readonly Collider[] interactableCheckColliderResults = new Collider[20];
        private bool isCurrentlyInteracting = false;
        private float interactableLostTime = 0f;
        private float lastDismissTime = 0f;
        /// <summary>
        /// Compared against Time.time, so with lastDismissTime at 10.0 an input at 10.2 is ignored
        /// and one at 10.3 is accepted.
        /// </summary>
        private const float DISMISS_COOLDOWN = 0.3f; // Prevent interaction for 0.3 seconds after dismissing

        private void Awake()
        {
            // Without a shared input controller this component creates and enables its own
            // controls, and only those are disabled in OnDisable.
            if (DEInput.InputController.Instance == null)
            {
                this.isTestControls = true;
                this.mallControls = new PlayerControls();
                this.mallControls.Enable();
            }
            else
            {
                this.mallControls = DEInput.InputController.Instance.PlayerControls;
            }

            // Unsubscribed in OnDestroy; the shared controls outlive this component.
            this.mallControls.MallPlayer.Interact.performed += AttemptInteraction;
        }

        private void Start()
        {
            // The coroutine runs for the component's lifetime but idles each frame until checking
            // is activated.
            StartCoroutine(CheckForInteractableObjects());
        }

        private void OnDisable()
        {
            if (this.isTestControls)
            {
                this.mallControls.Disable();
            }
        }

        private void OnDestroy()
        {
            currentNextRoomsInteractable = null;
            this.mallControls.MallPlayer.Interact.performed -= AttemptInteraction;
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(interactionOrigin.position, interactableCheckRadius);
            Debug.DrawLine(interactionOrigin.position, interactionOrigin.position + (interactionOrigin.forward * interactableCheckRadius), Color.magenta);
        }

        public void DeactivateCheckForInteractions()
        {
            // The current target keeps its reference while checking is paused; only its highlight
            // is turned off.
            checkForInteractions = false;
            if(currentNextRoomsInteractable!= null)
            currentNextRoomsInteractable?.ToggleInteractionShader(false);
        }

        public void ActivateCheckForInteractions()
        {
            // Clears the target and the interacting flag so the next sample picks a target anew
            // and input is accepted again.
            currentNextRoomsInteractable = null;
            isCurrentlyInteracting = false;
            checkForInteractions = true;
        }

        public INextRoomsInteractable GetCurrentInteractable()
        {
            return currentNextRoomsInteractable;
        }

        private IEnumerator CheckForInteractableObjects()
        {
            while (true)
            {
                if (!checkForInteractions)
                {
                    yield return null;
                    continue;
                }

                var amountOfColliders = Physics.OverlapSphereNonAlloc(interactionOrigin.position, interactableCheckRadius,
                    interactableCheckColliderResults);

                // Sort colliders by distance (closest to furthest)
                System.Array.Sort(interactableCheckColliderResults, 0, amountOfColliders,
                    new DistanceComparer(interactionOrigin.position));

                var foundInteractableInCheck = false;
                for (int i = 0; i < amountOfColliders; i++)
                {
                    var hitCollider = interactableCheckColliderResults[i];
                    if (hitCollider.gameObject.TryGetComponent(out INextRoomsInteractable interactable))
                    {
                        bool isValidCollision;
                        var objectInteractableType = interactable.GetInteractableType();
                        switch (objectInteractableType)
                        {
                            case NextRoomsInteractableType.Directional:
                                // Directional objects use IsFacingTarget with its defaults, not
                                // the angle thresholds set in the Inspector.
                                isValidCollision = IsFacingTarget(interactionOrigin, hitCollider.transform);
                                break;
                            case NextRoomsInteractableType.Omnidirectional:
                                isValidCollision = CheckValidOmnidirectionalCollision(hitCollider);
                                break;
                            default:
                                isValidCollision = false;
                                break;
                        }

                        if (!isValidCollision) continue;
                        
                        foundInteractableInCheck = true;
                        // Still aiming at the current target: it keeps its highlight and the UI is
                        // left as is.
                        if (currentNextRoomsInteractable == interactable) break;

                        // The old highlight is cleared before the enabled check, so a disabled
                        // closer object also removes the previous target through the block below.
                        currentNextRoomsInteractable?.ToggleInteractionShader(false);
                        if (!interactable.IsEnabled)
                        {
                            foundInteractableInCheck = false;
                            break;
                        }
                        currentNextRoomsInteractable = interactable;
                        currentNextRoomsInteractable.ToggleInteractionShader(true);
                        MallUIListener?.EnableInteractionUI();
                        break;
                    }
                }

                // No valid target or a disabled one was found, so the target is dropped and the UI
                // hidden on every such sample.
                if (!foundInteractableInCheck)
                {
                    currentNextRoomsInteractable?.ToggleInteractionShader(false);
                    currentNextRoomsInteractable = null;
                    MallUIListener?.DisableInteractionUI();
                }

                yield return new WaitForSeconds(interactableCheckSampleRate);
            }
        }

        private bool IsFacingTarget(Transform character, Transform target, float threshold = 0.4f, float maxDistance = 5f)
        {
            // With the defaults, a dot of 0.4 accepts targets within about 66 degrees of the
            // flattened forward in either direction.
            Vector3 toTarget = target.position - character.position;

            // Flatten both directions to ignore vertical difference
            toTarget.y = 0;
            // A target straight above or below flattens to a zero vector, which Normalize leaves
            // at zero, giving a dot of 0 and a false result.
            toTarget.Normalize();

            Vector3 forward = character.forward;
            forward.y = 0;
            forward.Normalize();

            float dot = Vector3.Dot(forward, toTarget);
            return dot >= threshold;
        }


        private bool CheckValidDirectionalCollision(Collider hitCollider)
        {
            var closestPoint = hitCollider.ClosestPoint(interactionOrigin.position);
            var directionToCollider = interactionOrigin.position - closestPoint;

            // First requires the collider's own forward to point at the player, with a dot above
            // 0.9, roughly within 26 degrees.
            if (Vector3.Dot(directionToCollider.normalized, hitCollider.transform.forward) <= .9f)
                return false;

            var directionToObject = directionToCollider.normalized;
            // The direction points from the collider to the player, so the dot is negated to
            // measure the angle from the player's forward to the object.
            var angle = Mathf.Acos(Vector3.Dot(interactionOrigin.forward, directionToObject) * -1f) * Mathf.Rad2Deg;
            Debug.DrawLine(interactionOrigin.position, closestPoint, angle <= directionalInteractableAngleTreshold? Color.green : Color.red, 0.1f);
            
            return angle <= directionalInteractableAngleTreshold; //If angle is within range, its true, else, false.
        }

        private bool CheckValidOmnidirectionalCollision(Collider cldr)
        {
            var direction = cldr.transform.position - interactionOrigin.position;
            // Only the target direction is flattened; a pitched interactionOrigin forward lowers
            // the dot and widens the measured angle.
            direction.y = 0; //We force the vector to be horizontal
            var originForward = interactionOrigin.forward;
            direction.Normalize();
            var angle = Mathf.Acos(Vector3.Dot(originForward, direction)) * Mathf.Rad2Deg;
            Debug.DrawLine(interactionOrigin.position, cldr.transform.position, angle <= omnidirectionalInteractableAngleTreshold? Color.green : Color.red);
            
            return angle <= omnidirectionalInteractableAngleTreshold; //If angle is within range, its true, else, false.
        }

        private void AttemptInteraction(InputAction.CallbackContext obj)
        {
            // Prevent interaction if currently interacting or still in cooldown period
            if (isCurrentlyInteracting)
            {
                return;
            }

            if (Time.time - lastDismissTime < DISMISS_COOLDOWN)
            {
                return;
            }

            if (currentNextRoomsInteractable == null)
            {
                return;
            }

            // Check if the interactable still exists (hasn't been destroyed)
            if (currentNextRoomsInteractable is UnityEngine.Object unityObject && !unityObject)
            {
                currentNextRoomsInteractable = null;
                return;
            }

            // Set before InteractAction so a repeated input during the call is ignored; only
            // OnInteractionDismissed clears it.
            isCurrentlyInteracting = true;
            playerMovementController.DisablePlayerManualMovement();
            currentNextRoomsInteractable.InteractAction();
        }

        public void OnInteractionDismissed()
        {
            isCurrentlyInteracting = false;
            // Starts the cooldown window that AttemptInteraction checks.
            lastDismissTime = Time.time;
        }
        
        private class DistanceComparer : System.Collections.Generic.IComparer<Collider>
        {
            private Vector3 origin;
            
            public DistanceComparer(Vector3 origin)
            {
                this.origin = origin;
            }
            
            /// <summary>
            /// Squared distances give the same ordering as real distances without a square root.
            /// </summary>
            public int Compare(Collider a, Collider b)
            {
                float distanceA = (a.transform.position - origin).sqrMagnitude;
                float distanceB = (b.transform.position - origin).sqrMagnitude;
                return distanceA.CompareTo(distanceB);
            }
        }
    }
}
