/*
 * Sets up one on-screen system notification and runs its lifetime. ConfigureSystemNotification
 * applies text, sprite, colours and an animator trigger, optionally wires a one-shot click
 * callback, and plays a sound unless muted. A non-persistent notification slides in, stays, fades
 * out through the CanvasGroup and destroys itself. A persistent one hides its close button, only
 * slides in, and stays until DismissSysNotification fades it out at once. Awake must run first so
 * the CanvasGroup and RectTransform used by the coroutines exist.
 */
using System;
using System.Collections;
using Audio;
using Event;
using Program;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace OS.Notifications {
    /// <summary>
    /// Controls the behavior of a System Notification: its look, sound, slide-in animation and fade-out.
    /// </summary>
    public class SystemNotificationController : MonoBehaviour {

        [Header("Images")]
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image upperBorderImage;
        [SerializeField] private Image lowerBorderImage;
        [SerializeField] private Image notificationIcon;
        [SerializeField] private Animator imageAnimator;
        [SerializeField] private TMP_Text notificationBody;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button backgroundButton;

        [SerializeField] private float lifespanTime = 5;
        [SerializeField] private float fadeDuration = 1;

        [Header("Slide-In Animation")]
        [SerializeField] private float slideInDuration = 0.6f;
        [SerializeField] private float slideInOffset = 600f;
        [SerializeField] private float bounceElasticity = 0.4f;
        [SerializeField] private int bounceCount = 3;

        /// <summary>
        /// Trigger hashes computed once; ConfigureSystemNotification picks the Chronolog trigger
        /// only for NewChronologEntry and the default one for every other type.
        /// </summary>
        private static readonly int AnimateNotificationIcon = Animator.StringToHash("DefaultNotification");
        private static readonly int ChronologNotificationIcon = Animator.StringToHash("ChronologNotification");

        private CanvasGroup canvasGroup;
        private RectTransform rectTransform;

        /// <summary>
        /// Guards the background-button listener so onClick and the dismiss run at most once, even
        /// if the button is pressed again during the fade.
        /// </summary>
        private bool didPressButton;

        private void Awake() {
            canvasGroup = GetComponent<CanvasGroup>();
            if (!canvasGroup) {
                // The fade in FadeOutAndDestroy drives canvasGroup.alpha, so a CanvasGroup must
                // exist.
                canvasGroup = gameObject.AddComponent<CanvasGroup>(); // Add required component if not present
            }
            rectTransform = GetComponent<RectTransform>();
        }

        public void ConfigureSystemNotification(
            string bodyText,
            DESystemNotificationType notificationType,
            RuntimeAnimatorController notificationAnimator,
            Sprite notificationSprite,
            Color notificationColor,
            Color upperBorderColor,
            Color lowerBorderColor,
            bool isPersistent,
            bool isAudioMuted,
            Action onClick = null) {
            notificationBody.text = bodyText;
            imageAnimator.runtimeAnimatorController = notificationAnimator;
            notificationIcon.sprite = notificationSprite;
            this.backgroundImage.color = notificationColor;
            this.upperBorderImage.color = upperBorderColor;
            this.lowerBorderImage.color = lowerBorderColor;

            // Update animator entry state
            this.imageAnimator.SetTrigger(notificationType == DESystemNotificationType.NewChronologEntry ? ChronologNotificationIcon : AnimateNotificationIcon);

            // Ensure null actions do nothing
            if (onClick != null && backgroundButton) {
                // With no onClick or no backgroundButton, nothing is attached and clicking the
                // background does nothing.
                backgroundButton.onClick.AddListener(() => {
                    if (didPressButton == false) {
                        didPressButton = true;
                        onClick();
                        DismissSysNotification();
                    }
                });
            }

            if (!isAudioMuted) {
                AudioController.PlayOneShot(FMODEvents.Instance.puzzleSuccessAlt, 0.1f);
            }
            
            if (!isPersistent) {
                // The fade coroutine runs the slide-in itself before waiting, so the slide must
                // not be started separately here.
                StartCoroutine(FadeOutAndDestroy());
            } else {
                closeButton.gameObject.SetActive(false);
                StartCoroutine(SlideInFromRight());
            }
        }

        /// <summary>
        /// With isImmediate false and the defaults (slide 0.6, lifespan 5, fade 1), the
        /// notification slides for 0.6s, waits 4s, then fades for 1s, so lifespan counts the fade
        /// but not the slide.
        /// </summary>
        private IEnumerator FadeOutAndDestroy(bool isImmediate = false) {
            if (!isImmediate) {
                // Wait until animation completes before proceeding
                yield return SlideInFromRight();
                // Wait for the remainder of the notification's time
                yield return new WaitForSeconds(lifespanTime - fadeDuration);
            }
            float elapsedTime = 0;

            // Gradually decrease alpha
            while (elapsedTime < fadeDuration) {
                elapsedTime += Time.deltaTime;
                // Alpha goes linearly from 1 to 0; with fadeDuration 1, alpha is 0.5 after 0.5s.
                // If fadeDuration is 0 the loop is skipped and alpha snaps to 0 below.
                canvasGroup.alpha = Mathf.Lerp(1f, 0f, elapsedTime / fadeDuration);
                yield return null;
            }

            // Ensure it's fully transparent then destroy
            canvasGroup.alpha = 0;
            Destroy(gameObject);
        }

        // Slide the notification in from the right with an elastic bounce at the end
        private IEnumerator SlideInFromRight() {
            if (!rectTransform) rectTransform = GetComponent<RectTransform>();

            // Ensure layout has been computed before reading position
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform.parent as RectTransform);

            // The laid-out position is the end point; with targetX 20 and slideInOffset 600 the
            // panel starts at x 620, off to the right.
            float targetX = rectTransform.anchoredPosition.x;
            float startX = targetX + slideInOffset;

            float elapsedTime = 0f;
            while (elapsedTime < slideInDuration) {
                elapsedTime += Time.deltaTime;
                float t = Mathf.Clamp01(elapsedTime / slideInDuration);

                // Elastic ease-out with overshoot
                float easedT = EaseOutElastic(t);

                // Unclamped because the eased value goes above 1, letting the panel pass its
                // target to the left before settling.
                float currentX = Mathf.LerpUnclamped(startX, targetX, easedT);
                rectTransform.anchoredPosition = new Vector2(currentX, rectTransform.anchoredPosition.y);

                yield return null;
            }

            // Snap to final position
            rectTransform.anchoredPosition = new Vector2(targetX, rectTransform.anchoredPosition.y);
        }

        // Custom elastic ease-out function based on tweaks
        private float EaseOutElastic(float t) {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;

            // Oscillation period based on desired bounce count
            float period = 1f / (bounceCount + 0.5f);

            // The swing amplitude (1 + bounceElasticity) halves every 0.1 of t through 2^(-10t);
            // at t 0.5 it is about 0.044, so the panel sits almost on target for the second half.
            return (1f + bounceElasticity) * Mathf.Pow(2f, -10f * t)
                   * Mathf.Sin((t - period * 0.25f) * Mathf.PI * 2f / period)
                   + 1f;
        }

        public void DismissSysNotification() {
            // Skips the slide-in and the lifespan wait, fading over fadeDuration and then
            // destroying the object.
            StartCoroutine(FadeOutAndDestroy(true));
        }
    }
}
