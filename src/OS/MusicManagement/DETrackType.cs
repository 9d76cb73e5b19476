/*
 * Music track categories; Desktop is zero and therefore the default.
 */
namespace OS.MusicManagement
{
    public enum DETrackType
    {
        Desktop = 0,
        Software = 1
    }
}
