/*
 * Folder lock states; Open is zero, so unset values read Open.
 */
namespace Models
{
    public enum FolderState
    {
        Open = 0,
        Unlocked = 1,
        Locked = 2,
    }
}
