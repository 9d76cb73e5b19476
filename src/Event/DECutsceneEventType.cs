/*
 * Cutscene event kinds marking a cutscene's start and its finish.
 */
namespace Event
{
    public enum DECutsceneEventType
    {
        CutsceneStarted,
        CutsceneFinished,
    }
}
