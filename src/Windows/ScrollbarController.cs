using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace Windows
{
    /// <summary>
    /// Applies theme colours to a scrollbar's track, lower border and thumb states.
    /// </summary>
    public class ScrollbarController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField]
        private Scrollbar scrollbar = null;
        [Space]
        // We are keeping these as separate images because there could be situations in the future where they don't match color
        [SerializeField]
        private Image scrollbarImage = null; // This is the area where the thumb moves within
        [SerializeField]
        private Image scrollbarLowerBorder = null; // This is the area that masks clipped children within the viewport

        ThemeHandler themeHandler;
        
        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }
        
        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public void ApplyTheme(DETheme deTheme)
        {
            // The track and lower border share the tertiary colour. The thumb goes from DefaultBg
            // to Tertiary on hover and to SecondaryInactive while pressed.
            scrollbarImage.color = deTheme.Tertiary;
            scrollbarLowerBorder.color = deTheme.Tertiary;

            var colorBlock = new ColorBlock
            {
                normalColor = deTheme.DefaultBg,
                highlightedColor = deTheme.Tertiary,
                pressedColor = deTheme.SecondaryInactive,
                selectedColor = deTheme.DefaultBg,
                disabledColor = deTheme.DisabledColor,
                colorMultiplier = 1f,
            };
            scrollbar.colors = colorBlock;
        }
        
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
