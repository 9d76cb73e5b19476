/*
 * Loads Guppy's chronolog entries and changes the trigger condition key from
 * HasSeenGuppyInitialCutscene to HasWrittenGuppyFirstEntry on the two guppy1 entries. It then
 * writes the entries back.
 */
using Progress.Actions;
using Chronolog = Program.Chronolog;

namespace Progress
{
    /// <summary>
    /// Migrates the trigger condition of guppy's first text and its answer from an initial cutscene to
    /// agree with the prior conversation process.
    /// </summary>
    public class Guppy1ChronoMigration : DEAction
    {
        private const string CHRONOENTRIES_FOLDER_ID = "chronologEntries";
        private const string GUPPY1_FILEPATH = "guppyChrono/guppy1.res";
        private const string GUPPY1ANS_FILEPATH = "guppyChrono/guppy1_ans.res";
        private const string OLD_TRIGGERCONDITION = "HasSeenGuppyInitialCutscene";
        private const string NEW_TRIGGERCONDITION = "HasWrittenGuppyFirstEntry";

        public DEActionId ActionId { get; }
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            var chronoEntries = Files.FileIO.ReadChronologEntriesForUser(Chronolog.ChronologUser.Guppy);
            // If no entries are read, only an error naming the chronologEntries folder is logged,
            // and nothing is written.
            if (chronoEntries == null)
            {
                UnityEngine.Debug.LogError($"Couldn't find directory: {CHRONOENTRIES_FOLDER_ID}");
                yield break;
            }

            foreach (var entry in chronoEntries.fileList)
            {
                var filepath = entry.filepath;
                // Only these two exact paths are touched, and every other entry keeps its trigger
                // conditions.
                if (filepath == GUPPY1_FILEPATH || filepath == GUPPY1ANS_FILEPATH)
                {
                    foreach (var triggerCondition in entry.triggerConditions)
                    {
                        if (triggerCondition.persistenceKey == OLD_TRIGGERCONDITION)
                        {
                            // Assigning a field through the foreach variable compiles only because
                            // the condition is a reference type. The change therefore lands in
                            // chronoEntries itself and is saved below.
                            triggerCondition.persistenceKey = NEW_TRIGGERCONDITION;
                        }
                    }
                }
            }

            // The entries are written back even when no key matched.
            yield return Files.FileIO.WriteChronologEntriesForUser(Chronolog.ChronologUser.Guppy, chronoEntries);
        }
    }
}
