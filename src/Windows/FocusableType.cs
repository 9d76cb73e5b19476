/*
 * Kinds of focusable object; TaskbarController reports itself as Taskbar.
 */
namespace Windows
{
    public enum FocusableType
    {
        BlockingScreen,
        Window,
        Taskbar,
    }
}
