/*
 * Eleven Chronolog event kinds, covering entry selection and reading, journal tab unlocking,
 * highlighting, selection and text, and writing entries.
 */
namespace Event.Chronolog
{
    public enum DEChronologEventType
    {
        EntrySelected,
        FinishedReadingEntry,
        UnlockJournalTab,
        HighlightJournalTab,
        SpawnWritingJournalButton,
        DidClickOnJournalDialogButton,
        DidSelectJournalTab,
        CustomizeJournalTabText,
        HighlightUnlockedEntry,
        HighlightAnyUnlockedEntry,
        HighlightWritingEntry,
    }
}
