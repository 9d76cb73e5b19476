/*
 * Moves the maze player as a first-person character on a CharacterController. Awake wires up input
 * handlers only when the save data says the player is locked in the maze; these handlers just
 * store values and flags. Update applies forward/back motion, stepped turns and clamped head look,
 * and each is gated by a flag that starts off and is toggled by other scripts through the public
 * setters. The coroutines MoveForward, RotateCharacter and ChangeGravity drive the same state for
 * scripted sequences, and ChangeGravity rolls the player 180 degrees between two fixed heights.
 */
using System.Collections;
using System.Collections.Generic;
using Audio;
using DEInput;
using DG.Tweening;
using OS._3D.Player;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace OS.ScreenSaver.Maze.Player
{
    public class MazePlayerMovementController : MonoBehaviour
    {
        [Header("Body Movement")]
        [SerializeField] float movementSpeed;
        [SerializeField] float sprintingSpeed;
        [SerializeField] float mazeStepInterval;
        [Header("Face Movement")]
        [SerializeField] public Transform headTransform;
        [SerializeField] float rotationYSpeed = 5f;
        [SerializeField] float rotationZSpeed = 1f;
        [SerializeField] float rotationAngles = 90f;
        [SerializeField] float maxYAngle = 30f;
        [SerializeField] float maxXAngle = 30f;
        [SerializeField] float sensitivity = 100f;
        [SerializeField] bool invertedXAxis;
        [SerializeField] bool invertedYAxis;
        [SerializeField]  Camera playerCamera;
        [SerializeField] Cinemachine.CinemachineVirtualCamera virtualCamera;
        [Header("Gravity Inversion References")]
        [SerializeField] MazePlayerController playerStateController;
        [SerializeField] float gravityInversionDuration = 0.5f;
        [SerializeField] float gravityInvertedYPos = 5.6f;
        [SerializeField] float defaultYPos = 4.04f;
        private CharacterController characterController;
        private Vector2 moveInput;
        private Vector2 lookInput;
        /// <summary>
        /// Yaw and roll the body eases toward. Turns add or subtract rotationAngles, and
        /// ChangeGravity adds 180 to the roll.
        /// </summary>
        private float targetYRotation;
        private float targetZRotation;
        /// <summary>
        /// Accumulated camera pitch and yaw relative to the body, clamped to maxYAngle and
        /// maxXAngle.
        /// </summary>
        private float yHeadRotation;
        private float xHeadRotation;
        private Vector3 moveDirection;
        /// <summary>
        /// Turn requests latched by input or by RotateCharacter and consumed by HandleRotation once
        /// no turn is running.
        /// </summary>
        private bool rotateLeft;
        private bool rotateRight;
        private bool isFlipping;
        private bool isRotating;
        /// <summary>
        /// Sign multipliers for the look axes, derived in Awake from the inverted flags.
        /// </summary>
        private float invertedX; 
        private float invertedY;
        private bool canMoveManually;
        private bool canRotate;
        private bool canLookAround;
        private bool isMoving;
        private bool isSprinting;
        private bool isGravityInverted;
        /// <summary>
        /// Handle of the running footstep loop, or null when there is none; kept so that only one
        /// loop runs at a time.
        /// </summary>
        private Coroutine footstepCoroutine;
        /// <summary>
        /// Set when the body nears the halfway point of a turn and cleared when the turn ends;
        /// exposed through IsPlayerHalfwayThroughRotating.
        /// </summary>
        private bool isPastHalfwayRotation;
        /// <summary>
        /// Angular tolerance in degrees for the halfway and finished checks in HandleRotation. A
        /// large value such as the default 15 ends a turn before the easing reaches the target.
        /// </summary>
        private float rotationEpsilon = 15f;
        /// <summary>
        /// Read once in Awake. It decides whether input is bound and whether finishing a turn while
        /// standing still plays a step.
        /// </summary>
        bool isPlayerLockedInMaze;

        private void Awake()
        {
            PlayerControls inputs = InputController.Instance.PlayerControls;

            isPlayerLockedInMaze = NextRoomsPersistenceRepository.Instance.IsPlayerLockedInScreenSaverMaze();

            // Outside the locked-in state no input is bound, so only the coroutines and setters
            // can move the player.
            if (isPlayerLockedInMaze)
            {
                inputs.Gameplay.MazeMovement.performed += ctx => { moveInput = ctx.ReadValue<Vector2>();};
                inputs.Gameplay.MazeRotation.performed += OnMazeRotationPerformed;
                inputs.Gameplay.MouseMove.performed += OnLook;
                inputs.Gameplay.MazeRun.performed += SprintEnabled;
            }

            // A false invertedXAxis gives -1, which combined with the subtraction in
            // HandleHeadRotation makes positive mouse X increase yaw. A false invertedYAxis gives
            // 1, so moving the mouse up lowers pitch, which in Unity tilts the camera upward.
            invertedX = invertedXAxis ? 1 : -1;
            invertedY = invertedYAxis ? -1 : 1;

            // All three gates start closed, and other scripts open them through the Set methods.
            canMoveManually = false;
            canRotate = false;
            canLookAround = false;
        }
        private void SprintEnabled(InputAction.CallbackContext obj)
        {
            // Each performed press toggles sprint on or off; it does not need to be held.
            isSprinting = !isSprinting;
        }
        private void OnMazeRotationPerformed(InputAction.CallbackContext context)
        {
            float input = context.ReadValue<float>();

            // Presses made during a turn are dropped, not queued.
            if (isRotating) { return; }

            if (input > 0)
            {
                rotateRight = true;
            }
            else if (input < 0)
            {
                rotateLeft = true;
            }
        }

        public void OnLook(InputAction.CallbackContext context)
        {
            // Any phase other than Performed, such as Canceled, resets the look delta to zero.
            lookInput = context.phase == InputActionPhase.Performed
                ? context.ReadValue<Vector2>() : Vector2.zero;
        }

        private void Start()
        {
            // characterController is assigned only here, so MoveForward and HandleMovement need
            // Start to have run first.
            characterController = GetComponent<CharacterController>();
        }

        private void OnEnable()
        {
            InitializeCharacter();
        }

        private void InitializeCharacter()
        {
            // Re-reading the current yaw and roll on every enable stops HandleRotation from easing
            // back to a stale target.
            targetYRotation = transform.eulerAngles.y;
            targetZRotation = transform.eulerAngles.z;
        }

        private void Update()
        {
            if (canMoveManually)
            {
                HandleMovement();
            }
            else
            {
                StopFootsteps();
            }

            if (canRotate)
            {
                HandleRotation();
            }

            if (canLookAround)
            {
                HandleHeadRotation();
            }
        }

        public void SetPlayerCanMove(bool canMove)
        {
            canMoveManually = canMove;
        }

        public void SetPlayerRotationEpsilon(float epsilon)
        {
            rotationEpsilon = epsilon;
        }
        public void SetPlayerCanRotate(bool canRotate)
        {
            this.canRotate = canRotate;
        }

        public void SetPlayerCanLookAround(bool canLookAround)
        {
            this.canLookAround = canLookAround;
        }

        public bool IsPlayerHalfwayThroughRotating()
        {
            return isPastHalfwayRotation;
        }

        public bool IsPlayerRotating()
        {
            return isRotating;
        }

        /// <summary>
        /// Scripted walk along the body's forward axis until the straight-line distance from the
        /// start reaches units. customMovementSpeed is used only when overrideMovementSpeed is
        /// true. It ignores moveInput, plays no footsteps, and ends only once the controller has
        /// actually travelled that far.
        /// </summary>
        public IEnumerator MoveForward(float units, bool overrideMovementSpeed = false, float customMovementSpeed = 0)
        {
            Vector3 startPosition = transform.position;
            float distanceMoved = 0f;
            
            float speed = overrideMovementSpeed ? customMovementSpeed : movementSpeed;

            while (distanceMoved < units)
            {
                Vector2 adjustedMoveInput = new Vector2(1, 0);
                // Keeps the previous y component of moveDirection and replaces only x and z, so
                // the direction of travel never changes vertical motion.
                float storedYAxisForwardMovement = moveDirection.y;

                moveDirection = transform.TransformDirection(Vector3.forward) * adjustedMoveInput.x + transform.TransformDirection(Vector3.right) * adjustedMoveInput.y;
                moveDirection.y = storedYAxisForwardMovement;
                // Speed is in units per second; e.g. speed 2 at 60 fps moves about 0.033 units per
                // frame.
                Vector3 adjustedDirection = moveDirection * (Time.deltaTime * speed);
                characterController.Move(adjustedDirection);

                // Distance is measured in 3D, so vertical displacement also counts toward units.
                distanceMoved = Vector3.Distance(transform.position, startPosition);

                yield return null;
            }
        }

        /// <summary>
        /// Rolls the body and camera 180 degrees about their forward axes over
        /// gravityInversionDuration while moving the body to the other fixed height. All three
        /// control gates are closed during the flip and reopened afterwards, whatever they were
        /// before.
        /// </summary>
        public IEnumerator ChangeGravity()
        {
            SetPlayerCanLookAround(false);
            SetPlayerCanMove(false);
            SetPlayerCanRotate(false);
            
            // The sound is chosen from the state before the flip, so the reversed event plays when
            // returning to normal gravity.
            AudioController.PlayWallpaper3DOneshot(isGravityInverted ? FMODEvents.Instance.nr_flipDodecaedroReversed : FMODEvents.Instance.nr_flipDodecaedro, transform);

            Quaternion startCameraRotation = playerCamera.transform.rotation;
            // Multiplying on the right rolls the camera about its own local z axis.
            Quaternion endCameraRotation = startCameraRotation * Quaternion.Euler(0f, 0f, 180f);

            Quaternion startPlayerRotation = transform.rotation;
            Quaternion endPlayerRotation = startPlayerRotation * Quaternion.Euler(0f, 0f, 180f);

            Vector3 startPlayerPos = transform.position;

            // Only y changes. Flipping into inverted gravity targets gravityInvertedYPos (default
            // 5.6), and flipping back targets defaultYPos (default 4.04).
            Vector3 endPlayerPos = new Vector3(startPlayerPos.x, isGravityInverted ? defaultYPos : gravityInvertedYPos, startPlayerPos.z);

            float elapsed = 0f;
            
            while (elapsed < gravityInversionDuration)
            {
                // t is elapsed divided by duration; e.g. with 0.5 s and 0.25 s elapsed, all three
                // interpolations are halfway.
                playerCamera.transform.rotation = Quaternion.Slerp(startCameraRotation, endCameraRotation, elapsed / gravityInversionDuration);

                transform.rotation = Quaternion.Slerp(startPlayerRotation, endPlayerRotation, elapsed / gravityInversionDuration);

                transform.position = Vector3.Lerp(startPlayerPos, endPlayerPos, elapsed / gravityInversionDuration);
                
                elapsed += Time.deltaTime;
                yield return null;
            }
            
            // Snapping to the end values finishes the flip, because the loop exits while t is
            // still below 1.
            playerCamera.transform.rotation = endCameraRotation;
            transform.rotation = endPlayerRotation;
            transform.position = endPlayerPos;
            
            // The roll target moves by the same 180 degrees so HandleRotation keeps the new roll
            // instead of easing back.
            targetZRotation += 180;
            isGravityInverted = !isGravityInverted;
            playerStateController.SetGravityInverted(isGravityInverted);

            SetPlayerCanLookAround(true);
            SetPlayerCanMove(true);
            SetPlayerCanRotate(true);
        }
        
        /// <summary>
        /// Scripted turn: latches a direction, then calls HandleRotation every frame until the yaw
        /// is within 0.1 degrees of the target. If a turn is already running, the latched request
        /// is applied by a later HandleRotation call once that turn ends, and the loop then waits
        /// for the new target.
        /// </summary>
        public IEnumerator RotateCharacter(bool rotateToTheRight)
        {
            if (rotateToTheRight)
            {
                rotateRight = true;
            }
            else
            {
                rotateLeft = true;
            }
        
            HandleRotation();
        
            float currentYRotation = transform.eulerAngles.y;
            
            // Much tighter than rotationEpsilon, so this coroutine keeps easing the body after
            // HandleRotation has already cleared isRotating.
            double manualRotationEpsilon = 0.1;
        
            // DeltaAngle handles wraparound; e.g. a yaw of 270 and a target of -90 count as 0
            // apart.
            while(Mathf.Abs(Mathf.DeltaAngle(currentYRotation, targetYRotation)) > manualRotationEpsilon)
            {
                HandleRotation();
                currentYRotation =  transform.eulerAngles.y;
                yield return null;
            }
        }

        private void HandleMovement()
        {
            // Only the stick's vertical axis is used, as forward/back along the body; the sideways
            // component is always zero, so there is no strafing.
            Vector2 adjustedMoveInput = new Vector2( moveInput.y, 0 );

            // Standing still stops the footstep loop and records isMoving as false, which
            // HandleRotation reads to play one step at the end of a turn.
            if (adjustedMoveInput == Vector2.zero)
            {
                isMoving = false;
                StopFootsteps();
                return;
            }
            
            isMoving = true;

            float storedYAxisForwardMovement = moveDirection.y;
            moveDirection = transform.TransformDirection(Vector3.forward) * adjustedMoveInput.x + transform.TransformDirection(Vector3.right) * adjustedMoveInput.y;
            moveDirection.y = storedYAxisForwardMovement;

            float currentSpeed = isSprinting ? sprintingSpeed : movementSpeed;

            characterController.Move(moveDirection * ( Time.deltaTime * currentSpeed ) );

            // A loop starts only if none is running, so holding movement does not stack loops.
            if (footstepCoroutine == null)
            {
                footstepCoroutine = StartCoroutine(TriggerFootstepEvent());
            }
        }

        /// <summary>
        /// Plays one step at once, then one every mazeStepInterval seconds until StopFootsteps
        /// stops it. The sound is chosen again on each step, so a gravity flip changes it mid-walk.
        /// </summary>
        private IEnumerator TriggerFootstepEvent()
        {
            while (true)
            {
                if (isGravityInverted)
                {
                    AudioController.PlayWallpaper3DOneshot(FMODEvents.Instance.mazeStep, transform);
                }
                else
                {
                    AudioController.PlayWallpaper3DOneshot(FMODEvents.Instance.nr_mazeGrassSteps, transform);

                }
                
                yield return new WaitForSeconds(mazeStepInterval);
            }
        }
        
        /// <summary>
        /// Clearing the handle lets HandleMovement start a new loop the next time the player moves.
        /// </summary>
        private void StopFootsteps()
        {
            if (footstepCoroutine != null)
            {
                StopCoroutine(footstepCoroutine);
                footstepCoroutine = null;
            }
        }

        /// <summary>
        /// Zeroes the accumulated look and any pending input, and removes camera pitch and yaw
        /// while keeping the camera's current local roll.
        /// </summary>
        public void ResetHeadRotation()
        {
            yHeadRotation = 0f;
            xHeadRotation = 0f;
            lookInput = Vector2.zero;

            float storedZRotation = playerCamera.transform.localRotation.eulerAngles.z;
            playerCamera.transform.localRotation = Quaternion.Euler(0f, 0f, storedZRotation);
        }

        private void HandleHeadRotation()
        {
            // Head look is skipped in any frame where a turn request is still pending.
            if (rotateLeft || rotateRight || isFlipping)
            {
                return;
            }

            // lookInput is a per-event delta scaled by sensitivity and deltaTime; e.g. a delta of
            // 4 with sensitivity 100 at 60 fps adds about 6.7 degrees.
            float xRotation = lookInput.x * sensitivity * Time.deltaTime;
            float yRotation = lookInput.y * sensitivity * Time.deltaTime;

            yHeadRotation -= yRotation * invertedY;
            // Pitch is clamped to ±maxYAngle and yaw to ±maxXAngle, both 30 degrees by default.
            yHeadRotation = Mathf.Clamp(yHeadRotation, -maxYAngle, maxYAngle);

            xHeadRotation -= xRotation * invertedX;
            xHeadRotation = Mathf.Clamp(xHeadRotation, -maxXAngle, maxXAngle);

            playerCamera.transform.localRotation = Quaternion.Euler(yHeadRotation, xHeadRotation, playerCamera.transform.localRotation.z);

            // Cleared so each mouse event is applied in only one frame and not repeated while no
            // new events arrive.
            lookInput = Vector2.zero;
        }

        /// <summary>
        /// Starts a turn when a request is latched and none is running, then eases yaw and roll
        /// toward their targets on each call. It flags the halfway point and ends the turn once yaw
        /// is within rotationEpsilon of the target.
        /// </summary>
        private void HandleRotation()
        {
            if (rotateLeft && !isRotating)
            {
                // With gravity inverted the body is upside down, so the sign is swapped to keep
                // left and right matching the view; e.g. from target 0, turning left gives -90
                // normally and 90 when inverted.
                targetYRotation = isGravityInverted ? targetYRotation + rotationAngles : targetYRotation - rotationAngles;
                rotateLeft = false;
                isRotating = true;

                // Starting a turn also resets head look, so the camera faces straight along the
                // body.
                yHeadRotation = 0f;
                xHeadRotation = 0f;
                
                playerCamera.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }

            if (rotateRight && !isRotating)
            {
                targetYRotation = isGravityInverted ? targetYRotation - rotationAngles : targetYRotation + rotationAngles;
                rotateRight = false;
                isRotating = true;

                yHeadRotation = 0f;
                xHeadRotation = 0f;
                
                playerCamera.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }

            float currentYRotation = transform.eulerAngles.y;
            // Each call moves a fraction of the remaining angle, e.g. 5 × 1/60 ≈ 0.083 of it, so
            // the turn slows as it nears the target.
            float newYRotation = Mathf.LerpAngle(currentYRotation, targetYRotation, Time.deltaTime * rotationYSpeed);

            float currentZRotation = transform.eulerAngles.z;
            float newZRotation = Mathf.LerpAngle(currentZRotation, targetZRotation, Time.deltaTime * rotationZSpeed);

            // Pitch is carried over unchanged; only yaw and roll are eased.
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x, newYRotation, newZRotation);

            // The halfway angle is measured from the current angle, so its distance is half of
            // what remains. The check therefore passes once less than twice rotationEpsilon
            // remains, e.g. under 30 degrees with the default 15.
            float halfwayEpsilonYRotation = Mathf.LerpAngle(currentYRotation, targetYRotation, 0.5f);
            float halfwayEpsilonZRotation = Mathf.LerpAngle(currentZRotation, targetZRotation, 0.5f);

            if ( Mathf.Abs(Mathf.DeltaAngle(currentYRotation, halfwayEpsilonYRotation)) < rotationEpsilon &&
                 Mathf.Abs(Mathf.DeltaAngle(currentZRotation, halfwayEpsilonZRotation)) < rotationEpsilon &&
                 isRotating)
            {
                isPastHalfwayRotation = true;
            }

            // Only yaw decides the end of a turn, and roll is not checked. Easing continues on
            // later calls, and a new turn can start from there.
            if ( Mathf.Abs(Mathf.DeltaAngle(currentYRotation, targetYRotation)) < rotationEpsilon  &&
                 isRotating)
            {
                isRotating = false;
                isPastHalfwayRotation = false;

                // One step sound marks the end of a turn only when the player is standing still
                // and locked in the maze, because while moving the footstep loop is already
                // playing.
                if (!isMoving && isPlayerLockedInMaze)
                {
                    if (isGravityInverted)
                    {
                        AudioController.PlayWallpaper3DOneshot(FMODEvents.Instance.mazeStep, transform);
                    }
                    else
                    {
                        AudioController.PlayWallpaper3DOneshot(FMODEvents.Instance.nr_mazeGrassSteps, transform);
                    }
                }
            }
        }
    }
}
