/*
 * Tab kinds; AddWindowTab hides Background tabs and may move non-User ones.
 */
namespace Windows
{
    public enum TaskbarTabType
    {
        User,
        Buffer,
        Background,
    }
}
