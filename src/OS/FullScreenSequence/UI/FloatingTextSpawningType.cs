/*
 * Text spawn positions numbered from 1, so default zero matches no member.
 */
namespace OS.FullScreenSequence.UI
{
    public enum FloatingTextSpawningType
    {
        Centered = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomRight = 4,
        BottomLeft = 5,
        FloatingCharBox = 6

    }
}
