/*
 * Moves the player character from keyboard or gamepad input each time MovementUpdate is called,
 * which PlayerMovementController does once per frame. Input is read only while manual movement is
 * enabled. HandleMovement then either steers tank-style relative to the character or moves
 * relative to the flattened view of the active Cinemachine camera. The active camera comes from
 * CameraZoneManager at Start and from camera-switch events afterwards; a switch can also freeze
 * movement until the input changes. Scripted helpers teleport, rotate smoothly or walk to a point,
 * and the walk keeps manual movement off while it runs.
 */
using System;
using Cinemachine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DEInput;
using Event;
using Event.NextRooms;
using Program.Mall;
using Program.NextRooms.CameraZones;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Utils;

namespace Program.NextRooms.Player
{
    public class PlayerKeyMovementController : MonoBehaviour, IDESubscriber<DEMallEvent>
    {
        #region Animation
        /// <summary>
        /// Hashed once. The animator's Speed float is the only animation parameter this class
        /// writes, and GetCurrentAnimationSpeed reads it back.
        /// </summary>
        private static readonly int WalkAnimation = Animator.StringToHash("Speed");
        #endregion
        [Header("Animation Settings")]
        [SerializeField] private CharacterController characterController;
        [SerializeField] private Transform headTransform;

        #region Move Vars
        [Header("Body Movement")]
        [SerializeField] public float movementSpeed;
        [SerializeField] public float sprintingSpeed = 4f;
        [SerializeField] private Animator animator;
        [SerializeField] private LayerMask groundLayer;
        [SerializeField] public bool shouldRoundMovementDirection;
        [SerializeField] public bool changeCameraMovementUntilInputChanges;
        [SerializeField] public bool isTankControls;
        /// <summary>
        /// When set, a camera switch stops the character until the input differs from the last
        /// direction it moved with.
        /// </summary>
        [SerializeField] public bool killInputOnZoneChange;
        [SerializeField] public float tankControlsRotationSpeed;
        [SerializeField] public float standardControlsRotationSpeed;
        [SerializeField] public float rotationSpeed = 5f;

        private Vector2 moveInput;
        private bool isMoving;
        private bool isSprinting;
        private ICinemachineCamera currentMovementCamera;
        private Vector2 currentMovement;
        /// <summary>
        /// Set on a camera switch when killInputOnZoneChange is on; HandleMovement clears it once
        /// the input differs from currentMovement.
        /// </summary>
        private bool waitForNoInputToResumeMoving;
        #endregion

        #region Camera
        private ICinemachineCamera activeCamera;
        #endregion
        
        #region Controls
        private bool isTestControls = false;
        private PlayerControls mallControls;

        public Transform HeadTransform => headTransform;
        public bool IsMovementEnabled { get; private set; }
        #endregion
        
        public IMallUIListener MallUIListener;

        #region Awake Functions   
        private void Awake()
        {
            
            // Without an InputController, a private PlayerControls is created and enabled.
            // isTestControls records that this component owns it, so OnDisable disables only that
            // instance and never the shared controls.
            if (!InputController.Instance)
            {              
                isTestControls = true;
                mallControls = new PlayerControls();
                mallControls.Enable();
            }
            else
            {
                mallControls = InputController.Instance.PlayerControls;
            }

            // Stays subscribed for camera-switch events for the object's whole life; OnDestroy
            // removes the subscription.
            DEMallObserver.Instance.AddSubscriber(this, true);
        }

