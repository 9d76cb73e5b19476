/*
 * Sprite modes, Single or Multiple; Single is the zero default.
 */
namespace Models
{
    public enum DESpriteMode
    {
        Single = 0,
        Multiple = 1,
    }
}
