/*
 * Moves a ship image so it follows the virtual pointer inside a game area, and tilts it according
 * to how fast the pointer moves sideways. When the pointer leaves the area or the window menu
 * opens, the ship starts a timed warp. Update counts down the warp timers first, then only resets
 * the tilt while controls are off, the window is unfocused or input is not interactive. A warp
 * makes IsInvulnerable true and ends when the pointer comes back or when invulnerabilityTime runs
 * out, after which a cooldown blocks the next warp. PlayCrashAnimation turns controls off and
 * calls its callback after a fixed delay.
 */
using System;
using System.Collections;
using Audio;
using DEInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Windows;
using Event;

namespace Program.Minigames.SlowSpace
{
    public class SpaceshipController : MonoBehaviour
    {
        [SerializeField] private RectTransform spaceshipTransform;
        [SerializeField] private RectTransform collisionRectTransform;
        [SerializeField] private WindowController windowControllerRef;
        [SerializeField] private RectTransform gameAreaRectTransform;
        [SerializeField] private Image spaceshipImage;
        
        [SerializeField] private float maxTiltAngle = 30f;
        [SerializeField] private float tiltSpeed = 5f;
        [SerializeField] private float tiltSensitivity = 0.5f;
       
        [SerializeField] private float invulnerabilityTime = 1f;
        /// <summary>
        /// This is the time after a warp ends during which StartWarp does nothing. It is not
        /// serialized and is set only here.
        /// </summary>
        private float warpCooldown = 0.5f;

        private bool isSpaceshipControlsEnabled;
        [SerializeField] public bool isInvincible;
        private InputController _inputController;
        private Camera _mainCamera;
        private PointerEventData _virtualMousePosition;
        private static readonly int IsWarping = Animator.StringToHash("IsWarping");
        private static readonly int HasCrashed = Animator.StringToHash("HasCrashed");
        private Vector2 localGameAreaPosition;
        private Animator _spaceShipAnimator;
        private Vector2 _previousMousePosition;
        private float _currentTiltAngle;
        private float _targetTiltAngle;
        
        private bool _isWarping;
        private float _warpTimer;
        private float _warpCooldownTimer;
        /// <summary>
        /// Edge flag: an exit starts a warp only on the first frame outside the area, and EndWarp
        /// is called only on the first frame back inside.
        /// </summary>
        private bool _wasOutsideLastFrame;
        
        private void Awake()
        {
            TryGetComponent(out _spaceShipAnimator);

            _inputController = InputController.Instance;
            // The camera comes from the canvas named WindowCanvas. If that canvas is not found
            // here, EnableSpaceshipControls tries the lookup again.
            var canvasGameObject = GameObject.Find("WindowCanvas");
            if (!canvasGameObject)
            {
                Debug.LogWarning("SpaceshipController: no desktop canvas found");
                return;
            }
            var canvas = canvasGameObject.GetComponent<Canvas>();
            _mainCamera = canvas.worldCamera;
        }
        
        private void Update()
        {
            // This runs before the early returns, so the warp and cooldown keep counting down
            // while controls are off or the window is unfocused.
            UpdateWarpTimer();
            
            if (!isSpaceshipControlsEnabled || !windowControllerRef.IsWindowOnFocus() || !_inputController.GetInputInteractivity())
            {
                ResetTilt();
                return;
            }

            _virtualMousePosition = _inputController.GetCurrentVirtualPointerData();

            var isWithinGameArea = RectTransformUtility.RectangleContainsScreenPoint(gameAreaRectTransform,
                _virtualMousePosition.position, _mainCamera);
            
            // An open window menu counts as leaving the area, so it also shows the cursor and can
            // start a warp.
            if (!isWithinGameArea || windowControllerRef.IsWindowMenuOpen())
            {
                _inputController.ShowVirtualCursor();
                
                // If the cooldown blocks StartWarp, _wasOutsideLastFrame still becomes true, so no
                // warp starts for the rest of this exit.
                if (!_wasOutsideLastFrame && !_isWarping)
                {
                    ClampSpaceshipToEdge();
                    StartWarp();
                }
                
                _wasOutsideLastFrame = true;
                ResetTilt();
                return;
            }
            
            // A warp that already timed out is not ended a second time here, because _isWarping is
            // false by then.
            if (_wasOutsideLastFrame && _isWarping)
            {
                EndWarp();
            }
            
            _wasOutsideLastFrame = false;
            
            RectTransformUtility.ScreenPointToLocalPointInRectangle(gameAreaRectTransform,
                _virtualMousePosition.position, _mainCamera, out localGameAreaPosition);
            _inputController.HideVirtualCursor();

            // The ship moves straight to the pointer's local point with no smoothing; only the
            // rotation is eased.
            spaceshipTransform.anchoredPosition = localGameAreaPosition;
            UpdateTilt();
        }

