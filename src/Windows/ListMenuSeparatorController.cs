/*
 * Colors a list-menu separator image with the theme's SecondarySeparator color whenever a theme
 * event reaches ReceiveMessage. A ThemeHandler created in Awake and cleaned up in OnDestroy holds
 * the theme subscription.
 */
using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace Windows
{
    public class ListMenuSeparatorController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField]
        Image separatorImage;
        
        ThemeHandler themeHandler;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }
        
        private void OnDestroy()
        {
            themeHandler?.Cleanup();
        }
        
        public void ApplyTheme(DETheme deTheme)
        {
            separatorImage.color = deTheme.SecondarySeparator;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
