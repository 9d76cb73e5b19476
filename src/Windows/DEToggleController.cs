/*
 * Themes a toggle's three images: the background and top border get fixed white and black, and
 * only the bottom border follows the theme's tertiary color.
 */
using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace Windows
{
    public class DEToggleController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [Header("UI References")]
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image topBorder;
        [SerializeField] private Image bottomBorder;
        
        private ThemeHandler themeHandler;

        private void Awake()
        {
            // Initialize runs in Awake and Cleanup runs in OnDestroy, so they bracket this
            // component's lifetime.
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
            backgroundImage.color = Color.white;
            topBorder.color = Color.black;
            bottomBorder.color = deTheme.Tertiary;
        }
    }
}
