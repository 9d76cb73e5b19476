/*
 * Start and end markers for a cutscene; CutsceneStart is 0, so an unset value means start.
 */
namespace OS.FullScreenSequence.Cutscene
{
    public enum FFSCutsceneEventType
    {
        CutsceneStart,
        CutsceneEnd,
    }
}
