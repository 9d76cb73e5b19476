/*
 * Screensaver ids with explicit values; none has 2, and Text, at zero, is the default.
 */
namespace OS.ScreenSaver
{
    public enum DEScreenSaver
    {
        Text = 0,
        Maze = 1,
        TextBounce = 3,
        Stardust = 4,
        Pipes = 5,
        TextRain = 6,
        Aquarium = 7,
        Aurora = 8,
        MaxFullScreenSequence = 9,
        AdminInterludeFullScreenSequence = 10,
        SafeModeFullScreenSequence = 11,
    }
}
