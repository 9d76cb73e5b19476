/*
 * Gives the Red, Blue or Yellow sprite filter choice; Red is the zero default.
 */
namespace SODefinitions
{
    public enum ColorLensSpriteFilter
    {
        Red,
        Blue,
        Yellow,
    }
}
