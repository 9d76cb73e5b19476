/*
 * Icon display states; Normal is zero, so default values read Normal.
 */
namespace Models
{
    public enum DEIconState
    {
        Normal = 0,
        Glitched = 1,
        Corrupted = 2,
    }
}
