/*
 * Turn directions for tower UI; Right is zero, the default.
 */
namespace Program.Tower.UI
{
    public enum TurnDirection
    {
        Right = 0,
        Left = 1
    }
}
