/*
 * Colors a slider's parts from the current theme: the empty track gets Tertiary, the filled
 * portion gets SecondaryInactive and the handle gets Accent. A ThemeHandler is created in Awake
 * and cleaned up in OnDestroy, and each theme event that reaches ReceiveMessage reapplies these
 * colors.
 */
using Event;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;

namespace Windows
{
    public class SliderController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField]
        private Image fillEmptyBackgroundImage = null;
        [SerializeField]
        private Image fillBackgroundImage = null;
        [SerializeField]
        private Image handleImage = null;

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
            fillEmptyBackgroundImage.color = deTheme.Tertiary;
            handleImage.color = deTheme.Accent;
            fillBackgroundImage.color = deTheme.SecondaryInactive;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
