/*
 * Next-room UI button states; Default is zero, Leave is one.
 */
namespace Program.Mall.UI
{
    public enum NextRoomsUIBUttonState
    {
        Default = 0,
        Leave = 1,
    }
}
