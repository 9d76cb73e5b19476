/*
 * Music player states; Playing is zero, the default for unset values.
 */
namespace OS.MusicManagement
{
    public enum MusicPlayerState
    {
        Playing = 0,
        Paused = 1,
        Stopped = 2
    }
}