        private void OnDestroy()
        {
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        private void OnDisable()
        {
            if (isTestControls)
            {
                mallControls.Disable();
            }
        }

        private void Start()
        {
            activeCamera = CameraZoneManager.Instance.GetActiveCinemachineCamera();
        }
        #endregion

        #region MovementLoops

        public void MovementUpdate()
        {
            // While disabled, input is zeroed and HandleMovement is skipped, so the animator keeps
            // the Speed it last received; DisablePlayerManualMovement is what resets it to 0.
            if (IsMovementEnabled)
            {
                moveInput = mallControls.MallPlayer.PlayerMovement.ReadValue<Vector2>();
            }
            else
            {
                moveInput = Vector2.zero;
            }

            if (IsMovementEnabled)
            {
                HandleMovement();
            }
        }

        public void EnablePlayerManualMovement()
        {
            IsMovementEnabled = true;
        }

        public void DisablePlayerManualMovement()
        {
            IsMovementEnabled = false;
            moveInput = Vector2.zero;
            if (animator)
            {
                animator.SetFloat(WalkAnimation, 0);
            }
        }

        #endregion

        #region Teleport
        /// <summary>
        /// The CharacterController is switched off around the write because, while enabled, it
        /// keeps its own position and can undo a direct transform change.
        /// </summary>
        public void TeleportTo(Transform newTransform)
        {
            characterController.enabled = false;
            transform.position = newTransform.position;
            transform.rotation = newTransform.rotation;
            characterController.enabled = true;
        }
        #endregion

        #region Rotation

        public async UniTask RotateToActiveCameraSmooth()
        {
            // Tied to this object's destruction, so the awaiting caller gets a cancellation
            // instead of the loop running on a destroyed object.
            var ct = this.GetCancellationTokenOnDestroy();

            Vector3 directionToCamera = (activeCamera.VirtualCameraGameObject.transform.position - transform.position);
            directionToCamera.y = 0; // Flatten the direction to the horizontal plane
            Quaternion targetRotation = Quaternion.LookRotation(directionToCamera);

            // Each frame Slerp covers a fraction deltaTime * rotationSpeed of the remaining angle,
            // so the turn slows as it closes in; at 60 fps and speed 5 that is about 8% per frame.
            // The loop stops within 0.1 degrees and snaps to the exact target.
            while (Quaternion.Angle(transform.rotation, targetRotation) > 0.1f)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
                await UniTask.Yield(ct);
            }

            transform.rotation = targetRotation; // Ensure exact final rotation
        }
        
        public async UniTask RotateTowardsQuaternionSmooth(Quaternion rotation, float speed = 5f, float epsilon = 0.1f)
        {
            var ct = this.GetCancellationTokenOnDestroy();
            while (Quaternion.Angle(transform.rotation, rotation) > epsilon)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * speed);
                await UniTask.Yield(ct);
            }

