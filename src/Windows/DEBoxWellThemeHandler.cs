/*
 * Tints one Image, the lower border of a box well, with the theme's tertiary color, whether
 * ApplyTheme is called directly or a DEThemeEvent arrives.
 */
using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace Windows
{
    public class DEBoxWellThemeHandler : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Image boxWellLowerBorder;

        private ThemeHandler themeHandler;

        private void Awake()
        {
            // The ThemeHandler is created in Awake and released in OnDestroy, so it lives exactly
            // as long as this component.
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            boxWellLowerBorder.color = deTheme.Tertiary;
        }
    }
}
