/*
 * Shows the in-game clock as 12-hour text and keeps its layout sized to that text. The displayed
 * time comes from SaveDataManager. Update refreshes it about once per real second unless the clock
 * is frozen, overridden or animating. Time-settings events received through ReceiveMessage can
 * override the shown time, restore the game time, or turn the text red. Overrides and restores can
 * jump at once or run as a coroutine. Every text change ends in ResizeToFitText, which widens the
 * clock, its parent and the grandparent container to the new text width.
 */
using System;
using System.Collections;
using System.Globalization;
using Event;
using Progress;
using TMPro;
using UnityEngine;
using Localization;
using UnityEngine.UI;

/// <summary>
/// Subscribes to DETimeSettingsEvent in Awake and unsubscribes in OnDestroy.
/// </summary>
public class ClockDisplay : MonoBehaviour, IDESubscriber<DETimeSettingsEvent> {
    [SerializeField] private TextMeshProUGUI clockText;

    /// <summary>
    /// Real-time timestamp of the last refresh, used only to throttle Update to one refresh per
    /// second.
    /// </summary>
    private DateTime lastUpdateTime;

    /// <summary>
    /// Time shown while IsTimeOverriden is set; reset to default when the override is restored.
    /// </summary>
    private DateTime overridenDateTime;

    public DateTime OverridenDateTime => overridenDateTime;
    public bool IsTimeOverriden { get; private set; }
    public bool IsTimeFrozen { get; private set; }
    private RectTransform clockRectTransform;
    private RectTransform dateTimeRectTransform;

    private RectTransform clockContainerRectTransform;
    private HorizontalLayoutGroup clockContainerLayoutGroup;
    private LayoutElement clockContainerLayoutElement;
    
    private LocalizedFontApplier fontApplier;
    
    private const string TimeFormat = "hh:mm tt";

    private Coroutine animationCoroutine;
    private bool hasTriggeredThisMinute;
    /// <summary>
    /// Invariant culture keeps the AM/PM marker fixed regardless of system locale, e.g. 14:05
    /// formats as "02:05 PM".
    /// </summary>
    private static string FormatClockTime(DateTime dt) =>
        dt.ToString(TimeFormat, CultureInfo.InvariantCulture);
    
    public bool IsAnimating => animationCoroutine != null;

    private void Awake() {
        DETimeSettingsObserver.Instance.AddSubscriber(this);
        clockRectTransform = GetComponent<RectTransform>();
        // The parent rect is resized to the same width as the clock, so both stay in sync.
        dateTimeRectTransform = transform.parent ? transform.parent.GetComponent<RectTransform>() : null;

        // The grandparent is the layout container whose width is recomputed from its children; all
        // three container references stay null when there is no grandparent.
        if (transform.parent && transform.parent.parent) {
            Transform containerTransform = transform.parent.parent;
            clockContainerRectTransform = containerTransform.GetComponent<RectTransform>();
            clockContainerLayoutGroup = containerTransform.GetComponent<HorizontalLayoutGroup>();
            clockContainerLayoutElement = containerTransform.GetComponent<LayoutElement>();
        }
        
        fontApplier = clockText.GetComponent<LocalizedFontApplier>();
        if (fontApplier) {
            // A font swap changes glyph widths, so the layout is refitted whenever a localized
            // font is applied.
            fontApplier.FontApplied += ResizeToFitText;
        }
    }

    void Start() {
        // Start the timer
        lastUpdateTime = DateTime.Now;
        UpdateTime();
    }

    private void OnDestroy() {
        DETimeSettingsObserver.Instance.DeleteSubscriber(this);
        if (fontApplier != null) {
            fontApplier.FontApplied -= ResizeToFitText;
        }
    }

    /// <summary>
    /// Throttles on DateTime.Now, while the value shown comes from SaveDataManager, so the
    /// displayed game time can advance at any rate.
    /// </summary>
    private void Update() {
        // Check if a second has passed and if we're not overridden or animating
        if (DateTime.Now - lastUpdateTime < TimeSpan.FromSeconds(1) || IsTimeFrozen || IsTimeOverriden || IsAnimating)
            return;
        
        // Update the time
        UpdateTime();

        // Reset the timer
        lastUpdateTime = DateTime.Now;
    }

