using Event;

namespace SODefinitions.Themes
{
    /// <summary>
    /// UI that follows the OS theme: subscribed to DEThemeEvent (see ThemeHandler) and repainted with ApplyTheme.
    /// </summary>
    public interface IThemeable : IDESubscriber<DEThemeEvent>
    {
        /// <summary>
        /// In the shown implementers this is called for each theme event, so it may run more than
        /// once.
        /// </summary>
        public void ApplyTheme(DETheme deTheme);
    }
}
