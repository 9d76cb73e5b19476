/*
 * Time settings actions: disable interactions, set or restore date-time, highlight time.
 */
namespace Event
{
    public enum DETimeSettingsType
    {
        DisableTimeInteractions,
        SetDateTime,
        RestoreDefaultDateTime,
        HighlightTime,
    }
}
