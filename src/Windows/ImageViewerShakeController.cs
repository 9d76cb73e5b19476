/*
 * Turns pointer drags into a shake gesture that uncovers images, measuring speed as the pixels
 * moved between consecutive drag events. In simple mode, movement above shakeThreshold builds a
 * decaying intensity that steadily lowers the hiding image's alpha, and a reveal event is sent
 * once the image is fully transparent. In multi-image mode, fast movement adds to
 * accumulatedShake; once it passes accumulationRequirement the hiding image turns opaque, and on
 * release the next rotating sprite is loaded and the cover fades out. SetupShakerController must
 * run before any drag, because it supplies the images.
 */
using Event;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Windows
{
    public class ImageViewerShakeController : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IDESubscriber<DEImageViewerEvent>
    {
        [FormerlySerializedAs("EnableDebugLogging")]
        [Header("Debug")]
        [SerializeField] private bool enableDebugLogging;
        [FormerlySerializedAs("ShowSpeedVisuals")]
        [SerializeField] private bool showSpeedVisuals;

        [Header("Shake Settings")]
        [SerializeField] private float shakeThreshold = 30f; // Minimum movement to trigger
        /// <summary>
        /// Amount per second that Update subtracts from shakeIntensity and, until a trigger, from
        /// accumulatedShake.
        /// </summary>
        [SerializeField] private float intensityDecayRate = 2f;
        /// <summary>
        /// At intensity 1, progress grows by 1.5 per second of qualifying drag, so the image clears
        /// in about 0.67 s.
        /// </summary>
        [SerializeField] private float revealSpeed = 1.5f;
        [SerializeField] private float multiImageShakeThreshold = 80f;
        /// <summary>
        /// Must be exceeded, not just reached: at 130 px per event, each event adds (130 - 80) *
        /// 0.01 = 0.5, so roughly five quick events are needed once decay is counted.
        /// </summary>
        [SerializeField] private float accumulationRequirement = 2f;

        /// <summary>
        /// Vector2.zero means no previous sample, so a sample whose stored position is exactly zero
        /// is only recorded and never measured.
        /// </summary>
        private Vector2 lastPosition;
        /// <summary>
        /// Kept within 0..1 while dragging in simple mode.
        /// </summary>
        private float shakeIntensity;
        /// <summary>
        /// Progress from 0 to 1; the hiding image's alpha is always set to 1 minus this value.
        /// </summary>
        private float revealAmount;
        private Image hidingImage;
        private Image alternateImage;
        /// <summary>
        /// Limits the reveal event to one send per setup.
        /// </summary>
        private bool hasSentRevealedEvent;
        private bool isSimpleShake;
        private System.Collections.Generic.List<string> rotatingImageFilePaths;
        private System.Collections.Generic.List<string> rotatingHiddenFilePaths;
        private Image colorLensHiddenImage;
        /// <summary>
        /// Indexes both path lists in step, wrapping at the rotating list's Count.
        /// </summary>
        private int rotatingImageIndex;
        /// <summary>
        /// Set when the multi-image trigger fires during a drag. It pauses accumulatedShake decay
        /// and is cleared on release.
        /// </summary>
        private bool isShaking;
        /// <summary>
        /// Kept so that a new drag can stop a fade that is still running.
        /// </summary>
        private Coroutine fadeCoroutineRef;
        private float accumulatedShake;

        // Debug tracking
        private float maxSpeedDetected;
        private float currentSpeed;
        private int frameCount;

        private void OnEnable()
        {
            DEImageViewerObserver.Instance.AddSubscriber(this);
        }

        private void OnDestroy()
        {
            DEImageViewerObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Both values decay linearly and are floored at zero, so idle time between fast movements
        /// steadily cancels earlier progress.
        /// </summary>
        private void Update()
        {
            // Decay intensity over time for smoother control
            if (shakeIntensity > 0)
            {
                shakeIntensity -= intensityDecayRate * Time.deltaTime;
                shakeIntensity = Mathf.Max(0, shakeIntensity);
            }

            if (accumulatedShake > 0 && !isShaking)
            {
                accumulatedShake -= intensityDecayRate * Time.deltaTime;
                accumulatedShake = Mathf.Max(0, accumulatedShake);
            }
        }

        /// <summary>
        /// Resets all progress for a new image. hiddenImages is read only when colorLensHiddenImage
        /// is non-null, and it uses the same indices as rotatingImageFilePaths, which multi-image
        /// mode requires.
        /// </summary>
        public void SetupShakerController(Image imageToHide, Image alternateImage, bool isSimpleShake = true,
            System.Collections.Generic.List<string> rotatingImageFilePaths = null,
            System.Collections.Generic.List<string> hiddenImages = null,
            Image colorLensHiddenImage = null)
        {
            hidingImage = imageToHide;
            this.alternateImage = alternateImage;
            this.isSimpleShake = isSimpleShake;
            this.rotatingImageFilePaths = rotatingImageFilePaths;
            rotatingHiddenFilePaths = hiddenImages;
            this.colorLensHiddenImage = colorLensHiddenImage;

            revealAmount = 0f;
            shakeIntensity = 0f;
            hasSentRevealedEvent = false;
            isShaking = false;
            rotatingImageIndex = 0;
            accumulatedShake = 0f;

            // Reset debug tracking
            maxSpeedDetected = 0f;
            currentSpeed = 0f;
            frameCount = 0;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isSimpleShake)
            {
                HandleSimpleShake(eventData);
            }
            else
            {
                HandleMultipleImageShake(eventData);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Seeding the position here lets the first OnDrag measure a real delta.
            lastPosition = eventData.position;

            // Reset debug tracking
            maxSpeedDetected = 0f;
            frameCount = 0;

            if (enableDebugLogging)
                Debug.Log($"[Shake Debug] Drag started. Mode: {(isSimpleShake ? "Simple" : "Multi-Image")}");

            // Stopping the fade leaves the hiding image at whatever alpha it had reached.
            if (fadeCoroutineRef != null)
            {
                StopCoroutine(fadeCoroutineRef);
                fadeCoroutineRef = null;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (enableDebugLogging)
                Debug.Log($"[Shake Debug] Drag ended. Max Speed: {maxSpeedDetected:F2}, Frames: {frameCount}, Accumulated: {accumulatedShake:F2}, Was Shaking: {isShaking}");

            // The swap happens on release rather than at trigger time: the opaque cover hides the
            // change, then fades away.
            if (!isSimpleShake && isShaking)
            {
                // Trigger image change
                Sprite rotatingSprite = Resources.Load<Sprite>($"ImgViewer/{rotatingImageFilePaths[rotatingImageIndex]}");
                alternateImage.sprite = rotatingSprite;

                // Change hidden image if is color lens
                if (colorLensHiddenImage != null)
                {
                    Sprite colorLensHiddenSprite =
                        Resources.Load<Sprite>($"ImgViewer/{rotatingHiddenFilePaths[rotatingImageIndex]}");
                    colorLensHiddenImage.sprite = colorLensHiddenSprite;
                }

                // Example: with three paths, the index runs 0, 1, 2, 0.
                rotatingImageIndex = (rotatingImageIndex + 1) % rotatingImageFilePaths.Count;

                fadeCoroutineRef = StartCoroutine(FadeOut(hidingImage));

                if (enableDebugLogging)
                    Debug.Log($"<color=cyan>[Image Changed!]</color> New index: {rotatingImageIndex}");
            }
            else if (!isSimpleShake && !isShaking)
            {
                if (enableDebugLogging)
                    Debug.Log($"<color=yellow>[Shake Too Weak]</color> Image NOT changed. Required: {accumulationRequirement}, Got: {accumulatedShake:F2}");
            }

            // Each drag must earn its own trigger, so the trigger state and accumulated shake are
            // cleared for the next gesture.
            isShaking = false;
            lastPosition = Vector2.zero;
            accumulatedShake = 0f;
        }

        /// <summary>
        /// Always lerps alpha from 1 down to 0 over one second, ignoring the starting alpha and
        /// keeping the RGB; the last assignment leaves alpha at exactly 0.
        /// </summary>
        private System.Collections.IEnumerator FadeOut(Image targetImage)
        {
            float timer = 0;
            float fadeDuration = 1f;
            Color startColor = targetImage.color;

            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                float alpha = Mathf.Lerp(1f, 0f, timer / fadeDuration);
                targetImage.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
                yield return null;
            }

            targetImage.color = new Color(startColor.r, startColor.g, startColor.b, 0f);
        }

        private void HandleSimpleShake(PointerEventData eventData)
        {
            // With no previous sample, only the current one is recorded.
            if (lastPosition == Vector2.zero)
            {
                lastPosition = eventData.position;
                return;
            }

            Vector2 delta = eventData.position - lastPosition;
            currentSpeed = delta.magnitude;
            frameCount++;

            if (currentSpeed > maxSpeedDetected)
                maxSpeedDetected = currentSpeed;

            // Only count movement above threshold as "meaningful shake"
            if (currentSpeed > shakeThreshold)
            {
                // Only the excess over the threshold counts: a speed of 50 against a threshold of
                // 30 adds 0.2.
                float intensityGain = (currentSpeed - shakeThreshold) * 0.01f;
                shakeIntensity += intensityGain;
                shakeIntensity = Mathf.Clamp(shakeIntensity, 0f, 1f);

                // Convert to reveal progress
                revealAmount += shakeIntensity * Time.deltaTime * revealSpeed;
                revealAmount = Mathf.Clamp01(revealAmount);

                Color imageColor = hidingImage.color;
                imageColor.a = Mathf.Clamp01(1f - revealAmount);
                hidingImage.color = imageColor;

                if (enableDebugLogging && frameCount % 10 == 0)
                    Debug.Log($"[Shake] Speed: {currentSpeed:F2} | Threshold: {shakeThreshold} | Intensity: {shakeIntensity:F3} | Reveal: {revealAmount:F2}");

                // Clamp01 makes revealAmount exactly 1 once progress overshoots, so this check
                // fires, and the flag stops repeat sends on later drags.
                if (Mathf.Approximately(revealAmount, 1f) && !hasSentRevealedEvent)
                {
                    hasSentRevealedEvent = true;
                    DEImageViewerEvent.Sender.SendShakeImageRevealedEvent();
                    Debug.Log("Finishing Image Shake");
                }
            }
            else
            {
                if (enableDebugLogging && showSpeedVisuals && frameCount % 20 == 0)
                    Debug.Log($"[Below Threshold] Speed: {currentSpeed:F2} | Threshold: {shakeThreshold}");
            }

            // Updated on every event, below threshold too, so each delta covers exactly one event.
            lastPosition = eventData.position;
        }

        private void HandleMultipleImageShake(PointerEventData eventData)
        {
            if (lastPosition == Vector2.zero)
            {
                lastPosition = eventData.position;
                return;
            }

            Vector2 delta = eventData.position - lastPosition;
            currentSpeed = delta.magnitude;
            frameCount++;

            if (currentSpeed > maxSpeedDetected)
                maxSpeedDetected = currentSpeed;

            // 1. Accumulate shake power
            if (currentSpeed > multiImageShakeThreshold)
            {
                // Example: a speed of 130 against a threshold of 80 adds 0.5.
                accumulatedShake += (currentSpeed - multiImageShakeThreshold) * 0.01f;

                if (enableDebugLogging && frameCount % 10 == 0)
                    Debug.Log($"[Multi-Shake] Speed: {currentSpeed:F2} | Threshold: {multiImageShakeThreshold} | Accumulated: {accumulatedShake:F2}/{accumulationRequirement}");

                // 2. Check if we hit the requirement
                if (accumulatedShake > accumulationRequirement && !isShaking)
                {
                    isShaking = true;
                    Color imageColor = hidingImage.color;
                    imageColor.a = 1f;
                    hidingImage.color = imageColor;

                    Debug.Log($"<color=green>[Shake Triggered!]</color> Final Speed: {currentSpeed:F2} | Accumulated: {accumulatedShake:F2}");
                }
            }
            else
            {
                if (enableDebugLogging && showSpeedVisuals && frameCount % 20 == 0)
                    Debug.Log($"[Below Threshold] Speed: {currentSpeed:F2} | Threshold: {multiImageShakeThreshold} | Accumulated: {accumulatedShake:F2}");
            }

            lastPosition = eventData.position;
        }

        /// <summary>
        /// Only ShakeImageRevealed is handled; it is just logged, and all other event types are
        /// ignored.
        /// </summary>
        public void ReceiveMessage(DEImageViewerEvent deEvent)
        {
            if (deEvent.ImageViewerEventType == DEImageViewerEventType.ShakeImageRevealed)
            {
                Debug.Log("Finished testing");
            }
        }
    }
}
