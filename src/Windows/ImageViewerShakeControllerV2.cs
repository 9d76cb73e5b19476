using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Windows
{
    /// <summary>
    /// Drag-to-shake image interaction, v2.
    ///
    /// Unlike <see cref="ImageViewerShakeController"/> (v1), which keyed off raw per-frame
    /// movement, this controller derives shake strength from the *quality* of a gesture:
    ///
    ///   Simple shake:
    ///     • A qualifying stroke is a direction reversal that has traveled enough distance AND
    ///       is fast enough. Pace does not matter — only distance and per-stroke speed.
    ///
    ///   Multi-image shake:
    ///     • A trigger requires a minimum number of qualifying reversals inside a rolling time
    ///       window.
    ///     • On shaking triggered, the covering image fades in to hide the current image, the next
    ///       image is loaded, and then we only fade back out once input is lifted again. Drags are
    ///       ignored while the transition runs.
    ///     • Long idle periods do not matter — they never contribute.
    ///
    /// Both modes use the same speed/distance/reversal shake definition; Simple progressively
    /// reveals the image per qualifying stroke, Multi-image counts reversals toward a trigger.
    /// </summary>
    public class ImageViewerShakeControllerV2 : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IDESubscriber<DEImageViewerEvent>
    {
        [FormerlySerializedAs("EnableDebugLogging")]
        [Header("Debug")]
        [SerializeField] private bool enableDebugLogging;
        [FormerlySerializedAs("ShowSpeedVisuals")]
        [SerializeField] private bool showSpeedVisuals;

        [Header("Shake Sensitivity")]
        [Tooltip("Minimum pixels a stroke must travel before a reversal can count as a shake.")]
        [SerializeField] private float minStrokeDistance = 50f;
        [Tooltip("Minimum stroke speed in pixels/second (frame-rate independent).")]
        [SerializeField] private float minStrokeSpeed = 500f;
        [Tooltip("Direction-change sharpness needed for a reversal. Closer to -1 = sharper turn required.")]
        [Range(-1f, 0f)]
        [SerializeField] private float directionReversalDot = -0.2f;
        [Tooltip("Reversals must occur within this rolling window (seconds) to count toward a shake.")]
        [SerializeField] private float shakeTimeWindow = 1.5f;

        [Header("Simple Shake (progressive reveal)")]
        [Tooltip("Stroke distance that yields a full per-stroke reveal contribution.")]
        [SerializeField] private float revealStrokeDistance = 120f;
        [Tooltip("Max reveal added per qualifying stroke (≈ 1 / strokesToFullyReveal).")]
        [Range(0f, 1f)]
        [SerializeField] private float revealPerStroke = 0.34f;

        [Header("Multi-Image Shake")]
        [Tooltip("Number of qualifying reversals within the time window needed to trigger.")]
        [SerializeField] private int requiredReversals = 3;

        [Header("Image Transition")]
        [Tooltip("Seconds to fade the current image out to black on a triggered shake.")]
        [SerializeField] private float fadeToBlackDuration = 0.35f;
        [Tooltip("Seconds to fade the next image in after the swap.")]
        [SerializeField] private float fadeInDuration = 0.55f;

        // Minimum pixels the pointer must move frame-to-frame for the stroke/direction to be
        // considered valid. Ignores per-frame movement below the input's positional precision
        // (esp. with touch), where consecutive positions quantize and would otherwise turn tiny
        // jitter into a spurious change of direction or reversal.
        private const float MinFrameMovement = 1.5f;

        #region state

        private Vector2 lastPosition;
        private bool hasLastPosition;

        private Vector2 currentStrokeDirection;
        private float currentStrokeDistance;
        private float currentStrokeMaxSpeed;
        /// <summary>
        /// Unscaled times of qualifying reversals. They are pruned only by CountRecentReversals and
        /// cleared on reset or trigger. In simple mode they just grow until the drag ends.
        /// </summary>
        private readonly List<float> reversalTimestamps = new();

        private float revealAmount;
        private Image hidingImage;
        private Image alternateImage;
        private bool hasSentRevealedEvent;

        private bool isSimpleShake;
        private List<string> rotatingImageFilePaths;
        private List<string> rotatingHiddenFilePaths;
        private Image colorLensHiddenImage;
        private int rotatingImageIndex;

        /// <summary>
        /// True from the trigger until the fade-in finishes. It blocks multi-image drags, and only
        /// TransitionToNextImage or setup clears it.
        /// </summary>
        private bool isTransitioning;
        /// <summary>
        /// Read by the transition's WaitUntil to hold the fade-in until release.
        /// </summary>
        private bool isDragging;
        private Coroutine fadeCoroutineRef;

        private float currentSpeed;
        private float maxSpeedDetected;
        private int frameCount;

        #endregion

        #region lifecycle

        private void OnEnable()
        {
            DEImageViewerObserver.Instance.AddSubscriber(this);
        }

        private void OnDestroy()
        {
            DEImageViewerObserver.Instance.DeleteSubscriber(this);
        }

        #endregion

        #region setup

        /// <summary>
        /// Same preconditions as v1. rotatingImageFilePaths must be non-empty in multi-image mode.
        /// hiddenImages must be at least as long when colorLensHiddenImage is set.
        /// </summary>
        public void SetupShakerController(Image imageToHide, Image alternateImage, bool isSimpleShake = true,
            List<string> rotatingImageFilePaths = null,
            List<string> hiddenImages = null,
            Image colorLensHiddenImage = null)
        {
            hidingImage = imageToHide;
            this.alternateImage = alternateImage;
            this.isSimpleShake = isSimpleShake;
            this.rotatingImageFilePaths = rotatingImageFilePaths;
            rotatingHiddenFilePaths = hiddenImages;
            this.colorLensHiddenImage = colorLensHiddenImage;

            revealAmount = 0f;
            hasSentRevealedEvent = false;
            isTransitioning = false;
            isDragging = false;
            rotatingImageIndex = 0;

            // Stopping here can abandon a transition midway. That is why isTransitioning is reset
            // above and not left to the coroutine.
            if (fadeCoroutineRef != null)
            {
                StopCoroutine(fadeCoroutineRef);
                fadeCoroutineRef = null;
            }

            ResetShakeState();
        }

        #endregion

        #region IDragHandler / IBeginDragHandler / IEndDragHandler

        public void OnDrag(PointerEventData eventData)
        {
            if (isSimpleShake)
                HandleSimpleShake(eventData);
            else
                HandleMultipleImageShake(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Set before the transition check so a running transition also waits for this new drag
            // to end.
            isDragging = true;
            ResetShakeState();
            lastPosition = eventData.position;
            hasLastPosition = true;

            if (enableDebugLogging)
                Debug.Log($"[Shake Debug] Drag started. Mode: {(isSimpleShake ? "Simple" : "Multi-Image")}");

            // A running transition must not be stopped. Only its own last steps clear
            // isTransitioning, so stopping it would block multi-image drags for good.
            if (isTransitioning) return;
            if (fadeCoroutineRef != null)
            {
                StopCoroutine(fadeCoroutineRef);
                fadeCoroutineRef = null;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            isDragging = false;

            if (enableDebugLogging)
                Debug.Log($"[Shake Debug] Drag ended. Max Speed: {maxSpeedDetected:F2}, Frames: {frameCount}, Reversals: {reversalTimestamps.Count}");

            // Strokes and reversals never carry across drags. Time between drags has no effect.
            ResetShakeState();
        }

        #endregion

        #region shake engine

        private void ResetShakeState()
        {
            hasLastPosition = false;
            lastPosition = Vector2.zero;
            currentStrokeDirection = Vector2.zero;
            currentStrokeDistance = 0f;
            currentStrokeMaxSpeed = 0f;
            reversalTimestamps.Clear();
            maxSpeedDetected = 0f;
            currentSpeed = 0f;
            frameCount = 0;
        }

        private IEnumerator TransitionToNextImage()
        {
            isTransitioning = true;

            // Full blackout first so the next image never appears while the user is still interacting.
            yield return Fade(hidingImage, hidingImage.color.a, 1f, fadeToBlackDuration);

            // The continuation captures the UniTask result, and ToCoroutine lets this iterator
            // wait for it.
            Sprite rotatingSprite = null;
            yield return Utils.LocalizationUtils.LoadLocalizedSpriteAsync(rotatingImageFilePaths[rotatingImageIndex])
                .ContinueWith(result => rotatingSprite = result)
                .ToCoroutine();

            alternateImage.sprite = rotatingSprite;

            // Keep hidden color-lens artwork aligned with the currently loaded color-lens image.
            if (colorLensHiddenImage)
            {
                // The hidden artwork comes from Resources, not the localized loader, but uses the
                // same index.
                Sprite colorLensHiddenSprite =
                    Resources.Load<Sprite>($"ImgViewer/{rotatingHiddenFilePaths[rotatingImageIndex]}");
                colorLensHiddenImage.sprite = colorLensHiddenSprite;
            }

            // The index wraps: with 3 paths it runs 0, 1, 2, 0.
            rotatingImageIndex = (rotatingImageIndex + 1) % rotatingImageFilePaths.Count;

            // Wait for the user to release the pointer before revealing the next image.
            yield return new WaitUntil(() => !isDragging);

            // Starts from fully opaque regardless of the current alpha, matching the blackout
            // above.
            yield return Fade(hidingImage, 1f, 0f, fadeInDuration);

            isTransitioning = false;
            // Cleared so later OnBeginDrag or setup calls don't stop a finished coroutine.
            fadeCoroutineRef = null;

            if (enableDebugLogging)
                Debug.Log($"<color=cyan>[Image Changed!]</color> New index: {rotatingImageIndex}");
        }

        /// <summary>
        /// Snaps to fromAlpha first, then steps once per frame. A zero or negative duration skips
        /// the loop and just sets toAlpha. Uses scaled deltaTime, so with timeScale 0 the loop
        /// never advances.
        /// </summary>
        private IEnumerator Fade(Image targetImage, float fromAlpha, float toAlpha, float duration)
        {
            // A null or destroyed image ends at once, and the caller carries on.
            if (!targetImage) yield break;

            Color baseColor = targetImage.color;
            targetImage.color = new Color(baseColor.r, baseColor.g, baseColor.b, fromAlpha);

            float timer = 0;
            while (timer < duration)
            {
                timer += Time.deltaTime;
                float alpha = Mathf.Lerp(fromAlpha, toAlpha, duration > 0f ? timer / duration : 1f);
                targetImage.color = new Color(baseColor.r, baseColor.g, baseColor.b, alpha);
                yield return null;
            }

            targetImage.color = new Color(baseColor.r, baseColor.g, baseColor.b, toAlpha);
        }

        /// <summary>
        /// Feed a new pointer sample into the stroke tracker. A stroke is a run of movement in one
        /// direction; when the pointer reverses direction sharply, the finished stroke is reported
        /// via <paramref name="strokeDistance"/> / <paramref name="strokeSpeed"/> and the return
        /// value tells whether it qualifies as a reversal.
        /// </summary>
        private bool TryRegisterStroke(PointerEventData eventData, out float strokeDistance, out float strokeSpeed)
        {
            strokeDistance = 0f;
            strokeSpeed = 0f;

            Vector2 position = eventData.position;

            if (!hasLastPosition)
            {
                lastPosition = position;
                hasLastPosition = true;
                return false;
            }

            Vector2 delta = position - lastPosition;
            // Updated before the noise check. A drag moving under MinFrameMovement per frame
            // therefore never builds a stroke, however long it lasts.
            lastPosition = position;
            float frameDistance = delta.magnitude;

            // The floor avoids division by zero. Speed is in pixels per second: 10 px over 0.016 s
            // is 625 px/s, above the default 500.
            float deltaTime = Mathf.Max(Time.unscaledDeltaTime, 0.0001f);
            currentSpeed = frameDistance / deltaTime;
            frameCount++;

            if (currentSpeed > maxSpeedDetected)
                maxSpeedDetected = currentSpeed;

            // Below the smallest movement the hardware can report reliably, the "direction" is
            // just sensor noise — do not start a stroke, reverse one, or reset one from it.
            if (frameDistance < MinFrameMovement)
                return false;

            // Safe to divide here because frameDistance is at least MinFrameMovement.
            Vector2 direction = delta / frameDistance;

            // First valid movement sample since the last reset (drag start).
            if (currentStrokeDirection == Vector2.zero)
            {
                currentStrokeDirection = direction;
                currentStrokeDistance = frameDistance;
                currentStrokeMaxSpeed = currentSpeed;
                return false;
            }

            float alignment = Vector2.Dot(direction, currentStrokeDirection);

            // Any turn under 90° stays in the same stroke.
            if (alignment >= 0f)
            {
                // Continuing (or hesitating within) the current stroke.
                currentStrokeDistance += frameDistance;
                currentStrokeMaxSpeed = Mathf.Max(currentStrokeMaxSpeed, currentSpeed);
                // Two unit vectors with a non-negative dot can't cancel, so the blend is never
                // zero, which would read as "no stroke".
                currentStrokeDirection = Vector2.Lerp(currentStrokeDirection, direction, 0.5f).normalized;
                return false;
            }

            // Pointer drifted sideways beyond the dead zone without reversing — restart the stroke.
            if (alignment > directionReversalDot)
            {
                currentStrokeDirection = direction;
                currentStrokeDistance = frameDistance;
                currentStrokeMaxSpeed = currentSpeed;
                return false;
            }

            // Direction reversal detected — finalize the previous stroke and report it.
            bool qualifies = currentStrokeDistance >= minStrokeDistance && currentStrokeMaxSpeed >= minStrokeSpeed;

            strokeDistance = currentStrokeDistance;
            strokeSpeed = currentStrokeMaxSpeed;

            currentStrokeDirection = direction;
            currentStrokeDistance = frameDistance;
            currentStrokeMaxSpeed = currentSpeed;

            return qualifies;
        }

        private void RegisterReversal()
        {
            // Unscaled time keeps the window independent of timeScale.
            reversalTimestamps.Add(Time.unscaledTime);
        }

        /// <summary>
        /// Drops reversals outside the rolling shake window and returns how many remain —
        /// this is what lets long idle periods fall to zero on their own.
        /// </summary>
        private int CountRecentReversals()
        {
            // With a 1.5 s window at time 10, reversals before 8.5 are dropped.
            float cutoff = Time.unscaledTime - shakeTimeWindow;
            reversalTimestamps.RemoveAll(timestamp => timestamp < cutoff);
            return reversalTimestamps.Count;
        }

        #endregion

        #region variant handlers

        /// <summary>
        /// Simple mode records reversals but never applies the time window. It also does not check
        /// isTransitioning.
        /// </summary>
        private void HandleSimpleShake(PointerEventData eventData)
        {
            if (!TryRegisterStroke(eventData, out float strokeDistance, out float strokeSpeed))
            {
                if (enableDebugLogging && showSpeedVisuals && frameCount % 20 == 0)
                    Debug.Log($"[Tracking] Speed: {currentSpeed:F0}px/s | StrokeDist: {currentStrokeDistance:F0}");
                return;
            }

            RegisterReversal();

            // Each qualifying stroke contributes reveal proportional to how far it traveled.
            float reveal = Mathf.Clamp01(strokeDistance / revealStrokeDistance) * revealPerStroke;
            revealAmount = Mathf.Clamp01(revealAmount + reveal);

            Color imageColor = hidingImage.color;
            imageColor.a = Mathf.Clamp01(1f - revealAmount);
            hidingImage.color = imageColor;

            if (enableDebugLogging)
                Debug.Log($"[Shake] Reversal stroke. Dist: {strokeDistance:F0} | Speed: {strokeSpeed:F0}px/s | Reveal: {revealAmount:F2}");

            // The flag limits the revealed event to once per setup.
            if (Mathf.Approximately(revealAmount, 1f) && !hasSentRevealedEvent)
            {
                hasSentRevealedEvent = true;
                DEImageViewerEvent.Sender.SendShakeImageRevealedEvent();
                Debug.Log("Finishing Image Shake");
            }
        }

        private void HandleMultipleImageShake(PointerEventData eventData)
        {
            // Ignore all drags while the image is in the middle of a transition.
            if (isTransitioning) return;

            if (!TryRegisterStroke(eventData, out float strokeDistance, out float strokeSpeed))
                return;

            RegisterReversal();

            // Pruning happens before the comparison, so with defaults 3 reversals within 1.5 s
            // trigger a swap.
            int recentReversals = CountRecentReversals();

            if (enableDebugLogging)
                Debug.Log($"[Multi-Shake] Reversal stroke. Dist: {strokeDistance:F0} | Speed: {strokeSpeed:F0}px/s | Reversals: {recentReversals}/{requiredReversals}");

            if (recentReversals < requiredReversals) return;

            // Cleared so the same reversals cannot retrigger. StartCoroutine runs the transition
            // to its first yield, setting isTransitioning before this method returns.
            reversalTimestamps.Clear();
            fadeCoroutineRef = StartCoroutine(TransitionToNextImage());

            Debug.Log($"<color=green>[Shake Triggered!]</color> Reversals: {recentReversals} | Last stroke speed: {strokeSpeed:F0}px/s");
        }

        #endregion

        #region DEImageViewerEvent

        public void ReceiveMessage(DEImageViewerEvent deEvent)
        {
            if (deEvent.ImageViewerEventType == DEImageViewerEventType.ShakeImageRevealed)
            {
                Debug.Log("Finished testing");
            }
        }

        #endregion
    }
}
