/*
 * Two states for a cursor settings item; Unlocked is the zero default.
 */
namespace Settings
{
    public enum CursorSettingsItemState
    {
        Unlocked,
        Locked,
    }
}
