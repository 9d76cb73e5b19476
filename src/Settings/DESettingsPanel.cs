/*
 * Settings panels, General and Audio; General is the zero default.
 */
namespace Settings
{
    public enum DESettingsPanel
    {
        General,
        Audio,
    }
}
