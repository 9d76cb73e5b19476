/*
 * File context-menu entries, a Separator among them, with explicit values 0–9; Rename is the
 * default.
 */
namespace OS
{
    public enum SubmenuActionType
    {
        Rename = 0,
        Duplicate = 1,
        Delete = 2,
        Properties = 3,
        Compress = 4,
        Separator = 5,
        Extract = 6,
        DEPRECATED_AboutFF = 7,
        Restore = 8,
        RestoreOriginal = 9
    }
}
