/*
 * Checks or forces a single boolean save flag chosen in the inspector. The repository field picks
 * one of four persistence singletons and, with it, which of the four key fields is read; the other
 * three key fields are ignored. Completed compares the stored flag with the configured value, so a
 * condition can wait for a flag to be true or to be false. ForceComplete writes the configured
 * value into the chosen flag, but only for some of the keys that Completed can read.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using Progress.SaveData;
using SODefinitions;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Progress
{
    public class DECheckBoolPersistenceValueCondition : DECondition
    {
        /// <summary>
        /// Fixed identifier for this condition type; it is computed, not serialized, so it cannot
        /// differ between instances.
        /// </summary>
        public DEConditionId ConditionId => DEConditionId.CheckBoolPersistenceValue;

        /// <summary>
        /// Selects the branch of the outer switch in both methods; a repository value with no case
        /// leaves Completed false and makes ForceComplete write nothing.
        /// </summary>
        [SerializeField] private DEPersistenceRepository repository;
        /// <summary>
        /// Each key field is consulted only when repository names its set: with repository Mall,
        /// cavePersistenceKey is ignored even if it holds HasFinishedCave.
        /// </summary>
        [SerializeField] private DECavePersistenceKeys cavePersistenceKey;
        [SerializeField] private DEMallPersistenceKeys mallPersistenceKey;
        [SerializeField] private DETowerPersistenceKeys towerPersistenceKey;
        [SerializeField] private DEGuppyPersistenceKeys guppyPersistenceKey;
        /// <summary>
        /// The flag state Completed expects and ForceComplete writes; setting it to false makes the
        /// condition pass while the stored flag is false.
        /// </summary>
        [SerializeField] private bool value;

        /// <summary>
        /// Starts from false and overwrites it only in a matching inner case, so a repository and
        /// key pair without a case reports incomplete. The result is computed at once and wrapped
        /// in a finished UniTask.
        /// </summary>
        public UniTask<bool> Completed()
        {
            bool isComplete = false;
            // The outer switch picks the repository and the inner switch the key; every matched
            // inner case compares one getter with value using ==, so the result is true exactly
            // when the stored flag equals value.
            switch (repository)
            {
                case DEPersistenceRepository.Cave:
                    // Example: with value true, HasFinishedCave stored as true gives true and
                    // stored as false gives false; with value false the outcomes swap.
                    switch(cavePersistenceKey)
                    {
                        case DECavePersistenceKeys.HasFinishedCave:
                        {
                            isComplete = CavePersistenceRepository.Instance.GetHasFinishedCave() == value;
                            break;
                        }
                        case DECavePersistenceKeys.R2AboutHasRenamedCorpse:
                        {
                            isComplete = CavePersistenceRepository.Instance.GetR2AboutHasRenamedCorpse() == value;
                            break;
                        }
                        case DECavePersistenceKeys.R2AboutHasFlattenedFile:
                        {
                            isComplete = CavePersistenceRepository.Instance.GetR2AboutHasFlattenedFile() == value;
                            break;
                        }
                        // The HasFocusedPassword key is answered by the Step4HasOpenedPassword
                        // getter, so this condition follows that stored flag.
                        case DECavePersistenceKeys.R2AboutHasFocusedPassword:
                        {
                            isComplete = CavePersistenceRepository.Instance.GetR2AboutStep4HasOpenedPassword() == value;
                            break;
                        }
                        case DECavePersistenceKeys.HasUnlockedGuppysJournal:
                        {
                            isComplete = CavePersistenceRepository.Instance.GetHasUnlockedGuppysJournal() == value;
                            break;
                        }
                    }
                    break;
                case DEPersistenceRepository.Mall:
                    // Mall keys are all read from the NextRoomsPersistenceRepository singleton.
                    switch(mallPersistenceKey)
                    {
                        case DEMallPersistenceKeys.IsLoggedIn:
                        {
                            isComplete = NextRoomsPersistenceRepository.Instance.IsLoggedInIntoNextRooms() == value;
                            break;
                        }
                        case DEMallPersistenceKeys.HasAllColorsInSketchy:
                        {
                            isComplete = NextRoomsPersistenceRepository.Instance.GetSketchyHasAllColors() == value;
                            break;
                        }
                        case DEMallPersistenceKeys.HasUnlockedMaxsJournal:
                        {
                            isComplete = NextRoomsPersistenceRepository.Instance.GetHasUnlockedMaxsJournal() == value;
                            break;
                        }
                        case DEMallPersistenceKeys.HasFullScreenSequenceFinish:
                        {
                            isComplete = NextRoomsPersistenceRepository.Instance.GetHasFullScreenSequenceFinish() == value;
                            break;
                        }
                        // This flag is read through the mall repository, not through
                        // GuppyPersistenceRepository, even though its name refers to a guppy
                        // entry.
                        case DEMallPersistenceKeys.HasWrittenGuppyFinalEntry:
                        {
                            isComplete = NextRoomsPersistenceRepository.Instance.HasWrittenGuppyFinalEntry() == value;
                            break;
                        }
                    }
                    break;
                // Tower keys use TowerPersistenceRepository; HasSeenDEAnalysisCipher,
                // HasInputtedUnlockDEPassword and HasInstalledDE can be checked here, but
                // ForceComplete has no setter call for them.
                case DEPersistenceRepository.Tower:
                    switch(towerPersistenceKey)
                    {
                        case DETowerPersistenceKeys.HasShownTowerTopPizarroMessage:
                        {
                            break;
                        }
                        case DETowerPersistenceKeys.HasSeenDEAnalysisCipher:
                        {
                            isComplete = TowerPersistenceRepository.Instance.GetHasSeenDEAnalysisCipher() == value;
                            break;
                        }
                        case DETowerPersistenceKeys.HasUnlockedAdminsJournal:
                        {
                            isComplete = TowerPersistenceRepository.Instance.GetHasUnlockedAdminsJournal() == value;
                            break;
                        }
                        case DETowerPersistenceKeys.HasWrittenGuppysSeventhEntry:
                        {
                            isComplete = TowerPersistenceRepository.Instance.GetHasWrittenGuppySeventhEntry() == value;
                            break;
                        }
                        case DETowerPersistenceKeys.HasInputtedUnlockDEPassword:
                        {
                            isComplete = TowerPersistenceRepository.Instance.GetHasInputtedUnlockDEPassword() == value;
                            break;
                        }
                        case DETowerPersistenceKeys.HasInstalledDE:
                        {
                            isComplete = TowerPersistenceRepository.Instance.GetHasInstalledDE() == value;
                            break;
                        }
                    }
                    break;
                case DEPersistenceRepository.Guppy:
                    // Each guppy key maps to one getter on GuppyPersistenceRepository;
                    // HasMaxRedactedCutsceneFinished uses a getter without the Get prefix but is
                    // compared the same way.
                    switch(guppyPersistenceKey)
                    {
                        case DEGuppyPersistenceKeys.GuppyChapterEnabled:
                        {
                            isComplete = GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled() == value;
                            break;
                        }
                        case DEGuppyPersistenceKeys.HasSeenMaxRedactedCutscene:
                        {
                            isComplete = GuppyPersistenceRepository.Instance.GetHasSeenMaxRedactedCutscene() == value;
                            break;
                        }
                        case DEGuppyPersistenceKeys.HasSeenHalibutFinalImg:
                        {
                            isComplete = GuppyPersistenceRepository.Instance.GetHasSeenHalibutFinalImg() == value;
                            break;
                        }
                        case DEGuppyPersistenceKeys.HasMaxRedactedCutsceneFinished:
                        {
                            isComplete = GuppyPersistenceRepository.Instance.HasMaxRedactedCutsceneFinished() == value;
                            break;
                        }
                        case DEGuppyPersistenceKeys.HasWrittenGuppyEighthEntry:
                        {
                            isComplete = GuppyPersistenceRepository.Instance.GetHasWrittenGuppyEighthEntry() == value;
                            break;
                        }
                    }
                    break;
            }

            // FromResult returns an already completed task, so an awaiting caller continues
            // without waiting for another frame.
            return UniTask.FromResult(isComplete);
        }

        /// <summary>
        /// Writes value directly instead of waiting for play to set it. Cave handles only
        /// HasUnlockedGuppysJournal and HasFinishedCave, Tower only HasUnlockedAdminsJournal and
        /// HasWrittenGuppysSeventhEntry, Guppy every key except HasMaxRedactedCutsceneFinished; for
        /// other keys in those sets nothing is written and Completed keeps reading the stored flag.
        /// </summary>
        public IEnumerator ForceComplete()
        {
            switch (repository)
            {
                case DEPersistenceRepository.Cave:
                    switch(cavePersistenceKey)
                    {
                        case DECavePersistenceKeys.HasUnlockedGuppysJournal:
                        {
                            CavePersistenceRepository.Instance.SetHasUnlockedGuppysJournal(value);
                            break;
                        }
                        case DECavePersistenceKeys.HasFinishedCave:
                        {
                            CavePersistenceRepository.Instance.SetHasFinishedCave(value);
                            break;
                        }
                    }
                    break;
                // Every mall key that Completed reads has a matching setter here, so forcing a
                // mall condition writes the same flag it checks.
                case DEPersistenceRepository.Mall:
                    switch(mallPersistenceKey)
                    {
                        case DEMallPersistenceKeys.IsLoggedIn:
                        {
                            NextRoomsPersistenceRepository.Instance.SetIsLoggedInIntoNextRooms(value);
                            break;
                        }
                        case DEMallPersistenceKeys.HasAllColorsInSketchy:
                        {
                            NextRoomsPersistenceRepository.Instance.SetSketchyHasAllColors(value);
                            break;
                        }
                        case DEMallPersistenceKeys.HasUnlockedMaxsJournal:
                        {
                            NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(value);
                            break;
                        }
                        case DEMallPersistenceKeys.HasFullScreenSequenceFinish:
                        {
                            NextRoomsPersistenceRepository.Instance.SetHasFullScreenSequenceFinish(value);
                            break;
                        }
                        case DEMallPersistenceKeys.HasWrittenGuppyFinalEntry:
                        {
                            NextRoomsPersistenceRepository.Instance.SetHasWrittenGuppyFinalEntry(value);
                            break;
                        }
                        // Mall is the only set with a default case: a mall key without a setter
                        // throws ArgumentOutOfRangeException out of the coroutine instead of being
                        // skipped.
                        default:
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    }
                    break;
                case DEPersistenceRepository.Tower:
                    switch(towerPersistenceKey)
                    {
                        case DETowerPersistenceKeys.HasUnlockedAdminsJournal:
                        {
                            TowerPersistenceRepository.Instance.SetHasUnlockedAdminsJournal(value);
                            break;
                        }
                        case DETowerPersistenceKeys.HasWrittenGuppysSeventhEntry:
                        {
                            TowerPersistenceRepository.Instance.SetHasWrittenGuppySeventhEntry(value);
                            break;
                        }
                    }
                    break;
                case DEPersistenceRepository.Guppy:
                    switch(guppyPersistenceKey)
                    {
                        case DEGuppyPersistenceKeys.GuppyChapterEnabled:
                        {
                            GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(value);
                            break;
                        }
                        case DEGuppyPersistenceKeys.HasSeenMaxRedactedCutscene:
                        {
                            GuppyPersistenceRepository.Instance.SetHasSeenMaxRedactedCutscene(value);
                            break;
                        }
                        case DEGuppyPersistenceKeys.HasSeenHalibutFinalImg:
                        {
                            GuppyPersistenceRepository.Instance.SetHasSeenHalibutFinalImg(value);
                            break;
                        }
                        case DEGuppyPersistenceKeys.HasWrittenGuppyEighthEntry:
                        {
                            GuppyPersistenceRepository.Instance.SetHasWrittenGuppyEighthEntry(value);
                            break;
                        }
                    }
                    break;
            }
            // Yields once after any write, which in a Unity coroutine resumes the caller on the
            // next frame.
            yield return null;
        }
    }
}
