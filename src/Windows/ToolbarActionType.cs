/*
 * Kinds of toolbar entry, among them navigation buttons, an address bar, a separator, and entries
 * such as Rename, Delete and Duplicate.
 */
namespace Windows
{
    public enum ToolbarActionType
    {
        AddressBar,
        Back,
        Forward,
        Properties,
        Empty,
        Restore,
        Up,
        Refresh,
        Rename,
        FileFlattener,
        RestoreOriginal,
        Delete,
        Duplicate,
        Separator,
        WbSrfFavorite,
        WbSrfSnapshots,
        WbSrfDownloads,
    }
}
