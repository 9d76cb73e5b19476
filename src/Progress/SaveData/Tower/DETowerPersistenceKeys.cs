/*
 * Names the tower's save keys, numbered 0 to 12 by order, so inserting a member shifts every later
 * value.
 */
namespace Progress.SaveData.Tower
{
    public enum DETowerPersistenceKeys
    {
        HasSeenPizarroNudgeAdminCipher,
        HasInitializedTowerPreviously,
        HasInstalledTower,
        HasWrittenGuppysSeventhEntry,
        HasShownTowerTopPizarroMessage,
        HasUnlockedAdminsJournal,
        HasSeenDEAnalysisCipher,
        HasSeenAdminInterludeCutscene,
        HasAdminInterludeCutsceneStarted,
        HasUnlockedAdminsProfilePassword,
        HasInputtedUnlockDEPassword,
        HasInstalledDE,
        InteractableState,
    }
}
