/*
 * Builds one clickable row of a dropdown list menu: it sets the row's label, optional icon and
 * enabled state, sizes the row's LayoutElement, and restyles its Button when a theme event
 * arrives. SetupListMenuButton wires the click to the caller's action and then to the serialized
 * dismiss action. It then computes the row width from the layout group's padding and spacing, the
 * toggle image's preferred width and the label's preferred width. Later font or localized-text
 * changes rerun that width calculation and then call the resize callback given to setup, so a
 * parent can re-lay out its rows. OnDestroy cleans up the ThemeHandler made in Awake and detaches
 * the font and localization listeners that setup added.
 */
using DEInput;
using Event;
using Localization;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Windows
{
    public class ListMenuRowController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [Header("UI References")]
        [SerializeField]
        TMP_Text title;
        [SerializeField]
        Button button;
        [SerializeField]
        UnityEvent dismissAction;
        [SerializeField]
        Image backgroundImage;
        [SerializeField]
        Image toggleImage;
        [SerializeField]
        Color disabledTextColor;
        [SerializeField]
        Color enabledTextColor;
        
        DETheme currentTheme;
        ThemeHandler themeHandler;
        [SerializeField]
        private HorizontalLayoutGroup horizontalLayoutGroup = default;
        private LocalizedFontApplier fontApplier;
        private LocalizeStringEvent localizeStringEvent;
        /// <summary>
        /// Set by SetupListMenuButton and may be null; it runs after every width recalculation
        /// caused by a font or localized-text change.
        /// </summary>
        private System.Action resizeCallback;

        private void Awake()
        {
            // The handler is given this row as its IThemeable and must exist before OnDestroy
            // calls Cleanup on it.
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }
        
        private void OnDestroy()
        {
            themeHandler.Cleanup();
            // These listeners exist only if SetupListMenuButton ran and found the components on
            // the title, so each one is checked for null before it is removed.
            if (fontApplier != null)
            {
                fontApplier.FontApplied -= OnResizeNeeded;
            }
            if (localizeStringEvent != null)
            {
                localizeStringEvent.OnUpdateString.RemoveListener(OnLocalizedTextChanged);
            }
        }

        private void CustomizeIconImage(Sprite sprite)
        {
            toggleImage.gameObject.SetActive(true);
            toggleImage.sprite = sprite;

            // Alpha is forced to 1 so the custom icon shows even if SetToggleUI earlier hid the
            // image by setting its alpha to 0.
            var imageColor = Color.white;
            imageColor.a = 1f;
            toggleImage.color = imageColor;
        }

        public void SetupListMenuButton(string text, UnityEvent action, bool isDisabled, Sprite customSprite = null, System.Action onResizeNeeded = null)
        {
            title.text = text;
            
            // Listeners fire in the order they were added, so the caller's action runs before
            // dismissAction on each click.
            button.onClick.AddListener(action.Invoke);
            button.onClick.AddListener(dismissAction.Invoke);
            
            // Unity's bool conversion treats a null or destroyed sprite as false, which leaves the
            // toggle image as it was.
            if (customSprite)
            {
                CustomizeIconImage(customSprite);
            }
            
            // This fixes width issue with TMP text
            title.ForceMeshUpdate();
            // Requires a LayoutElement on this object; GetComponent returns null otherwise and the
            // assignment throws.
            GetComponent<LayoutElement>().preferredWidth = CalculateRowWidth();

            // The flag is inverted: isDisabled true means the button is made non-interactable and
            // the label uses disabledTextColor.
            SetEnabled(!isDisabled);
            
            // Store callback for future resize needs
            resizeCallback = onResizeNeeded;
            
            // Subscribe to font application events to recalculate width when fonts are applied
            fontApplier = title.GetComponent<LocalizedFontApplier>();
            if (fontApplier != null)
            {
                fontApplier.FontApplied += OnResizeNeeded;
            }
            
            // Subscribe to localized string changes to recalculate width when text changes
            localizeStringEvent = title.GetComponent<LocalizeStringEvent>();
            if (localizeStringEvent != null)
            {
                localizeStringEvent.OnUpdateString.AddListener(OnLocalizedTextChanged);
            }
        }

        /// <summary>
        /// The new string is ignored; the width is measured from the title component itself after
        /// ForceMeshUpdate.
        /// </summary>
        private void OnLocalizedTextChanged(string text)
        {
            RecalculateWidth();
            resizeCallback?.Invoke();
        }
        
        private void OnResizeNeeded()
        {
            RecalculateWidth();
            resizeCallback?.Invoke();
        }

        /// <summary>
        /// Only alpha changes, so the sprite and RGB set by CustomizeIconImage stay; false hides
        /// the image by making it fully transparent.
        /// </summary>
        public void SetToggleUI(bool isToggled)
        {
            var color = toggleImage.color;
            color.a = isToggled ? 1 : 0;
            toggleImage.color = color;
        }

        /// <summary>
        /// Invokes the click listeners directly, so it does not go through the Button's own
        /// interactable check.
        /// </summary>
        public void OnClick()
        {
            button.onClick.Invoke();
        }
        
        /// <summary>
        /// Sends a synthetic pointer-enter event to this GameObject so its enter handlers react as
        /// if the pointer had entered.
        /// </summary>
        public void OnHover()
        {
            var pointerEventData = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(gameObject, pointerEventData, ExecuteEvents.pointerEnterHandler);
        }

        public float GetListMenuButtonContainerWidth()
        {
            return gameObject.GetComponent<LayoutElement>().preferredWidth;
        }

        public void RecalculateWidth()
        {
            // Rebuilding the text mesh first makes preferredWidth reflect the current text and
            // font.
            title.ForceMeshUpdate();
            GetComponent<LayoutElement>().preferredWidth = CalculateRowWidth();
        }

        /// <summary>
        /// Example: padding 8 + 8, toggle width 16, spacing 4 and title 100 give 136. A toggle
        /// image without a LayoutElement adds 0, but the spacing is still counted.
        /// </summary>
        private float CalculateRowWidth()
        {
            var horizontalPadding = horizontalLayoutGroup.padding.left + horizontalLayoutGroup.padding.right;
            var horizontalSpacing = horizontalLayoutGroup.spacing;
            var toggleImageLayoutElement = toggleImage.GetComponent<LayoutElement>();
            var toggleImageLayoutElementWidth = toggleImageLayoutElement != null ? toggleImageLayoutElement.preferredWidth : 0;

            var listMenuButtonControllerWidth = horizontalPadding + toggleImageLayoutElementWidth + horizontalSpacing;
            listMenuButtonControllerWidth += title.preferredWidth; // Dynamic to title size
            return listMenuButtonControllerWidth;
        }

        public void DismissAction()
        {
            var inputController = InputController.Instance;
            // Restores the label color for the current interactable state, which undoes the white
            // hover color, before closing context menus.
            title.color = button.interactable ? enabledTextColor : disabledTextColor;
            inputController.DisableContextMenus();
        }

        /// <summary>
        /// Hover colors apply only while interactable, so disabled rows keep disabledTextColor.
        /// </summary>
        public void HoverTextColor()
        {
            if (button.interactable)
            {
                title.color = Color.white;
            }
        }

        public void ExitHoverTextColor()
        {
            if (button.interactable)
            {
                // Leaving hover sets plain black rather than enabledTextColor.
                title.color = Color.black;
            }
        }
        
        public void OnPointerUp()
        {
        }

        public void SetEnabled(bool isEnabled)
        {
            button.interactable = isEnabled;
            title.color = button.interactable ? enabledTextColor : disabledTextColor;
        }

        /// <summary>
        /// Highlighted, pressed and selected share PrimaryActive. Unset ColorBlock fields such as
        /// fadeDuration stay at their zero default, so color transitions are immediate.
        /// </summary>
        public void ApplyTheme(DETheme theme)
        {
            currentTheme = theme;

            // ListMenuRowController only uses hover colors when Interactable
            var colorBlock = new ColorBlock
            {
                normalColor = currentTheme.DefaultBg,
                highlightedColor = currentTheme.PrimaryActive,
                pressedColor = currentTheme.PrimaryActive,
                selectedColor = currentTheme.PrimaryActive,
                disabledColor = currentTheme.DisabledColor,
                colorMultiplier = 1f,
            };
            button.colors = colorBlock;
        }

        /// <summary>
        /// Every theme event replaces the button's colors with ones built from the event's theme.
        /// </summary>
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
