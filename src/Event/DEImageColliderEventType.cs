/*
 * Image collider event kinds: Enter, Stay, Exit, then Start at value 3.
 */
namespace Event
{
    public enum DEImageColliderEventType
    {
        Enter,
        Stay,
        Exit,
        Start,
    }
}
