/*
 * Runs one color swatch button in a picker and keeps its colors in step with the theme. Awake
 * builds and initializes a ThemeHandler and paints the swatch with the color set in the inspector.
 * Theme events pass through ReceiveMessage to ApplyTheme, which colors the lower border and stores
 * the active color for later. SelectColor paints the selection border with that stored color, and
 * DeselectColor makes it transparent. OnDestroy releases the handler.
 */
using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace Program.Sketchy
{
    public class SketchyColorButtonController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Button button;
        [SerializeField] private Color buttonColor;
        [SerializeField] private Image colorImage;
        [SerializeField] private Image selectedBorder;
        [SerializeField] private Image lowerBorderImage;
        [SerializeField] private Image splashImage;
        private ThemeHandler themeHandler;
        /// <summary>
        /// Until ApplyTheme runs, this holds the default all-zero Color, so SelectColor would draw
        /// a transparent border.
        /// </summary>
        private Color selectionColor;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            // Only the swatch image takes buttonColor; GetButtonColor returns the same serialized
            // value.
            colorImage.color = buttonColor;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            lowerBorderImage.color = deTheme.Tertiary;
            selectionColor = deTheme.PrimaryActive;
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public Button GetButton()
        {
            return button;
        }

        public void SetColorButtonActive(bool isActive)
        {
            // Hides the swatch and disables clicks together, so an inactive button shows nothing
            // and cannot be pressed.
            colorImage.gameObject.SetActive(isActive);
            button.interactable = isActive;
        }

        public void SetSplashImage(Sprite sprite)
        {
            splashImage.sprite = sprite;
        }

        public void ShowSplashImage()
        {
            splashImage.gameObject.SetActive(true);
        }

        public void HideSplashImage()
        {
            splashImage.gameObject.SetActive(false);
        }
        public void SelectColor()
        {
            selectedBorder.color = selectionColor;
        }

        public void DeselectColor()
        {
            // Clear keeps the border object active but invisible, so selecting again only has to
            // change its color.
            selectedBorder.color = Color.clear;
        }

        public Color GetButtonColor()
        {
            return buttonColor;
        }
    }
}
