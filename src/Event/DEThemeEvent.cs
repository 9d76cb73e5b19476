/*
 * Wraps a single DETheme so it can be published as an event; it has no Sender.
 */
namespace Event
{
    public class DEThemeEvent : DEEvent
    {
        public SODefinitions.Themes.DETheme DETheme;

        public DEThemeEvent(SODefinitions.Themes.DETheme deTheme)
        {
            DETheme = deTheme;
        }
    }
}
