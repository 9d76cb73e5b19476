/*
 * Kinds of checkpoint condition, explicitly numbered 0–25 with no gaps, so reordering members
 * leaves each id's integer unchanged; a new kind takes the next free number, and zero,
 * ProgramInstalled, is what an unset field reads as.
 */
namespace Progress
{
    public enum DEConditionId
    {
        ProgramInstalled = 0,
        PuzzleCompleted = 1,
        DirectoryUnlocked = 2,
        FileOpened = 3,
        LogOff = 4,
        LogIn = 5,
        MallObjectInteraction = 6,
        NavigateToTowerRoom = 7,
        NavigateToNextRoom = 8,
        FileFlattened = 9,
        FileUnflattened = 10,
        StuckOnMazeScreenSaver = 11,
        ScreenSaverActivated = 12,
        CheckBoolPersistenceValue = 13,
        PuzzleStarted = 14,
        HadRoomieConversation = 15,
        IsInNextRoomSection = 16,
        NotDemoBuild = 17,
        FileExists = 18,
        IsTowerInteractableEnabled = 19,
        StoryTellerFinishReading = 20,
        UnlockedChronologEntry = 21,
        WasteBinFileRecovered = 22,
        HasVisitedWebsite = 23,
        CheckTemplePathsBeaten = 24,
        CheckIntPersistenceValue = 25
    }
}
