/*
 * Lists four audio channels, valued 0 to 3 in declaration order.
 */
namespace Audio
{
    public enum AudioChannel
    {
        Master,
        Music,
        SFX,
        Ambience,
    }
}
