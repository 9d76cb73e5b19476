/*
 * Text screensaver styles; Rain is zero and therefore the default.
 */
namespace OS.ScreenSaver.Text
{
    public enum TextRainType
    {
        Rain = 0,
        Stardust = 1,
    }
}