    private void UpdateTime() {
        var currentDateTime = SaveDataManager.Instance.GetCurrentDateTime();
        clockText.text = FormatClockTime(currentDateTime);
        ResizeToFitText();
    }

    private void HighlightTime() {
        clockText.color = Color.red;
    }
    
    private void RestoreTimeUI(){
        clockText.color = Color.black;
    }
    
    /// <summary>
    /// When animated, the animation starts from the current override if there is one, otherwise
    /// from the current game time, so consecutive overrides animate from what is on screen.
    /// </summary>
    private void OverrideDateTime(DateTime newDateTime, bool animated, float animationSpeed) {
        if (animated) {
            var currentDateTimeForAnim = IsTimeOverriden ? overridenDateTime : SaveDataManager.Instance.GetCurrentDateTime();
            StartAnimatedOverride(currentDateTimeForAnim, newDateTime, animationSpeed);
        }
        else {
            // An immediate override cancels any running animation so it cannot overwrite the new
            // value on a later frame.
            StopAnimation();
            overridenDateTime = newDateTime;
            IsTimeOverriden = true;
            clockText.text = FormatClockTime(overridenDateTime);
            ResizeToFitText();
        }
    }
    
    public void StopAnimation() {
        if (animationCoroutine != null) {
            StopCoroutine(animationCoroutine);
            animationCoroutine = null;
        }
    }
    
    private void StartAnimatedOverride(DateTime fromDateTime, DateTime toDateTime, float speedMultiplier) {
        // Stop any existing animation
        StopAnimation();

        // Start new animation
        animationCoroutine = StartCoroutine(AnimateTimeCoroutine(fromDateTime, toDateTime, speedMultiplier));
    }
    
    /// <summary>
    /// With speedMultiplier 1 the animation lasts about one second, and 2 halves that. From 10:00
    /// to 12:00, totalSeconds is 7200; at elapsedTime 0.5 SmoothStep gives 0.5, so 3600 seconds are
    /// added and 11:00 is shown. A target earlier than the start gives a negative span, and the
    /// clock runs backwards.
    /// </summary>
    IEnumerator AnimateTimeCoroutine(DateTime fromDateTime, DateTime toDateTime, float speedMultiplier) {
        double totalSeconds = (toDateTime - fromDateTime).TotalSeconds;
        float elapsedTime = 0f;

        while (elapsedTime < 1f)
        {
            elapsedTime += Time.deltaTime * speedMultiplier;
            float slowerT = Mathf.SmoothStep(0, 1, Mathf.Clamp01(elapsedTime));

            // Interpolate seconds
            double secondsToAdd = totalSeconds * slowerT;
            DateTime currentAnimatedDateTime = fromDateTime.AddSeconds(secondsToAdd);

            overridenDateTime = currentAnimatedDateTime;
            // Setting the override flag every frame keeps Update from writing the game time over
            // the animation. The flag stays set afterwards, so the final value is held until
            // RestoreDefaultDateTime.
            IsTimeOverriden = true;
            clockText.text = FormatClockTime(currentAnimatedDateTime);
            ResizeToFitText();

            yield return null; // Wait for next frame
        }

        // Set final value
        overridenDateTime = toDateTime;
        clockText.text = FormatClockTime(toDateTime);
        ResizeToFitText();

        // Clearing the handle makes IsAnimating false again, which lets Update resume once nothing
        // else blocks it.
        animationCoroutine = null;
    }
    
    public void RestoreDefaultDateTime(bool animated = false, float animationSpeed = 1f) {
        // The target game time is read once here; an animated restore moves toward this snapshot,
        // and normal ticking catches up once the animation ends.
        var defaultDateTime = SaveDataManager.Instance.GetCurrentDateTime();
        
        // An animated restore only happens when an override is active; otherwise there is no shown
        // override to animate from and the clock jumps straight to the game time.
        if (animated && IsTimeOverriden) {
            var fromDateTime = overridenDateTime;
            // The override is cleared before the animation starts, so only IsAnimating holds
            // Update off during the restore.
            IsTimeOverriden = false;
            overridenDateTime = default;

            StopAnimation();
            animationCoroutine = StartCoroutine(AnimateRestoreCoroutine(fromDateTime, defaultDateTime, animationSpeed));
        }
        else {
            StopAnimation();
            IsTimeOverriden = false;
            overridenDateTime = default;
            clockText.text = FormatClockTime(defaultDateTime);
            ResizeToFitText();
        }
    }
    
