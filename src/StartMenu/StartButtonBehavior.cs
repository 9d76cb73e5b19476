/*
 * Keeps the taskbar start button wide enough for its localized label, and opens or closes the
 * start menu. Awake caches layout components and hooks ResizeToFitLabel to font-applied and
 * localized-string events from the label; OnDestroy unhooks them. Start sizes the button once,
 * then asynchronously builds the vertical bar text from a localized title plus the current user
 * string and hands it to the start menu. A press dismisses the menu if it is open and activates it
 * otherwise. The theme only recolors the button image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SODefinitions.Themes;
using Localization;
using Event;
using UnityEngine.Localization.Components;

namespace StartMenu
{
    public class StartButtonBehavior : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField]
        private StartMenuController startMenu;

        [SerializeField]
        private Button startButton;
        
        [SerializeField]
        private TMP_Text startButtonLabel;
        
        [SerializeField]
        private HorizontalLayoutGroup horizontalLayoutGroup;
        
        private ThemeHandler themeHandler;
        private LocalizedFontApplier fontApplier;
        private LocalizeStringEvent localizeStringEvent;
        private RectTransform rectTransform;
        private LayoutElement layoutElement;
        private RectTransform labelRectTransform;

        void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            
            rectTransform = GetComponent<RectTransform>();
            layoutElement = GetComponent<LayoutElement>();
            // The label may be unassigned. In that case no label events are hooked and
            // ResizeToFitLabel returns at once.
            labelRectTransform = startButtonLabel? startButtonLabel.GetComponent<RectTransform>() : null;
                
            if (startButtonLabel)
            {
                fontApplier = startButtonLabel.GetComponent<LocalizedFontApplier>();
                if (fontApplier)
                {
                    fontApplier.FontApplied += ResizeToFitLabel;
                }
                
                localizeStringEvent = startButtonLabel.GetComponent<LocalizeStringEvent>();
                if (localizeStringEvent)
                {
                    localizeStringEvent.OnUpdateString.AddListener(OnLocalizedTextChanged);
                }
            }
        }
        
        /// <summary>
        /// The resize runs synchronously before the first await; filling in the vertical bar text
        /// finishes later, once localization returns.
        /// </summary>
        async void Start()
        {
            ResizeToFitLabel();
            await PreloadStartMenuLocIds();
        }

        private async Cysharp.Threading.Tasks.UniTask PreloadStartMenuLocIds()
        {
            var verticalBarTitle = await Utils.LocalizationUtils.GetLocalizedSoftwareString("VerticalBar_Title");
            // The user string is appended directly, with no separator added here.
            verticalBarTitle += Progress.SaveDataManager.Instance.GetCurrentUserString();
            startMenu.PreConfigUserText(verticalBarTitle);
        }

        void OnDestroy()
        {
            themeHandler.Cleanup();
            
            if (fontApplier)
            {
                fontApplier.FontApplied -= ResizeToFitLabel;
            }
            
            if (localizeStringEvent)
            {
                localizeStringEvent.OnUpdateString.RemoveListener(OnLocalizedTextChanged);
            }
        }

        /// <summary>
        /// The new text is ignored; the resize measures the label mesh again instead.
        /// </summary>
        private void OnLocalizedTextChanged(string text)
        {
            ResizeToFitLabel();
        }

        public void OnButtonPress()
        {
            // Context menus are disabled on every press, whether the menu ends up opening or
            // closing.
            DEInput.InputController.Instance.DisableContextMenus();
            
            // Uses activeInHierarchy, so the menu counts as open only when it and all its parents
            // are active.
            if (startMenu.gameObject.activeInHierarchy)
            {
                startMenu.Dismiss();
                return;
            }

            startMenu.gameObject.SetActive(true);
        }

        private void ResizeToFitLabel()
        {
            if (!startButtonLabel || !rectTransform || !layoutElement)
                return;

            // Rebuilds the text mesh so that preferredWidth reflects newly applied text or fonts
            // before it is read.
            startButtonLabel.ForceMeshUpdate();

            if (labelRectTransform)
            {
                labelRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, startButtonLabel.preferredWidth);
            }
            var horizontalPaddingTotal = horizontalLayoutGroup.padding.left + horizontalLayoutGroup.padding.right;
            var totalSpacing = horizontalLayoutGroup.spacing;
            var totalChildWidth = 0f;
            var childCount = 0;

            // Walks only the button's direct children.
            foreach (RectTransform child in rectTransform)
            {
                if (!child.gameObject.activeSelf)
                    continue;

                // Children stretched across the full width are skipped, since their sizeDelta is
                // an offset from the parent rather than a width.
                if (Mathf.Approximately(child.anchorMin.x, 0f) && Mathf.Approximately(child.anchorMax.x, 1f))
                    continue;

                // The label counts toward spacing, but its width comes from preferredWidth below
                // rather than its sizeDelta.
                if (child.GetComponent<TMP_Text>() == startButtonLabel)
                {
                    childCount++;
                    continue;
                }
                
                totalChildWidth += child.sizeDelta.x;
                childCount++;
            }

            // Example: padding 8 and 8, spacing 4, a 20-wide icon and a 60-wide label give two
            // children, so one gap of 4 and a target of 16 + 20 + 4 + 60 = 100.
            var spacingTotal = (childCount > 1) ? totalSpacing * (childCount - 1) : 0f;
            var targetWidth = horizontalPaddingTotal + totalChildWidth + spacingTotal + startButtonLabel.preferredWidth;

            // Setting both the layout element and the rect keeps the parent layout and the
            // button's own size in agreement.
            layoutElement.preferredWidth = targetWidth;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
        }


        public void ApplyTheme(SODefinitions.Themes.DETheme deTheme)
        {
            startButton.image.color = deTheme.DefaultBg;
        }
        
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
