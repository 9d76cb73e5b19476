/*
 * Modes a window can run in: normal, blocking or cutscene.
 */
namespace Windows
{
    public enum WindowMode
    {
        Normal,
        Blocking,
        Cutscene,
    }
}
