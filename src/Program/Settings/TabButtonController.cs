/*
 * A single tab in a tab group. It shows a title, marks its selected state by coloring its tab
 * image and hiding its bottom border, and passes clicks to its TabGroupController when its button
 * is interactable. Theme events recolor the button and borders and overwrite the selected and
 * deselected colors. tabGroup must be assigned before a click arrives.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SODefinitions.Themes;
using Event;

namespace Program.Settings
{
    public class TabButtonController : MonoBehaviour, IPointerClickHandler, IThemeable, 
        IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Button btn;
        [SerializeField] private TMP_Text tabTitle;

        [Header("Borders References")]
        [SerializeField] private Image leftBorder;
        [SerializeField] private Image rightBorder;
        [SerializeField] private Image topBorder;
        [SerializeField] private Image bottomBorder;

        [SerializeField] private Image tabImage;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Color deselectedColor;
        [SerializeField] private Color textDisabledColor;
        [SerializeField] private Color textEnabledColor;


        public TabGroupController tabGroup;
        private ThemeHandler themeHandler;

        private bool isInteractable;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            
            // Every tab starts with the deselected look; the group marks the chosen tab later.
            SetSelected(false);
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public void UpdateTabTitle(string title)
        {
            tabTitle.text = title;
        }

        public void SetIsInteractable(bool isTabInteractable)
        {
            isInteractable = isTabInteractable;
            btn.interactable = isInteractable;
            // The title color tracks interactability, so disabled tabs also look dimmed.
            tabTitle.color = isInteractable ? textEnabledColor : textDisabledColor;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Selectable.IsInteractable also checks parent CanvasGroups, so a tab can be blocked
            // even when SetIsInteractable(true) was called.
            if (btn.IsInteractable())
            {
                tabGroup.OnTabSelected(this);
            }
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(SODefinitions.Themes.DETheme deTheme)
        {
            btn.image.color = deTheme.DefaultBg;
            topBorder.color = deTheme.SecondaryInactive;
            bottomBorder.color = deTheme.SecondaryInactive;
            leftBorder.color = deTheme.SecondaryInactive;
            rightBorder.color = deTheme.SecondaryInactive;

            // These overwrite the inspector colors; the tab image keeps its old color until the
            // next SetSelected call.
            selectedColor = deTheme.DefaultBg;
            deselectedColor = deTheme.Tertiary;
        }

        public void SetSelected(bool selected)
        {
            tabImage.color = selected ? selectedColor : deselectedColor;
            // Hiding the bottom border on the selected tab visually joins it to the content below.
            bottomBorder.enabled = !selected;
        }
    }
}
