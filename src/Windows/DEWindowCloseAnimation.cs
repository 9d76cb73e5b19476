/*
 * Ways a window's close can be animated, passed to CloseWindow.
 */
namespace Windows
{
    public enum DEWindowCloseAnimation
    {
        None,
        Default,
        CloseButtonAnimation,
        CenterAnimation,
        SpinCloseAnimation,
        NoAnimation,
        Slide,
    }
}