        public void EnableSpaceshipControls()
        {
            isSpaceshipControlsEnabled = true;
            // Each enable restores the 48x48 size and a full white tint.
            spaceshipTransform.sizeDelta = new Vector2(48, 48);
            spaceshipImage.color = Color.white;
            
            if (!_mainCamera)
            {
                var canvasGameObject = GameObject.Find("WindowCanvas");
                if (!canvasGameObject)
                {
                    Debug.LogWarning("SpaceshipController: no desktop canvas found");
                    return;
                }
                var canvas = canvasGameObject.GetComponent<Canvas>();
                _mainCamera = canvas.worldCamera;
            }
        }

        public void DisableSpaceshipControls()
        {
            isSpaceshipControlsEnabled = false;
        }
        
        public void PlayCrashAnimation(Action onComplete)
        {
            // Controls are turned off before the trigger fires, so a second call before controls
            // are enabled again returns at once and the crash plays only once.
            if (!isSpaceshipControlsEnabled) return;
            AudioController.PlayOneShot(FMODEvents.Instance.wormhole_explosion);
            isSpaceshipControlsEnabled = false;
            _spaceShipAnimator.SetTrigger(HasCrashed);
            StartCoroutine(WaitForCrashAnimation(onComplete));
        }
        
        private IEnumerator WaitForCrashAnimation(Action onComplete)
        {
            // This is a fixed wait and is not read from the animation clip.
            yield return new WaitForSeconds(1.5f);
            onComplete?.Invoke();
        }

        public RectTransform GetCollisionSpaceshipRectTransform()
        {
            return collisionRectTransform;
        }

        public bool IsInvulnerable()
        {
            // While warping, the ship is invulnerable for up to invulnerabilityTime.
            return isInvincible || _isWarping;
        }
        
        private void ClampSpaceshipToEdge()
        {
            // Example: if the game area rect spans -200 to 200 on x and the pointer's local x is
            // 260, the ship is placed at x 200, so the warp starts on the border.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(gameAreaRectTransform,
                _virtualMousePosition.position, _mainCamera, out var unclampedPosition);
            
            var gameArea = gameAreaRectTransform.rect;
            var clampedX = Mathf.Clamp(unclampedPosition.x, gameArea.xMin, gameArea.xMax);
            var clampedY = Mathf.Clamp(unclampedPosition.y, gameArea.yMin, gameArea.yMax);
            
            spaceshipTransform.anchoredPosition = new Vector2(clampedX, clampedY);
        }
        
        private void StartWarp()
        {
            // During the cooldown an exit is ignored: no warp, no sound and no invulnerability.
            if (_warpCooldownTimer > 0f) return;
            
            _isWarping = true;
            _warpTimer = invulnerabilityTime;
            AudioController.PlayOneShot(FMODEvents.Instance.wormhole_warpOut, 0.5f);
            _spaceShipAnimator.SetBool(IsWarping, true);
        }
        
        private void UpdateWarpTimer()
        {
            if (_warpCooldownTimer > 0f)
            {
                _warpCooldownTimer -= Time.deltaTime;
            }
            
            if (!_isWarping) return;
            
            _warpTimer -= Time.deltaTime;
            if (_warpTimer <= 0f)
            {
                EndWarp();
            }
        }
        
        private void EndWarp()
        {
            _isWarping = false;
            _warpTimer = 0f;
            // Every ending, by timeout or by the pointer coming back, starts the cooldown.
            _warpCooldownTimer = warpCooldown;
            AudioController.PlayOneShot(FMODEvents.Instance.wormhole_warpIn, 0.5f);
            _spaceShipAnimator.SetBool(IsWarping, false);
        }
        
        private void UpdateTilt()
        {
            // The delta is measured against the pointer position from the last frame inside the
            // area, so the first frame after re-entry can show a large jump; the clamp below
            // limits its effect.
            var mouseDeltaX = _virtualMousePosition.position.x - _previousMousePosition.x;
            _previousMousePosition = _virtualMousePosition.position;
            
            // Example: with sensitivity 0.5, a 40-pixel move right gives a target of 20°, inside
            // the ±30° cap. The rotation is negated, so moving right tilts the ship clockwise.
            _targetTiltAngle = Mathf.Clamp(mouseDeltaX * tiltSensitivity, -maxTiltAngle, maxTiltAngle);
            
            // The lerp factor is deltaTime × tiltSpeed. At 60 fps and speed 5, the tilt closes
            // about 8% of the remaining gap each frame.
            _currentTiltAngle = Mathf.Lerp(_currentTiltAngle, _targetTiltAngle, Time.deltaTime * tiltSpeed);
            
            spaceshipTransform.localRotation = Quaternion.Euler(0, 0, -_currentTiltAngle);
        }
        
        private void ResetTilt()
        {
            _targetTiltAngle = 0f;
            // The tilt eases back to level instead of snapping, and _previousMousePosition is left
            // unchanged.
            _currentTiltAngle = Mathf.Lerp(_currentTiltAngle, 0f, Time.deltaTime * tiltSpeed);
            spaceshipTransform.localRotation = Quaternion.Euler(0, 0, -_currentTiltAngle);
        }
    }
}
