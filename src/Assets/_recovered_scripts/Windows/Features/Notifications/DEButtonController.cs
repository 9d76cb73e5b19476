using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace Windows
{
    /// <summary>
    /// A dialog button that follows the current theme.
    /// </summary>
    public class DEButtonController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Image backgroundImage;

        private ThemeHandler themeHandler;

        private void Awake()
        {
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
            if (backgroundImage) backgroundImage.color = deTheme.DefaultBg;
        }
    }
}