            transform.rotation = rotation;
        }
        #endregion
        
        #region GetAnimationInfo
        public float GetCurrentAnimationSpeed()
        {
            return animator.GetFloat(WalkAnimation);
        }
        #endregion

        #region Custom Animations

        public System.Collections.IEnumerator MoveToLocation(Vector3 location, bool reEnableMovement = true,float customSpeed = -1)
        {
            // Only horizontal position counts: the target's height is dropped, and the distance
            // check uses the character's x and z, stopping within 0.2 units.
            location.y = 0;
            // this && transform uses Unity's destroyed-object check, so the coroutine stops if the
            // character is destroyed mid-walk.
            while (this && transform && Vector3.Distance(new Vector3(transform.position.x, 0, transform.position.z), location) > 0.2f)
            {
                DisablePlayerManualMovement();
                Vector3 direction = location - transform.position;
                direction.y = 0;
                Vector3 moveDirection = direction.normalized;
                if (moveDirection != Vector3.zero)
                {
                    Quaternion lookRotation = Quaternion.LookRotation(moveDirection);
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, standardControlsRotationSpeed * Time.deltaTime);
                }

                animator.SetFloat(WalkAnimation, moveDirection.magnitude);
                // A positive customSpeed overrides the normal choice; the default -1 falls back to
                // sprint or walk speed.
                var currentSpeed = customSpeed > 0 ? customSpeed : isSprinting ? sprintingSpeed : movementSpeed;
                characterController.Move(moveDirection * (currentSpeed * Time.deltaTime));
                yield return null;
            }

            if (!this) yield break;
            animator.SetFloat(WalkAnimation, 0);

            // With reEnableMovement false, manual movement stays off and the caller must enable it
            // again.
            if (reEnableMovement)
            {
                EnablePlayerManualMovement();
            }
        }
        #endregion

        #region Movement

        private void HandleMovement()
        {
            // Ensure activeCamera is not null
            if (activeCamera == null)
            {
                return;
            }
            
            // Any change from the last stored direction, releasing included, lifts the freeze set
            // by a camera switch. currentMovement is stored only by the camera-relative branch
            // below.
            if (moveInput != currentMovement)
            {
                waitForNoInputToResumeMoving = false;
            }
            
            // Example: holding forward through a switch leaves moveInput equal to currentMovement,
            // so the character stands idle until the input is released or changed.
            if (waitForNoInputToResumeMoving)
            {
                animator.SetFloat(WalkAnimation, 0f);
                return;
            }

            if (isTankControls)
            {
                // Tank mode: horizontal input turns the character about its own axis in degrees
                // per second, and vertical input drives it along its facing.
                transform.Rotate(0, moveInput.x * tankControlsRotationSpeed * Time.deltaTime, 0);
                Vector3 tankMoveDirection = transform.forward * moveInput.y;
                float currentSpeed = isSprinting ? sprintingSpeed : movementSpeed;
                characterController.Move(tankMoveDirection * (currentSpeed * Time.deltaTime));
            }
            else
            {
                ICinemachineCamera currentCamera = activeCamera;
                if (changeCameraMovementUntilInputChanges)
                {
                    // Example: holding (0,1) across a camera switch keeps the character moving
                    // along the old camera's forward, because currentMovementCamera is reused
                    // while the input is non-zero and unchanged. Changing to (1,1) or releasing
                    // falls back to activeCamera.
                    isMoving = moveInput != Vector2.zero;
                    if (isMoving && currentMovementCamera != null && moveInput == currentMovement)
                    {
                        currentCamera = currentMovementCamera;
                    }
                }

                currentMovement = moveInput;

                Transform cameraTransform = currentCamera.VirtualCameraGameObject.transform;
                Vector3 camForward = cameraTransform.forward;
                Vector3 camRight = cameraTransform.right;

                // The camera axes are flattened and renormalized so a tilted camera does not slow
                // the movement or lift it off the ground.
                camForward.y = 0;
                camRight.y = 0;
                camForward.Normalize();
                camRight.Normalize();

                // With a camera looking along world +Z, input (1,0) gives (1,0,0) and input (0,1)
                // gives (0,0,1).
                var moveDirection = camForward * moveInput.y + camRight * moveInput.x;

                // Input giving a vector of 0.1 or less counts as no movement and sets Speed to 0.
                if (moveDirection.magnitude > 0.1f)
                {
                    if (shouldRoundMovementDirection)
                    {
                        moveDirection = RoundDirectionToNearestWhole(moveDirection);
                    }

                    MallUIListener?.UpdateDebugMovementX(moveDirection.x);
                    MallUIListener?.UpdateDebugMovementZ(moveDirection.z);
                    Vector3 moveDirectionApplied = moveDirection;
                    moveDirectionApplied.y = 0;
                    Quaternion lookRotation = Quaternion.LookRotation(moveDirectionApplied);
                    this.transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * standardControlsRotationSpeed);
                    // Speed gets the unnormalized magnitude, so half-tilted input animates at 0.5
                    // while the move itself is normalized to full speed.
                    animator.SetFloat(WalkAnimation, moveDirection.magnitude);
                    float currentSpeed = isSprinting ? sprintingSpeed : movementSpeed;
                    moveDirection.y = 0;
                    moveDirection.Normalize();
                    characterController.Move(moveDirection * (currentSpeed * Time.deltaTime));
                    currentMovementCamera = currentCamera;
                }
                else
                {
                    animator.SetFloat(WalkAnimation, 0f);
                }
            }
        }

        /// <summary>
        /// Snaps a direction to the closest of eight compass directions on the XZ plane by largest
        /// dot product. For (0.9,0,0.3), normalized to about (0.949,0,0.316), east scores 0.949 and
        /// north-east 0.894, so east wins. Ties keep the earlier entry because the comparison is
        /// strict.
        /// </summary>
        private Vector3 RoundDirectionToNearestWhole(Vector3 direction)
        {
            direction.Normalize();
            Vector3[] directions = {
                new Vector3(1, 0, 0), new Vector3(0, 0, 1),
                new Vector3(-1, 0, 0), new Vector3(0, 0, -1),
                new Vector3(1, 0, 1), new Vector3(-1, 0, 1),
                new Vector3(1, 0, -1), new Vector3(-1, 0, -1)
            };

            Vector3 closestDirection = Vector3.zero;
            float maxDotProduct = float.MinValue;

            foreach (var dir in directions)
            {
                Vector3 normalizedDir = dir.normalized;
                float dotProduct = Vector3.Dot(direction, normalizedDir);
                if (dotProduct > maxDotProduct)
                {
                    maxDotProduct = dotProduct;
                    closestDirection = normalizedDir;
                }
            }

            return closestDirection;
        }
        #endregion

        private void OnDrawGizmos()
        {
        }

        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            // We only care about camera switches yet...
            if (mallEvent.Type != MallEventType.CameraSwitch) return;

            // The freeze applies only to camera-switch events; the new camera is taken either way.
            if (killInputOnZoneChange)
            {
                waitForNoInputToResumeMoving = true;
            }
            

            activeCamera = mallEvent.ActiveCamera;
        }
    }
}
