/*
 * Names the cave's save flags. Members take the values 0 to 16 by order, so inserting one
 * renumbers every later key.
 */
namespace Progress.SaveData
{
    public enum DECavePersistenceKeys
    {
        HasReadDEReadMe,
        HasSeenGuppyInitialCutscene,
        HasUnlockedGuppysJournal,
        HasFinishedCave,
        HasSeenMaxSecurityQuestions,
        HasWrittenGuppysSecondEntry,
        HasChosenTemplePath,
        HasOpenedLastHalibutChronologEntry,
        HasWrittenGuppysThirdEntry,
        R2AboutHasRenamedCorpse,
        R2AboutHasFocusedPassword,
        R2AboutHasFlattenedFile,
        IsDemoBuild,
        ActivateGuppyIntroEntry,
        HasWrittenGuppyFirstEntry,
        HasVisitedHelpUsFind,
        FilesUnlocked,
    }
}
