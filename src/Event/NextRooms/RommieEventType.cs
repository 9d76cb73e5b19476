/*
 * Events for entering or leaving rommie range, valued 0 and 1.
 */
namespace Event.NextRooms
{
    public enum RommieEventType
    {
        InRommieRange,
        OutOfRommieRange,
    }
}
