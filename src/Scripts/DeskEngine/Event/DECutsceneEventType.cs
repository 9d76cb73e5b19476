namespace Event
{
    public enum DECutsceneEventType
    {
        CutsceneStarted,
        CutsceneFinished,
        CutsceneCompleted,
        StopTracking,
        Stopped,
    }
}
