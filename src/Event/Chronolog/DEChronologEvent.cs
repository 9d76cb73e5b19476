/*
 * Immutable chronolog message; the private constructor means events are only built through the
 * nested Sender, whose methods each create one event type and post it to DEChronologObserver.
 * Fields that a type does not use are filled with "", 0 or a fixed ChronologUser value, so
 * subscribers read only the fields that matter for the Type.
 */
using System.Collections.Generic;
using Program;
using Program.Chronolog;

namespace Event.Chronolog
{
    public class DEChronologEvent : DEEvent
    {
        public readonly DEChronologEventType Type;
        public readonly string SelectedEntryFilepath;
        public readonly ChronologUser ChronoUser;
        public readonly string WritingJournalButtonTitle;
        public readonly int WrittenJournalIndex;
        public readonly string CustomJournalTabTitle;
        public readonly List<string> PossibleEntryFilepathsToHighlight;

        /// <summary>
        /// possibleHighlightEntries defaults to null and is set only by SendHighlightAnyEntryEvent.
        /// </summary>
        private DEChronologEvent(DEChronologEventType eventType, string entryFilepath, ChronologUser chronoUser, string writingJournalButtonTitle, int writtenJournalIndex, string journalTabTitle, List<string> possibleHighlightEntries = null)
        {
            Type = eventType;
            SelectedEntryFilepath = entryFilepath;
            ChronoUser = chronoUser;
            WritingJournalButtonTitle = writingJournalButtonTitle;
            WrittenJournalIndex = writtenJournalIndex;
            CustomJournalTabTitle = journalTabTitle;
            PossibleEntryFilepathsToHighlight = possibleHighlightEntries;
        }

        public static class Sender
        {
            public static void SendEntrySelectedEvent(string entryFilepath, ChronologUser user)
            {
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.EntrySelected, entryFilepath, user, "", 0, ""));
            }
            
            public static void SendFinishedReadingEntryEvent(string entryFilepath)
            {
                // The user is fixed to Halibut whatever entry was read.
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.FinishedReadingEntry, entryFilepath, ChronologUser.Halibut, "", 0, ""));
            }
            
            public static void SendUnlockJournalTabEvent(ChronologUser user)
            {
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.UnlockJournalTab, "", user, "", 0, ""));
            }
            
            public static void SendHighlightJournalTabEvent(ChronologUser user)
            {
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.HighlightJournalTab, "", user, "", 0, ""));
            }
            
            public static void SendSpawnWritingJournalButtonEvent(int index, string buttonTitle, string unlockedJournalFilepath)
            {
                // The unlocked journal filepath goes into SelectedEntryFilepath and the index into
                // WrittenJournalIndex.
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.SpawnWritingJournalButton, unlockedJournalFilepath, ChronologUser.Halibut, buttonTitle, index, ""));
            }
            
            public static void SendDidClickOnJournalDialogButtonEvent(int indexWritten)
            {
                // The clicked index travels in WrittenJournalIndex with a fixed Halibut user.
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.DidClickOnJournalDialogButton, "", ChronologUser.Halibut, "", indexWritten, ""));
            }
            
            public static void SendDidSelectJournalTabEvent(ChronologUser user)
            {
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.DidSelectJournalTab, "", user, "", 0, ""));
            }
            
            public static void SendCustomizeJournalTabEvent(ChronologUser user, string customTitle)
            {
                // The custom title goes into CustomJournalTabTitle, not WritingJournalButtonTitle.
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.CustomizeJournalTabText, "", user, "", 0, customTitle));
            }
            
            public static void SendHighlightEntryEvent(string entryFilepath, ChronologUser user)
            {
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.HighlightUnlockedEntry, entryFilepath, user, "", 0, ""));
            }
            
            public static void SendHighlightAnyEntryEvent(List<string> entryFilepaths, ChronologUser user)
            {
                // The list reference itself is stored, so changes the caller makes to it after
                // sending are visible to subscribers.
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.HighlightAnyUnlockedEntry, "", user, "", 0, "", entryFilepaths));
            }
            
            public static void SendHighlightWritingEntryEvent()
            {
                // Takes no arguments; the user is fixed to Guppy.
                DEChronologObserver.Instance.SendMessage(new DEChronologEvent(DEChronologEventType.HighlightWritingEntry, "", ChronologUser.Guppy, "", 0, ""));
            }
        }
    }
}
