/*
 * Keeps the game's progress in one in-memory DESaveData object that lives across scenes and
 * mirrors it to a save file. Initialize loads the file, turns stored strings back into enum
 * values, fills gaps with defaults, and may then adopt the user tied to the active scene. Nearly
 * every setter changes the in-memory data and then calls PersistSaveData. PersistSaveData
 * snapshots the data and writes it in the background, one write at a time, under a semaphore that
 * async deletion also takes. A non-persistent session swaps in fresh defaults and turns those
 * writes into no-ops, while per-user dialogue lists are keyed by the current user.
 */
using Cutscene;
using Desktop;
using Program;
using Program.Pizarro;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.Tower;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Progress
{
    //Save data persists between scenes,
    //Saving data should be done between updating data, not between scenes
    /// <summary>
    ///     Holds save data for the game
    /// </summary>
    public class SaveDataManager : OS.SceneBootstrappable
    {
        // means it starts a new session so we must not write
        private bool isNonPersistentSession;

        /// <summary>
        /// Initial and maximum count of 1, so only one file write or async delete runs at a time;
        /// PersistSaveData and DeleteSaveDataAsync both wait on it and release it in a finally
        /// block, so a failed write still frees it.
        /// </summary>
        private readonly SemaphoreSlim writeSemaphore = new(1, 1);

        /// <summary>
        /// The live progress state. It is null until LoadSaveData or ClearInMemorySaveData assigns
        /// it, which is why a few getters use the null-conditional operator.
        /// </summary>
        private DESaveData saveData;
        /// <summary>
        /// Held only in memory; the persisted counterpart is saveData.lastLoginUser. SetCurrentUser
        /// updates both, but SetLastLoginUser updates only the saved one.
        /// </summary>
        private DEUser currentUser;

        // Singleton stuff

        [field: NonSerialized]
        public static SaveDataManager Instance { get; private set; }

        /// <summary>
        /// Ties this bootstrappable to the Global scene type only.
        /// </summary>
        public override OS.DESceneType[] GetTargetScenes()
        {
            return new OS.DESceneType[] { OS.DESceneType.Global };
        }

        public void Awake()
        {
            // Enforces one instance: a second copy created by a later scene destroys its own
            // GameObject and leaves the existing Instance in place.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Keeps the manager and its in-memory save data alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }
        
        public override async UniTask Initialize()
        {
            // Loading must finish before the user check below, since GetCurrentUser and the
            // setters read the loaded data.
            await LoadSaveData();
            // Adopts the active scene's user only when the scene maps to a real user and no user
            // has been chosen yet, so an already selected user is not overwritten on
            // re-initialisation.
            if (DesktopExplorerUtils.GetCurrentUserForActiveScene() is var currentUser 
                && currentUser != DEUser.NotSet
                && GetCurrentUser() == DEUser.NotSet)
            {
                SetCurrentUser(currentUser);
                SetPermissionLevel(DesktopExplorerUtils.GetPermissionForUser(currentUser));
            }
        }

        public void ConfigureNonPersistentSession()
        {
            // Resets memory first, then blocks writes. Any PersistSaveData call after this returns
            // early, so the file on disk stays as it was.
            ClearInMemorySaveData();

            isNonPersistentSession = true;
        }

        private async UniTask LoadSaveData()
        {
            // Every list and enum field in the serialised form is a string; they are converted
            // back below.
            DESerializableSaveData serializableSaveData = await FileIO.ReadSaveData();
            
            // A default timestamp marks a save that was never written. Example: a first launch
            // reads a zero timestamp, so the session start becomes now and the new save is written
            // at once.
            bool isNewSave = serializableSaveData.sessionStartTimestamp == default;

            // Missing collections fall back to empty ones, except cursors, which fall back to
            // every DECursor value. Enum.Parse throws on any stored name that no longer matches an
            // enum member. The Select projections are deferred, so a bad name only throws when
            // that sequence is first enumerated. A stored zero dateTimeOffset is treated as unset
            // and replaced by a freshly calculated offset.
            saveData = new DESaveData
            {
                startedPuzzles = serializableSaveData.startedPuzzles?.Select(Enum.Parse<DEPuzzleId>) ?? Enumerable.Empty<DEPuzzleId>(),
                puzzlesCleared = serializableSaveData.puzzlesCleared?.Select(Enum.Parse<DEPuzzleId>) ?? Enumerable.Empty<DEPuzzleId>(),
                pausedPuzzles = serializableSaveData.pausedPuzzles?.Select(Enum.Parse<DEPuzzleId>) ?? Enumerable.Empty<DEPuzzleId>(),
                unlockedCursors = serializableSaveData.unlockedCursors?.Select(Enum.Parse<DECursor>) ?? Enum.GetValues(typeof(DECursor)).Cast<DECursor>().ToList(),
                softwareInstalled = serializableSaveData.softwareInstalled?.Select(Enum.Parse<DESoftwareType>) ?? Enumerable.Empty<DESoftwareType>(),
                currentPuzzleHintID = Enum.Parse<DEPuzzleId>(serializableSaveData.currentPuzzleHintID ?? "PXUnknown"),
                permissionLevel = Enum.Parse<DEPermissionLevel>(serializableSaveData.permissionLevel ?? "Halibut"),
                lastLoginUser = Enum.Parse<DEUser>(serializableSaveData.lastLoginUser ?? "NotSet"),
                dateTimeOffset = serializableSaveData.dateTimeOffset == TimeSpan.Zero ? DesktopExplorerUtils.CalculateInitialDateTimeOffset() : serializableSaveData.dateTimeOffset,
                maxPasswordQuestionIndex = serializableSaveData.maxPasswordQuestionIndex,
                adminPasswordQuestionIndex = serializableSaveData.adminPasswordQuestionIndex,
                timeElapsedByPuzzledId = serializableSaveData.timeElapsedByPuzzledId ?? new Dictionary<DEPuzzleId, float>(),
                //If the save data didn't exist yet then we need to set it appropriately
                sessionStartTimestamp = isNewSave ? DateTime.UtcNow : serializableSaveData.sessionStartTimestamp,
                chapterPersistence = serializableSaveData.chapterPersistence ?? new Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>>(),
                availableTalkToMeDialogues = serializableSaveData.availableTalkToMeDialogues ?? new Dictionary<DEUser, List<DEPizarroTalkToMeDialogue>>(),
                seenTalkToMeDialogues = serializableSaveData.seenTalkToMeDialogues ?? new Dictionary<DEUser, List<string>>(),
                availableSystemTipDialogues = serializableSaveData.availableSystemTipDialogues ?? new Dictionary<DEUser, List<DEPizarroSystemTipDialogue>>(),
                seenSystemTipDialogues = serializableSaveData.seenSystemTipDialogues ?? new Dictionary<DEUser, List<string>>()
            };

            if (isNewSave)
            {
                // Writes the defaults straight away so later loads find a real timestamp and keep
                // the same session start.
                PersistSaveData();
            }
        }

        /// <summary>
        /// Clears memory before waiting, then takes the semaphore so a write that is already in
        /// progress finishes before the file is removed.
        /// </summary>
        public async UniTask DeleteSaveDataAsync()
        {
            ClearInMemorySaveData();

            await writeSemaphore.WaitAsync();

            try
            {
                await FileIO.DeleteSaveFileAsync();
            }
            finally
            {
                writeSemaphore.Release();
            }
        }
        
        /// <summary>
        /// Removes the file without taking the semaphore and leaves the in-memory data unchanged,
        /// so any later setter writes the current state back to disk.
        /// </summary>
        public void DeleteSaveData() => FileIO.DeleteSaveFile();

        /// <summary>
        /// Rebuilds the defaults used for a reset. Unlike LoadSaveData, cursors default to only
        /// DECursor.Default, and the session start and time offset are recalculated now.
        /// </summary>
        private void ClearInMemorySaveData()
        {
            saveData = new DESaveData
            {
                startedPuzzles = Enumerable.Empty<DEPuzzleId>(),
                puzzlesCleared = Enumerable.Empty<DEPuzzleId>(),
                pausedPuzzles = Enumerable.Empty<DEPuzzleId>(),
                softwareInstalled = Enumerable.Empty<DESoftwareType>(),
                currentPuzzleHintID = Enum.Parse<DEPuzzleId>("PXUnknown"),
                permissionLevel = Enum.Parse<DEPermissionLevel>("Halibut"),
                lastLoginUser = Enum.Parse<DEUser>("NotSet"),
                dateTimeOffset = DesktopExplorerUtils.CalculateInitialDateTimeOffset(),
                maxPasswordQuestionIndex = 0,
                adminPasswordQuestionIndex = 0,
                timeElapsedByPuzzledId = new Dictionary<DEPuzzleId, float>(),
                unlockedCursors = new List<DECursor> { DECursor.Default },
                sessionStartTimestamp = DateTime.UtcNow,
                chapterPersistence = new Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>>(),
                availableTalkToMeDialogues = new Dictionary<DEUser, List<DEPizarroTalkToMeDialogue>>(),
                seenTalkToMeDialogues = new Dictionary<DEUser, List<string>>(),
                availableSystemTipDialogues = new Dictionary<DEUser, List<DEPizarroSystemTipDialogue>>(),
                seenSystemTipDialogues = new Dictionary<DEUser, List<string>>()
            };

            ((IChapterPersistenceRepository)CavePersistenceRepository.Instance).ClearCache();
            ((IChapterPersistenceRepository)NextRoomsPersistenceRepository.Instance).ClearCache();
            ((IChapterPersistenceRepository)TowerPersistenceRepository.Instance).ClearCache();
            ((IChapterPersistenceRepository)GuppyPersistenceRepository.Instance).ClearCache();
        }

        public void SetSoftwareInstalled(DESoftwareType installedSoftware)
        {
            // Duplicates are skipped, and nothing is written when the software is already present.
            if (saveData.softwareInstalled.Contains(installedSoftware))
            {
                return;
            }

            // Append returns a new sequence that wraps the old one rather than changing it in
            // place, so the field must be reassigned.
            saveData.softwareInstalled = saveData.softwareInstalled.Append(installedSoftware);
            PersistSaveData();
        }

        public IEnumerable<DESoftwareType> GetSoftwareInstalled()
        {
            return saveData.softwareInstalled;
        }

        public bool IsSoftwareInstalled(DESoftwareType softwareType)
        {
            return saveData.softwareInstalled.Contains(softwareType);
        }

        public void RemoveSoftwareInstalled(DESoftwareType removedSoftware)
        {
            if (saveData.softwareInstalled.Contains(removedSoftware))
            {
                // The stored sequence may be a read-only or deferred enumerable, so it is copied
                // into a List, edited, and stored back. Only the first matching entry is removed.
                List<DESoftwareType> updatedSoftware = saveData.softwareInstalled.ToList();
                updatedSoftware.Remove(removedSoftware);
                saveData.softwareInstalled = updatedSoftware;
                
                PersistSaveData();
            }
        }
        
        public void UnlockCursor(DECursor cursor)
        {
            // Duplicates are skipped, and nothing is written when the cursor is already unlocked.
            if (saveData.unlockedCursors.Contains(cursor))
            {
                return;
            }

            saveData.unlockedCursors = saveData.unlockedCursors.Append(cursor);
            PersistSaveData();
        }

        public IEnumerable<DECursor> GetUnlockedCursors()
        {
            return saveData.unlockedCursors;
        }

        public void SetPermissionLevel(DEPermissionLevel permissionLevel)
        {
            saveData.permissionLevel = permissionLevel;
            PersistSaveData();
        }

        public DEPermissionLevel GetPermissionLevel()
        {
            return saveData.permissionLevel;
        }

        /// <summary>
        /// The value is stored as given, in milliseconds, and replaces any earlier value for that
        /// puzzle.
        /// </summary>
        public void SetTimeElapsedForPuzzle(DEPuzzleId puzzleId, float elapsedMillis)
        {
            saveData.timeElapsedByPuzzledId[puzzleId] = elapsedMillis;
            PersistSaveData();
        }

        public float GetTimeElapsedForPuzzle(DEPuzzleId puzzleId)
        {
            // A puzzle with no recorded time reports 0.
            return saveData.timeElapsedByPuzzledId.TryGetValue(puzzleId, out var time) ? time : 0f;
        }

        public float GetTimeDifferenceBetweenPuzzles(DEPuzzleId firstPuzzleId, DEPuzzleId secondPuzzleId, bool timeInMilliseconds = false)
        {
            // Both puzzles must have recorded times. If either is missing, a warning is logged and
            // 0 is returned, which looks the same as two equal times.
            bool hasFirstTime = saveData.timeElapsedByPuzzledId.TryGetValue(firstPuzzleId, out float firstTime);
            bool hasSecondTime = saveData.timeElapsedByPuzzledId.TryGetValue(secondPuzzleId, out float secondTime);

            if (!hasFirstTime || !hasSecondTime)
            {
                Debug.LogWarning(
                    $"[SaveDataManager] Missing elapsed time data — {firstPuzzleId}: {(hasFirstTime ? $"{firstTime}ms" : "not found")}, " +
                    $"{secondPuzzleId}: {(hasSecondTime ? $"{secondTime}ms" : "not found")}");
                return 0f;
            }

            if (timeInMilliseconds)
            {
                // Order of the arguments doesn't matter because of Abs. Example: first 5000 ms and
                // second 12500 ms return 7500 here, or 7.5 on the seconds path below.
                return Mathf.Abs(secondTime - firstTime);
            }

            return Mathf.Abs(secondTime - firstTime) / 1000f;
        }

        public float GetAllTimeSpentInPuzzlesInSeconds()
        {
            // Sums every recorded puzzle time and converts it to seconds. Example: 3000 ms and
            // 4500 ms give 7.5.
            return saveData.timeElapsedByPuzzledId.Values.Sum() / 1000f;
        }

        public DateTime GetSessionStartTimestamp()
        {
            return saveData.sessionStartTimestamp;
        }

        public TimeSpan GetTotalPlayTimeElapsed()
        {
            // Real time since the session began, measured in UTC so both operands share a clock.
            return DateTime.UtcNow - saveData.sessionStartTimestamp;
        }

        public DateTime GetInGameStartedTime()
        {
            // Converts the UTC session start to local time and shifts it by the in-game offset.
            // Example: a 10:00 UTC start, a UTC+2 machine and a one-day offset give 12:00 on the
            // following day.
            return saveData.sessionStartTimestamp.ToLocalTime() + saveData.dateTimeOffset;
        }

        public DateTime GetInGameTimeFromDateTime(DateTime dateTime)
        {
            // ToUniversalTime treats an Unspecified or Local value as local time. Example: a
            // moment 30 minutes after the session start maps to the in-game start plus 30 minutes.
            TimeSpan diff = dateTime.ToUniversalTime() - saveData.sessionStartTimestamp;
            return GetInGameStartedTime() + diff;
        }

        /// <summary>
        ///     Gets or creates chapter-specific persistence data for a user
        /// </summary>
        public Dictionary<string, object> GetChapterPersistenceForUser(DEUser user, DEChapter chapter)
        {
            // Returns the stored dictionary itself, so a caller's edits change the save data
            // directly but reach disk only on the next write.
            if (saveData.chapterPersistence.TryGetValue(user, out Dictionary<DEChapter, Dictionary<string, object>> userChapters) && userChapters.TryGetValue(chapter, out Dictionary<string, object> data))
            {
                return data;
            }

            // Create new if doesn't exist
            data = new Dictionary<string, object>();
            // A missing entry is created, stored and written immediately, so later calls for the
            // same user and chapter get this same instance back.
            SetChapterPersistenceForUser(user, chapter, data);
            return data;
        }

        /// <summary>
        ///     Sets chapter-specific persistence for a user
        /// </summary>
        public void SetChapterPersistenceForUser(DEUser user, DEChapter chapter, Dictionary<string, object> data)
        {
            // Creates the per-user level on first use, then replaces any existing data for that
            // chapter.
            if (!saveData.chapterPersistence.ContainsKey(user))
            {
                saveData.chapterPersistence[user] = new Dictionary<DEChapter, Dictionary<string, object>>();
            }

            saveData.chapterPersistence[user][chapter] = data;
            PersistSaveData();
        }
        
        public void SetCurrentUser(DEUser user)
        {
            currentUser = user;
            saveData.lastLoginUser = currentUser;
            // Sets the saved permission level from the user and persists it. SetPermissionLevel
            // already writes once, so the PersistSaveData below writes again.
            SetPermissionLevel(DesktopExplorerUtils.GetPermissionForUser(user));
            // Sends the new-user event after the user and permission are in place, so anything
            // reacting to it reads the updated values.
            Event.Progress.DEProgressEvent.Sender.SendNewUserEvent();

            PersistSaveData();
        }

        public DEUser GetCurrentUser()
        {
            return currentUser;
        }

        public DEUser GetCurrentUserOverridingGuppy()
        {
            // Maps each G-prefixed user to its base user; every other user, including NotSet,
            // passes through unchanged.
            return currentUser switch
            {
                DEUser.GHalibut => DEUser.Halibut,
                DEUser.GMaximus => DEUser.Maximus,
                DEUser.GAdmin => DEUser.Admin,
                _ => currentUser
            };
        }

        public DEUser GetLastLoginUser()
        {
            return saveData.lastLoginUser;
        }

        public void SetLastLoginUser(DEUser user)
        {
            saveData.lastLoginUser = user;
            PersistSaveData();
        }

        // string used to facilitate read only lock file, so we purposely show the protag name instead of their username
        public string GetCurrentUserString()
        {
            // Reads the persisted last-login user rather than the in-memory current user, and
            // shows all three G-prefixed users as Guppy.
            DEUser usr = saveData.lastLoginUser switch
            {
                DEUser.GHalibut => DEUser.Guppy,
                DEUser.GMaximus => DEUser.Guppy,
                DEUser.GAdmin => DEUser.Guppy,
                _ => saveData.lastLoginUser
            };

            return usr.ToString();
        }
        
        public void SetPuzzleCleared(DEPuzzleId puzzleId)
        {
            // No duplicate check, so clearing the same puzzle twice stores it twice.
            // IsPuzzleCleared still answers correctly.
            saveData.puzzlesCleared = saveData.puzzlesCleared.Append(puzzleId);
            PersistSaveData();
        }

        public bool IsPuzzleCleared(DEPuzzleId puzzleId)
        {
            return saveData.puzzlesCleared.Contains(puzzleId);
        }
        
        public bool IsPuzzleStarted(DEPuzzleId puzzleId)
        {
            return saveData.startedPuzzles.Contains(puzzleId);
        }

        public IEnumerable<DEPuzzleId> GetClearedPuzzles()
        {
            // Returns null rather than throwing when the save data is not loaded yet.
            return saveData?.puzzlesCleared;
        }

        public void ResetClearedPuzzles()
        {
            // Changes memory only; the emptied list reaches disk at the next write triggered by
            // another setter.
            saveData.puzzlesCleared = Enumerable.Empty<DEPuzzleId>();
        }

        public IEnumerable<DEPuzzleId> GetStartedPuzzles()
        {
            return saveData?.startedPuzzles;
        }

        public void SetStartedPuzzles(IEnumerable<DEPuzzle> puzzles)
        {
            // The projection is deferred, so it reads the given puzzles each time it is
            // enumerated, including during a later save.
            saveData.startedPuzzles = puzzles.Select(puzzle => puzzle.puzzleId);
            PersistSaveData();
        }
        
        public IEnumerable<DEPuzzleId> GetPausedPuzzles()
        {
            return saveData?.pausedPuzzles;
        }

        public void SetPausedPuzzles(IEnumerable<DEPuzzle> puzzles)
        {
            // Same deferred projection as the started puzzles; it replaces the whole paused set
            // rather than adding to it.
            saveData.pausedPuzzles = puzzles.Select(puzzle => puzzle.puzzleId);
            PersistSaveData();
        }        

        public void SetCurrentPuzzleHintID(DEPuzzleId puzzleId)
        {
            saveData.currentPuzzleHintID = puzzleId;
            PersistSaveData();
        }

        public DEPuzzleId GetCurrentPuzzleHintID()
        {
            return saveData.currentPuzzleHintID;
        }

        public void SetDateTimeOffset(TimeSpan offset)
        {
            saveData.dateTimeOffset = offset;
            PersistSaveData();
        }

        public DateTime GetCurrentDateTime()
        {
            // Local wall-clock time shifted by the in-game offset; for the same instant this
            // matches GetInGameTimeFromDateTime.
            return DateTime.Now + saveData.dateTimeOffset;
        }

        public void SetSaveDataConditionalValue(bool value, SaveDataConditionalType saveDataConditionalType)
        {
            // Only HasntReadDEReadMe is handled. Its value is stored inverted, so true here
            // records that the read-me has not been read. Other types change nothing but still
            // trigger a write.
            switch (saveDataConditionalType)
            {
                case SaveDataConditionalType.HasntReadDEReadMe:
                    CavePersistenceRepository.Instance.SetHasReadDEReadMe(!value);
                    break;
            }
            PersistSaveData();
        }

        public bool GetSaveDataConditionalValue(SaveDataConditionalType saveDataConditionalType)
        {
            // Inverts the stored flag back for HasntReadDEReadMe; every other type reports true.
            return saveDataConditionalType switch
            {
                SaveDataConditionalType.HasntReadDEReadMe => !CavePersistenceRepository.Instance
                    .GetHasReadDEReadMe(),
                _ => true
            };
        }

        /// <summary>
        ///     Gets current user's available dialogues, if there are no dialogues available it returns an empty list
        /// </summary>
        /// <returns></returns>
        public List<DEPizarroTalkToMeDialogue> GetAvailableTalkToMeDialogues()
        {
            // A missing entry yields a new empty list that is not stored, so adding to it has no
            // effect. An existing entry is returned as the live list.
            if (saveData.availableTalkToMeDialogues.TryGetValue(currentUser,
                    out List<DEPizarroTalkToMeDialogue> dialogues))
            {
                return dialogues;
            }

            return new List<DEPizarroTalkToMeDialogue>();
        }

        public void AddAvailableTalkToMeDialogues(
            List<DEPizarroTalkToMeDialogue> availableTalkToMeDialogues)
        {
            // An existing list is extended without removing duplicates. For a new user the
            // caller's list object itself is stored, so later edits by the caller show up in the
            // save data.
            if (saveData.availableTalkToMeDialogues.ContainsKey(currentUser))
            {
                saveData.availableTalkToMeDialogues[currentUser]
                    .AddRange(availableTalkToMeDialogues);
            }
            else
            {
                saveData.availableTalkToMeDialogues[currentUser] = availableTalkToMeDialogues;
            }

            PersistSaveData();
        }

        public void AddAvailableTalkToMeDialogues(
            DEPizarroTalkToMeDialogue availableTalkToMeDialogue)
        {
            // The single-item overload also skips the duplicate check, unlike the single-item seen
            // overloads below.
            if (saveData.availableTalkToMeDialogues.ContainsKey(currentUser))
            {
                saveData.availableTalkToMeDialogues[currentUser]
                    .Add(availableTalkToMeDialogue);
            }
            else
            {
                saveData.availableTalkToMeDialogues[currentUser] = new()
                {
                    availableTalkToMeDialogue
                };
            }

            PersistSaveData();
        }

        public void DeleteTalkToMeDialogue(string talkToMeDialogueId)
        {
            if (saveData.availableTalkToMeDialogues.ContainsKey(currentUser))
            {
                // Matches on dialogueId and removes only the first matching entry. A write happens
                // even when nothing was found or the user has no entry.
                DEPizarroTalkToMeDialogue
                    desiredDialogue =
                        saveData.availableTalkToMeDialogues[currentUser].FirstOrDefault(
                            entry => entry.dialogueId == talkToMeDialogueId);
                if (desiredDialogue != null)
                {
                    saveData.availableTalkToMeDialogues[currentUser]
                        .Remove(desiredDialogue);
                }
            }
            else
            {
                Debug.LogWarning($"User {currentUser} does not have any talk to me dialogues");
            }

            PersistSaveData();
        }

        public List<string> GetSeenTalkToMeDialogues()
        {
            // Same lookup rule as the available talk-to-me list: a missing user gets a fresh,
            // unstored empty list.
            if (saveData.seenTalkToMeDialogues.TryGetValue(currentUser,
                    out List<string> dialogues))
            {
                return dialogues;
            }

            return new List<string>();
        }

        public void AddSeenTalkToMeDialogues(List<string> seenTalkToMeDialogues)
        {
            // The list overload appends without checking for duplicates and, for a new user,
            // stores the caller's list itself.
            if (saveData.seenTalkToMeDialogues.ContainsKey(currentUser))
            {
                saveData.seenTalkToMeDialogues[currentUser]
                    .AddRange(seenTalkToMeDialogues);
            }
            else
            {
                saveData.seenTalkToMeDialogues[currentUser] = seenTalkToMeDialogues;
            }

            PersistSaveData();
        }

        public void AddSeenTalkToMeDialogues(string seenTalkToMeDialogue)
        {
            if (saveData.seenTalkToMeDialogues.ContainsKey(currentUser))
            {
                // The single-id overload adds the id only if it is absent, so repeated calls keep
                // one copy.
                if (!saveData.seenTalkToMeDialogues[currentUser].Contains(seenTalkToMeDialogue))
                {
                    saveData.seenTalkToMeDialogues[currentUser].Add(seenTalkToMeDialogue);
                }
            }
            else
            {
                saveData.seenTalkToMeDialogues[currentUser] = new()
                {
                    seenTalkToMeDialogue
                };
            }

            PersistSaveData();
        }

        public List<DEPizarroSystemTipDialogue> GetAvailableSystemTipDialogues()
        {
            // A missing user gets a fresh empty list that is not stored.
            return saveData.availableSystemTipDialogues.TryGetValue(currentUser,
                out List<DEPizarroSystemTipDialogue> dialogues)
                ? dialogues
                : new List<DEPizarroSystemTipDialogue>();
        }

        public void SetAvailableSystemTipDialogues(
            List<DEPizarroSystemTipDialogue> availableSystemTipDialogues)
        {
            // Replaces the current user's whole tip list rather than merging with it.
            saveData.availableSystemTipDialogues[currentUser] =
                availableSystemTipDialogues;

            PersistSaveData();
        }

        public List<string> GetSeenSystemTipDialogues()
        {
            return saveData.seenSystemTipDialogues.TryGetValue(currentUser,
                out List<string> dialogues)
                ? dialogues
                : new List<string>();
        }

        public void AddSeenSystemTipDialogues(List<string> seenSystemTipDialogues)
        {
            // Same rules as the seen talk-to-me lists: no duplicate check here, and the caller's
            // list is stored as-is for a new user.
            if (saveData.seenSystemTipDialogues.ContainsKey(currentUser))
            {
                saveData.seenSystemTipDialogues[currentUser]
                    .AddRange(seenSystemTipDialogues);
            }
            else
            {
                saveData.seenSystemTipDialogues[currentUser] = seenSystemTipDialogues;
            }

            PersistSaveData();
        }

        public void AddSeenSystemTipDialogues(string seenSystemTipDialogue)
        {
            // Adds the id only if it is absent.
            if (saveData.seenSystemTipDialogues.ContainsKey(currentUser))
            {
                if (!saveData.seenSystemTipDialogues[currentUser].Contains(seenSystemTipDialogue))
                {
                    saveData.seenSystemTipDialogues[currentUser].Add(seenSystemTipDialogue);
                }
            }
            else
            {
                saveData.seenSystemTipDialogues[currentUser] = new()
                {
                    seenSystemTipDialogue
                };
            }

            PersistSaveData();
        }

        /// <summary>
        /// async void, so callers continue without waiting and any exception from the write is not
        /// returned to them. The snapshot is taken before waiting on the semaphore, so it reflects
        /// the state at the moment of the call.
        /// </summary>
        private async void PersistSaveData()
        {
            if (isNonPersistentSession)
            {
                return;
            }

            // Enums are written as their names so LoadSaveData can parse them back. The time and
            // dialogue collections are copied, but chapterPersistence passes the same dictionary
            // reference, and the Select projections are deferred until the writer enumerates them.
            DESerializableSaveData serializableSaveData = new()
            {
                startedPuzzles = saveData.startedPuzzles.Select(puzzleType => puzzleType.ToString()),
                puzzlesCleared = saveData.puzzlesCleared.Select(puzzleType => puzzleType.ToString()),
                pausedPuzzles = saveData.pausedPuzzles.Select(puzzleType => puzzleType.ToString()),
                softwareInstalled = saveData.softwareInstalled.Select(softwareType => softwareType.ToString()),
                currentPuzzleHintID = saveData.currentPuzzleHintID.ToString(),
                lastLoginUser = saveData.lastLoginUser.ToString(),
                permissionLevel = saveData.permissionLevel.ToString(),
                dateTimeOffset = saveData.dateTimeOffset,
                maxPasswordQuestionIndex = saveData.maxPasswordQuestionIndex,
                adminPasswordQuestionIndex = saveData.adminPasswordQuestionIndex,
                timeElapsedByPuzzledId = new Dictionary<DEPuzzleId, float>(saveData.timeElapsedByPuzzledId),
                sessionStartTimestamp = saveData.sessionStartTimestamp,
                chapterPersistence = saveData.chapterPersistence,
                availableTalkToMeDialogues = saveData.availableTalkToMeDialogues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList()),
                seenTalkToMeDialogues = saveData.seenTalkToMeDialogues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList()),
                availableSystemTipDialogues = saveData.availableSystemTipDialogues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList()),
                seenSystemTipDialogues = saveData.seenSystemTipDialogues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList())
            };

            await writeSemaphore.WaitAsync();

            try
            {
                await FileIO.WriteSaveData(serializableSaveData);
            }
            finally
            {
                writeSemaphore.Release();
            }
        }

        public bool CheckIfAvailableChronologCutscene()
        {
            // Each branch either starts one cutscene and returns true, or returns false. Users
            // without chronolog content return false, and any DEUser value not listed throws.
            return currentUser switch
            {
                DEUser.Halibut => CheckForHalibutChronologCutscenes(),
                DEUser.Maximus => CheckForMaxChronologCutscenes(),
                DEUser.Admin => CheckForAdminChronologCutscenes(),
                DEUser.Guppy => CheckForEpilogueChronologCutscenes(),
                DEUser.GHalibut or DEUser.GMaximus or DEUser.GAdmin => CheckForGuppyChronologCutscenes(),
                DEUser.NotSet or DEUser.ShowcaseDemoUser or DEUser.PromoUser or DEUser.SafeMode => false,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private bool CheckForMaxChronologCutscenes()
        {
            // Plays only after the Elevator section has been visited and while the elevator entry
            // value is 0. Any non-zero value means it has already been written.
            if (!NextRoomsPersistenceRepository.Instance
                    .HasVisitedSection(Program.NextRooms.Scene.DENextRoomSection.Elevator) ||
                NextRoomsPersistenceRepository.Instance.HasWrittenElevatorGuppyEntry() != 0)
            {
                return false;
            }

            CutsceneController.Instance
                .PlayCutscene(DECutscene.MaxGuppyElevatorInterlude);
            return true;
        }

        private bool CheckForHalibutChronologCutscenes()
        {
            // The intro takes priority: while it is unseen it plays regardless of build type or
            // cave progress.
            if (!CavePersistenceRepository.Instance.GetHasSeenGuppyInitialCutscene())
            {
                CutsceneController.Instance.PlayCutscene(DECutscene.HalibutGuppyIntro);
                return true;
            }

            // The interlude is skipped in demo and showcase builds, before the cave is finished,
            // or once the second entry value is non-zero.
            if (BuildType.IsDemo ||
                BuildType.IsShowcase ||
                !CavePersistenceRepository.Instance.GetHasFinishedCave() ||
                CavePersistenceRepository.Instance.GetHasWrittenGuppySecondEntry() != 0)
            {
                return false;
            }

            CutsceneController.Instance.PlayCutscene(DECutscene.HalibutGuppyInterlude);
            return true;
        }

        private bool CheckForAdminChronologCutscenes()
        {
            // Plays only after the tower is installed and before the seventh entry is written.
            if (!TowerPersistenceRepository.Instance.GetHasInstalledTower() ||
                TowerPersistenceRepository.Instance.GetHasWrittenGuppySeventhEntry())
            {
                return false;
            }

            CutsceneController.Instance.PlayCutscene(DECutscene.TowerGuppyChronolog);
            return true;
        }

        private bool CheckForEpilogueChronologCutscenes()
        {
            // These checks read flags but don't set them, so a check keeps returning true until
            // its flag changes.
            if (GuppyPersistenceRepository.Instance.GetHasSeenGuppyEpilogueChronoCutscene())
            {
                return false;
            }

            CutsceneController.Instance.PlayCutscene(DECutscene.GuppyEpilogueChrono);
            return true;
        }
        
        private bool CheckForGuppyChronologCutscenes()
        {
            // If they haven't seen the first time corrupted desktop yet, or if they have seen the cutscene already don't play cutscene
            if (!GuppyPersistenceRepository.Instance.GetHasSeenFirstTimeCorruptedDesktop() ||
                GuppyPersistenceRepository.Instance.GetHasFinishedGuppyEighthEntryCutscene())
            {
                return false;
            }

            CutsceneController.Instance.PlayCutscene(DECutscene.GuppyEighthChronoEntry);
            return true;
        }
    }
}
