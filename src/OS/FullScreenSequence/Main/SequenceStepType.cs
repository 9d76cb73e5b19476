/*
 * Step kinds in a full-screen sequence; Cutscene is the zero default.
 */
namespace OS.FullScreenSequence.Main
{
    public enum SequenceStepType
    {
        Cutscene = 0,
        Interactive = 1,
    }
}
