/*
 * Drives one entry in a hover menu. SetupNextRoomOption stores the text, the click and hover
 * callbacks, an optional parent entry and the sub-option objects, and it reserves layout space for
 * a GO label. Hover enter and exit recolor the entry and show or hide the GO label. Hovering a
 * child re-hovers its parent, so the whole path stays highlighted. IsEnabled gates clicks and
 * hover visuals but not the enter and exit callbacks. Width helpers let a caller measure the
 * natural content width, set the entry's width and place sub-options at that width.
 */
using System;
using System.Collections.Generic;
using Audio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Program.Mall.UI
{
    public class NextRoomOptionController : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text optionLabel;

        [SerializeField]
        private TMP_Text goLabel;

        [SerializeField]
        private Image optionIcon;

        [SerializeField]
        private Image optionBackgroundImage;

        [SerializeField, Tooltip("Horizontal breathing room reserved between the option label and the GO label.")]
        private float goLabelSpacing = 50f;

        [SerializeField]
        private HorizontalLayoutGroup horizontalLayoutGroup;

        /// <summary>
        /// Setup never sets this, so it defaults to false. Callers must enable the option before
        /// clicks or hover highlighting take effect.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Replaced by SetupNextRoomOption, where a null argument becomes an empty list. That lets
        /// DisableSubOptions and RepositionSubOptions iterate without null checks.
        /// </summary>
        private List<GameObject> subOptions = new();

        private Action<GameObject> pointerEnterCallbackAction;
        private Action<GameObject> pointerExitCallbackAction;
        private Action pointerDownAction;

        /// <summary>
        /// Optional parent entry. Entering this option also calls the parent's OnPointerEnter,
        /// which in turn walks up any further ancestors.
        /// </summary>
        private NextRoomOptionController parent;

        private bool shouldShowGoLabel;

        // Extra width added to the GO label's preferred width.
        private const float GoLabelHorizontalPadding = 8f;

        // Right-padding the prefab started with, so reserving GO space can be added on top of it.
        private int basePaddingRight;

        /// <summary>
        /// Caches the prefab's right padding before any setup changes it. ReserveGoLabelSpace then
        /// adds to this original value, so repeated setups do not stack reservations.
        /// </summary>
        private void Awake()
        {
            if (!horizontalLayoutGroup)
            {
                horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
            }

            if (horizontalLayoutGroup)
            {
                basePaddingRight = horizontalLayoutGroup.padding.right;
            }
        }

        public void SetupNextRoomOption(string optionText, Action pointerDownAction,
            Action<GameObject> pointerEnterCallbackAction,
            Action<GameObject> pointerExitCallbackAction, bool showIcon = false, bool shouldShowGoLabel = false,
            NextRoomOptionController parent = null, List<GameObject> subOptions = null)
        {
            optionLabel.text = optionText;
            // Word wrapping and margins are switched off so that GetPreferredValues measures each
            // label as one unwrapped line.
            optionLabel.enableWordWrapping = false;
            optionLabel.margin = Vector4.zero;
            goLabel.enableWordWrapping = false;
            goLabel.margin = Vector4.zero;
            // This is assigned before ReserveGoLabelSpace runs, because that method reads it to
            // decide whether to reserve room.
            this.shouldShowGoLabel = shouldShowGoLabel;
            this.pointerDownAction = pointerDownAction;
            this.pointerEnterCallbackAction = pointerEnterCallbackAction;
            this.pointerExitCallbackAction = pointerExitCallbackAction;
            optionIcon.gameObject.SetActive(showIcon);
            // With an icon shown, the layout group stops driving child widths, which leaves the
            // icon's own width in place.
            horizontalLayoutGroup.childControlWidth = !showIcon;
            // Reserve horizontal space for the GO label when it will be shown, otherwise keep the base padding.
            ReserveGoLabelSpace();

            this.subOptions = subOptions ?? new List<GameObject>();
            this.parent = parent;

            // The GO label starts hidden. Its space is already reserved in the padding, but the
            // label itself appears only on hover.
            goLabel.gameObject.SetActive(false);
        }

        public void SetOptionIcon(Sprite newIcon)
        {
            optionIcon.sprite = newIcon;
        }

        public void OnPointerDown()
        {
            if (!IsEnabled)
            {
                return;
            }

            pointerDownAction?.Invoke();
        }

        public void OnPointerEnter()
        {
            // The enter callback fires even for disabled options, so listeners hear about hovers
            // that the option itself ignores.
            pointerEnterCallbackAction?.Invoke(gameObject);

            if (!IsEnabled)
            {
                return;
            }

            // Recursing into the parent keeps every ancestor highlighted and showing its GO label
            // while a sub-option is hovered.
            if (parent)
            {
                parent.OnPointerEnter();
            }

            goLabel.gameObject.SetActive(shouldShowGoLabel);
            if (shouldShowGoLabel)
            {
                // The label is resized on every show, so its width tracks its current text.
                ResizeGoLabelToFitContent();
            }

            optionBackgroundImage.color = UnityEngine.Color.white;
            goLabel.color = UnityEngine.Color.black;
            optionLabel.color = UnityEngine.Color.black;
        }

        public void OnPointerExit()
        {
            pointerExitCallbackAction?.Invoke(gameObject);

            if (!IsEnabled)
            {
                return;
            }

            // Restores the idle look of a translucent black background with white text. The GO
            // label keeps its black text color and is simply hidden.
            optionBackgroundImage.color = new UnityEngine.Color(0f, 0f, 0f, 0.7f);
            optionLabel.color = UnityEngine.Color.white;
            goLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Applies the same idle colors as OnPointerExit, but without the callback, the IsEnabled
        /// check or hiding the GO label.
        /// </summary>
        public void OnPointerExitVisual()
        {
            optionBackgroundImage.color = new UnityEngine.Color(0f, 0f, 0f, 0.7f);
            optionLabel.color = UnityEngine.Color.white;
        }

        public void DisableSubOptions()
        {
            subOptions.ForEach(option => { option.SetActive(false); });
        }

        public List<GameObject> GetSubOptions()
        {
            return subOptions;
        }

        public void DisableButton()
        {
            IsEnabled = false;
            // A failed parse falls back to white. With IsEnabled false, later clicks and hover
            // highlights do nothing.
            optionLabel.color = UnityEngine.ColorUtility.TryParseHtmlString("#808080", out var color)
                ? color
                : UnityEngine.Color.white;
        }

        public TMP_Text GetLabel()
        {
            return optionLabel;
        }

        // Natural width the option needs from the HorizontalLayoutGroup: icon (if visible) +
        // spacing + label, plus padding.
        public float GetPreferredContentWidth()
        {
            // Padding.right already includes any GO-label reservation. Example: a 40-wide icon,
            // spacing 10, a 120-wide label and padding 20 and 30 give 20+30+50+120 = 220.
            var iconWidth = optionIcon.gameObject.activeSelf
                ? optionIcon.rectTransform.sizeDelta.x + (horizontalLayoutGroup ? horizontalLayoutGroup.spacing : 0f)
                : 0f;
            var labelWidth = optionLabel.GetPreferredValues(optionLabel.text).x;
            if (!horizontalLayoutGroup)
            {
                return iconWidth + labelWidth;
            }

            var padding = horizontalLayoutGroup.padding;
            return padding.left + padding.right + iconWidth + labelWidth;
        }

        // Sets the option's own width only.
        public void SetOptionWidth(float width)
        {
            var rectTransform = (RectTransform)transform;
            // Only the width changes; the current height is kept.
            rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
        }

        public void RepositionSubOptions(float optionWidth)
        {
            foreach (var subOption in subOptions)
            {
                var rectTransform = (RectTransform)subOption.transform;
                // Each sub-option's anchored x is set to the given width so it sits beside this
                // option, and its y is kept.
                rectTransform.anchoredPosition = new Vector2(optionWidth, rectTransform.anchoredPosition.y);
            }
        }

        private float GetGoLabelPreferredWidth()
        {
            // Adds the fixed padding so the label has some slack beyond its measured text.
            return goLabel.GetPreferredValues(goLabel.text).x + GoLabelHorizontalPadding;
        }

        // Adds the GO-label width (plus spacing) to the horizontal layout group's right padding when
        // the label will be shown. Restored to the base padding when it won't be shown.
        private void ReserveGoLabelSpace()
        {
            if (!horizontalLayoutGroup)
            {
                return;
            }

            var padding = horizontalLayoutGroup.padding;
            // Rounded up because RectOffset holds integers. Example: spacing 50 and a GO label
            // measuring 30, plus 8 padding, give ceil(88) = 88, so the right padding becomes base
            // + 88.
            var extraRightPadding = shouldShowGoLabel
                ? Mathf.CeilToInt(goLabelSpacing + GetGoLabelPreferredWidth())
                : 0;
            horizontalLayoutGroup.padding =
                new RectOffset(padding.left, basePaddingRight + extraRightPadding, padding.top, padding.bottom);
        }

        // Sizes the GO label's width to its preferred text width.
        private void ResizeGoLabelToFitContent()
        {
            var goRectTransform = goLabel.rectTransform;
            goRectTransform.sizeDelta = new Vector2(GetGoLabelPreferredWidth(), goRectTransform.sizeDelta.y);
        }
    }
}
