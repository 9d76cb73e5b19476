/*
 * Speakers of full-screen text; DE_Daemon is the zero default.
 */
namespace OS.FullScreenSequence.UI
{
    public enum DEFSSSpeaker
    {
        DE_Daemon = 0,
        Max = 1,
        System = 2
    }
}
