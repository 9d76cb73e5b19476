namespace Event
{
    public enum CutsceneEventType
    {
        OnTutorialJournalEntryWritten,
    }
}
