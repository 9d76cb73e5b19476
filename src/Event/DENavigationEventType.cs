/*
 * Navigation event kinds for moving up, back or forward.
 */
namespace Event
{
    public enum DENavigationEventType
    {
        Up,
        Back,
        Forward,
    }
}