    IEnumerator AnimateRestoreCoroutine(DateTime fromDateTime, DateTime toDateTime, float speedMultiplier) {
        double totalSeconds = (toDateTime - fromDateTime).TotalSeconds;
        float elapsedTime = 0f;

        // Same easing and timing as AnimateTimeCoroutine, but the override state is left
        // untouched.
        while (elapsedTime < 1f) {
            elapsedTime += Time.deltaTime * speedMultiplier;
            float slowerT = Mathf.SmoothStep(0, 1, Mathf.Clamp01(elapsedTime));

            // Interpolate seconds
            double secondsToAdd = totalSeconds * slowerT;
            DateTime currentAnimatedDateTime = fromDateTime.AddSeconds(secondsToAdd);

            clockText.text = FormatClockTime(currentAnimatedDateTime);
            ResizeToFitText();

            yield return null;
        }

        // Ensure final state is the actual current game time
        clockText.text = FormatClockTime(toDateTime);
        ResizeToFitText();

        animationCoroutine = null;
    }
    

    public void ReceiveMessage(DETimeSettingsEvent deEvent) {
        switch (deEvent.EventType) {
            // DisableTimeInteractions and HighlightTime both turn the text red; only
            // RestoreDefaultDateTime sets it back to black.
            case DETimeSettingsType.DisableTimeInteractions:
                HighlightTime();
                break;
            case DETimeSettingsType.SetDateTime:
                OverrideDateTime(deEvent.dateTime, deEvent.animated, deEvent.animationSpeed);
                break;
            case DETimeSettingsType.RestoreDefaultDateTime:
                RestoreDefaultDateTime(deEvent.animated, deEvent.animationSpeed);
                // The colour is reset immediately, even while an animated restore is still
                // running.
                RestoreTimeUI();
                break;
            case DETimeSettingsType.HighlightTime:
                clockText.color = Color.red;
                break;
            default:
                // Any event type not handled above throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ResizeToFitText() {
        if (!clockText || !clockRectTransform)
            return;
        // Forces TextMeshPro to rebuild the mesh so preferredWidth reflects the text just assigned
        // rather than the previous one.
        clockText.ForceMeshUpdate();
        float preferredWidth = clockText.preferredWidth;
        clockRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredWidth);

        // Force DateTime Sync
        if (dateTimeRectTransform) {
            dateTimeRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredWidth);
        }
        
        // Force Container Fit
        if (clockContainerRectTransform && clockContainerLayoutGroup) {
            int leftPadding = clockContainerLayoutGroup.padding.left;
            int rightPadding = clockContainerLayoutGroup.padding.right;
            float spacing = clockContainerLayoutGroup.spacing;
            
            float totalChildWidth = 0f;
            int activeChildCount = 0;

            // Only active children that take part in layout count. sizeDelta.x equals a child's
            // width when its horizontal anchors coincide.
            foreach (RectTransform child in clockContainerRectTransform) {
                if (!child.gameObject.activeSelf)
                    continue;

                LayoutElement layoutElement = child.GetComponent<LayoutElement>();
                if (layoutElement && layoutElement.ignoreLayout)
                    continue;

                totalChildWidth += child.sizeDelta.x;
                activeChildCount += 1;
            }

            // Width = left padding + child widths + spacing between children + right padding. For
            // example, padding 10 and 10, spacing 5, and children of 80 and 40 give 10 + 120 + 5 +
            // 10 = 145.
            float spacingTotal = activeChildCount > 1 ? spacing * (activeChildCount - 1) : 0f;
            float targetContainerWidth = leftPadding + totalChildWidth + spacingTotal + rightPadding;

            if (clockContainerLayoutElement) {
                // Setting the LayoutElement preferred width stops an enclosing layout group from
                // overriding the width set below.
                clockContainerLayoutElement.preferredWidth = targetContainerWidth;
            }
            clockContainerRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetContainerWidth);
        }
    }
}
