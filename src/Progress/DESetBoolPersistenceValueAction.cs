/*
 * Writes one boolean flag into one of four persistence singletons, as an action with a DEActionId
 * and an Execute coroutine. The serialized repository field picks the store and, with it, which of
 * the four key fields is read; that key then picks one setter, which receives the serialized value
 * unchanged. All the work happens on the first step of Execute, before its single yield, so the
 * flag is written as soon as the coroutine is first advanced. Key or repository values with no
 * matching case leave every store untouched.
 */
using System;
using System.Collections;
using Event;
using Progress.SaveData;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Progress {
    /// <summary>
    /// Serializable lets the fields below be stored with the data that holds this action, so each
    /// instance carries its own repository, keys and value.
    /// </summary>
    [Serializable]
    public class DESetBoolPersistenceValueAction : DEAction
    {
        /// <summary>
        /// Chooses the branch of Execute, and only the key field that matches this choice is ever
        /// read. For example, with Mall selected, cavePersistenceKey, towerPersistenceKey and
        /// guppyPersistenceKey may hold any value without effect.
        /// </summary>
        [SerializeField] private DEPersistenceRepository repository;
        /// <summary>
        /// Read only when repository is Cave; selects which CavePersistenceRepository setter runs.
        /// </summary>
        [SerializeField] private DECavePersistenceKeys cavePersistenceKey;
        /// <summary>
        /// Read only when repository is Mall; its cases call setters on
        /// NextRoomsPersistenceRepository, since no repository in this method is named after the
        /// mall.
        /// </summary>
        [SerializeField] private DEMallPersistenceKeys mallPersistenceKey;
        /// <summary>
        /// Read only when repository is Tower; selects a TowerPersistenceRepository setter or a
        /// case that makes no call.
        /// </summary>
        [SerializeField] private DETowerPersistenceKeys towerPersistenceKey;
        /// <summary>
        /// Read only when repository is Guppy; selects which GuppyPersistenceRepository setter
        /// runs.
        /// </summary>
        [SerializeField] private DEGuppyPersistenceKeys guppyPersistenceKey;
        /// <summary>
        /// Passed unchanged to whichever setter is chosen, so the same action type both sets a flag
        /// with true and clears it with false.
        /// </summary>
        [SerializeField] private bool value;
        /// <summary>
        /// Fixed identifier for this action type, the same for every instance whatever key or value
        /// it holds.
        /// </summary>
        public Actions.DEActionId ActionId => Actions.DEActionId.SetBoolPersistenceValue;
        /// <summary>
        /// Constant false for every instance; no field of this action changes it.
        /// </summary>
        public bool IsDebugIgnorable => false;

        /// <summary>
        /// Because this is an iterator, none of the body runs when Execute is called; the switch
        /// executes on the first MoveNext of the returned enumerator. Each run makes one setter
        /// call on a singleton Instance with no read of the previous value.
        /// </summary>
        public IEnumerator Execute(){
            // A repository value outside the four cases matches nothing and falls through to the
            // yield with no write.
            switch (repository){
                case DEPersistenceRepository.Cave:
                    // Trace: repository Cave, cavePersistenceKey HasFinishedCave and value true
                    // lead to CavePersistenceRepository.Instance.SetHasFinishedCave(true), then
                    // the outer break and the yield.
                    switch (cavePersistenceKey){
                        case DECavePersistenceKeys.FilesUnlocked:
                            break;
                        case DECavePersistenceKeys.HasSeenGuppyInitialCutscene:
                            CavePersistenceRepository.Instance.SetHasSeenGuppyInitialCutscene(value);
                            break;
                        case DECavePersistenceKeys.HasUnlockedGuppysJournal:
                            CavePersistenceRepository.Instance.SetHasUnlockedGuppysJournal(value);
                            break;
                        case DECavePersistenceKeys.HasWrittenGuppysThirdEntry:
                            CavePersistenceRepository.Instance.SetHasWrittenGuppysThirdEntry(value);
                            break;
                        case DECavePersistenceKeys.HasFinishedCave:
                            CavePersistenceRepository.Instance.SetHasFinishedCave(value);
                            break;
                        case DECavePersistenceKeys.ActivateGuppyIntroEntry:
                            CavePersistenceRepository.Instance.SetActivateGuppyIntroEntry(value);
                            break;
                    }
                    // Every outer case ends in its own break because C# does not allow control to
                    // fall from one case section into the next.
                    break;
                case DEPersistenceRepository.Mall:
                    // Each Mall key maps to one NextRoomsPersistenceRepository setter whose name
                    // need not match the key: IsLockedOnScreenSaverMaze calls
                    // SetPlayerLockedInScreenSaverMaze, IsLoggedIn calls
                    // SetIsLoggedInIntoNextRooms, HasAllColorsInSketchy calls
                    // SetSketchyHasAllColors and GuppysNextRoomsSwitch calls
                    // SetIsGuppyNextRoomsModeOn.
                    switch (mallPersistenceKey){
                        case DEMallPersistenceKeys.HasUnlockedMaxsJournal:
                            NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(value);
                            break;
                        case DEMallPersistenceKeys.HasSeenMaxInitialCutscene:
                            NextRoomsPersistenceRepository.Instance.SetHasSeenMaxInitialCutscene(value);
                            break;
                        case DEMallPersistenceKeys.HasWrittenGuppysFourthEntry:
                            NextRoomsPersistenceRepository.Instance.SetHasWrittenGuppysFourthEntry(value);
                            break;
                        case DEMallPersistenceKeys.IsLockedOnScreenSaverMaze:
                            NextRoomsPersistenceRepository.Instance.SetPlayerLockedInScreenSaverMaze(value);
                            break;
                        case DEMallPersistenceKeys.IsLoggedIn:
                            NextRoomsPersistenceRepository.Instance.SetIsLoggedInIntoNextRooms(value);
                            break;
                        case DEMallPersistenceKeys.IsTimeMazeUnlocked:
                            NextRoomsPersistenceRepository.Instance.SetIsTimeMazeUnlocked(value);
                            break;
                        case DEMallPersistenceKeys.HasAllColorsInSketchy:
                            NextRoomsPersistenceRepository.Instance.SetSketchyHasAllColors(value);
                            break;
                        case DEMallPersistenceKeys.HasFullScreenSequenceStarted:
                            NextRoomsPersistenceRepository.Instance.SetHasFullScreenSequenceStarted(value);
                            break;
                        case DEMallPersistenceKeys.HasFullScreenSequenceFinish:
                            NextRoomsPersistenceRepository.Instance.SetHasFullScreenSequenceFinish(value);
                            break;
                        case DEMallPersistenceKeys.HasSeenLightsOffCutscene:
                            NextRoomsPersistenceRepository.Instance.SetHasSeenLightsOffCutscene(value);
                            break;
                        case DEMallPersistenceKeys.HasSeenElevatorCutscene:
                            NextRoomsPersistenceRepository.Instance.SetHasSeenElevatorCutscene(value);
                            break;
                        case DEMallPersistenceKeys.HasSeenNextRoomsTutorialDialog:
                            NextRoomsPersistenceRepository.Instance.SetHasSeenNextRoomsTutorialDialog(value);
                            break;
                        case DEMallPersistenceKeys.GuppysNextRoomsSwitch:
                            NextRoomsPersistenceRepository.Instance.SetIsGuppyNextRoomsModeOn(value);
                            break;
                    }
                    break;
                case DEPersistenceRepository.Tower:
                    // Only the keys from HasUnlockedAdminsJournal through HasInstalledDE reach
                    // TowerPersistenceRepository; the five cases before them end in break with no
                    // call, so selecting one of them leaves the tower store as it was.
                    switch (towerPersistenceKey){
                        case DETowerPersistenceKeys.HasSeenPizarroNudgeAdminCipher:
                            break;
                        case DETowerPersistenceKeys.HasInitializedTowerPreviously:
                            break;
                        case DETowerPersistenceKeys.HasInstalledTower:
                            break;
                        case DETowerPersistenceKeys.HasWrittenGuppysSeventhEntry:
                            break;
                        case DETowerPersistenceKeys.HasShownTowerTopPizarroMessage:
                            break;
                        case DETowerPersistenceKeys.HasUnlockedAdminsJournal:
                            TowerPersistenceRepository.Instance.SetHasUnlockedAdminsJournal(value);
                            break;
                        case DETowerPersistenceKeys.HasSeenDEAnalysisCipher:
                            TowerPersistenceRepository.Instance.SetHasSeenDEAnalysisCipher(value);
                            break;
                        case DETowerPersistenceKeys.HasSeenAdminInterludeCutscene:
                            TowerPersistenceRepository.Instance.SetHasSeenAdminInterludeCutscene(value);
                            break;
                        case DETowerPersistenceKeys.HasAdminInterludeCutsceneStarted:
                            TowerPersistenceRepository.Instance.SetHasAdminInterludeCutsceneStarted(value);
                            break;
                        case DETowerPersistenceKeys.HasUnlockedAdminsProfilePassword:
                            TowerPersistenceRepository.Instance.SetHasUnlockedAdminsProfilePassword(value);
                            break;
                        case DETowerPersistenceKeys.HasInputtedUnlockDEPassword:
                            TowerPersistenceRepository.Instance.SetHasInputtedUnlockDEPassword(value);
                            break;
                        case DETowerPersistenceKeys.HasInstalledDE:
                            TowerPersistenceRepository.Instance.SetHasInstalledDE(value);
                            break;
                    }
                    break;
                case DEPersistenceRepository.Guppy:
                    // Guppy keys map one to one onto GuppyPersistenceRepository setters;
                    // SM_HasSeenMaxNote is routed to SetSM_HasReadMaxNote, the one case here whose
                    // setter name differs from its key.
                    switch (guppyPersistenceKey)
                    {
                        case DEGuppyPersistenceKeys.GuppyChapterEnabled:
                            GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(value);
                            break;
                        case DEGuppyPersistenceKeys.HasWrittenGuppyEighthEntry:
                            GuppyPersistenceRepository.Instance.SetHasWrittenGuppyEighthEntry(value);
                            break;
                        case DEGuppyPersistenceKeys.HasMaxRedactedCutsceneFinished:
                            GuppyPersistenceRepository.Instance.SetHasMaxRedactedCutsceneFinished(value);
                            break;
                        case DEGuppyPersistenceKeys.HasMaxRedactedCutsceneStarted:
                            GuppyPersistenceRepository.Instance.SetHasMaxRedactedCutsceneStarted(value);
                            break;
                        case DEGuppyPersistenceKeys.IsGuppyTrashCanFull:
                            GuppyPersistenceRepository.Instance.SetIsGuppyTrashCanFull(value);
                            break;
                        case DEGuppyPersistenceKeys.HasSeenFishingLureNotification:
                            GuppyPersistenceRepository.Instance.SetHasSeenFishingLureNotification(value);
                            break;
                        case DEGuppyPersistenceKeys.IsStuckInSafeMode:
                            GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(value);
                            break;
                        case DEGuppyPersistenceKeys.SM_HasSeenMaxNote:
                            GuppyPersistenceRepository.Instance.SetSM_HasReadMaxNote(value);
                            break;
                        case DEGuppyPersistenceKeys.SM_HasReadHalStory1:
                            GuppyPersistenceRepository.Instance.SetSM_HasReadHalStory1(value);
                            break;
                        case DEGuppyPersistenceKeys.SM_HasReadHalStory2:
                            GuppyPersistenceRepository.Instance.SetSM_HasReadHalStory2(value);
                            break;
                        case DEGuppyPersistenceKeys.SM_HasReadHalStory3:
                            GuppyPersistenceRepository.Instance.SetSM_HasReadHalStory3(value);
                            break;
                        case DEGuppyPersistenceKeys.IsEpilogueChapterActive:
                            GuppyPersistenceRepository.Instance.SetIsEpilogueChapterActive(value);
                            break;
                        
                    }
                    break;
            }
            // The single yield ends the coroutine after one step. By the time null is returned the
            // write above has already happened, so a runner that resumes after this step sees the
            // flag set and then finds the enumerator finished.
            yield return null;
        }
    }
}
