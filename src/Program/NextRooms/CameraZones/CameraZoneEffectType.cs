/*
 * Camera-zone effect kinds; None is zero, the default for unset effects.
 */
namespace Program.NextRooms.CameraZones
{
    public enum CameraZoneEffectType
    {
        None = 0,
        Fade = 1
    }
}
