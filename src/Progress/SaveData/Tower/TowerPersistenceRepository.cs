/*
 * Stores the Tower chapter's progress for the Admin user behind one lazily created instance: named
 * boolean flags, per-interactable state strings and run terminal commands, unlocked file ids,
 * visited rooms with their unlocked commands and read flag, and web surfer history. Collection
 * writes all follow one path: read the collection through the interface's GetData<T> under a
 * string key, change it, and hand the whole collection back to StoreData. Room data is a single
 * dictionary under the VisitedRooms key, shared by the visit, read-flag and command methods.
 * SetInteractableState and UpdateUnlockedCommandInRoom also send a tower room event after storing.
 */
using System;
using System.Collections.Generic;
using Progress.SaveData.WebSurfer;
using Program.Tower.Navigation;
using Sirenix.OdinInspector;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;
using UnityEngine;

namespace Progress.SaveData.Tower
{
    public class TowerPersistenceRepository : IChapterPersistenceRepository
    {
        /// <summary>
        /// Set on the first Instance read and kept from then on, because nothing here clears it.
        /// </summary>
        static TowerPersistenceRepository instance;

        public DEUser PersistenceRepositoryUser => DEUser.Admin;
        public DEChapter PersistenceRepositoryChapter => DEChapter.Tower;

        /// <summary>
        /// Explicit interface implementation, so the data is reachable only through an
        /// IChapterPersistenceRepository cast, which is why every method below casts this.
        /// </summary>
        Dictionary<string, object> IChapterPersistenceRepository.ChapterData { get; set; }
        public bool IsLoaded { get; set; }

        /// <summary>
        /// The first read builds the repository and loads its chapter data before returning it, so
        /// later reads skip the load.
        /// </summary>
        public static TowerPersistenceRepository Instance
        {
            get
            {
                if (instance != null)
                    return instance;

                instance = new TowerPersistenceRepository();
                ((IChapterPersistenceRepository)instance).LoadChapterData();

                return instance;
            }
        }

        /// <summary>
        /// Each flag pair below writes and reads a bool under its own string key, so the setter and
        /// getter must use exactly the same string.
        /// </summary>
        public void SetHasUnlockedAdminsJournal(bool hasUnlocked)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasUnlockedAdminsJournal", hasUnlocked);
        }

        public bool GetHasUnlockedAdminsJournal()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasUnlockedAdminsJournal");
        }

        public void SetHasInputtedUnlockDEPassword(bool hasInputted)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasInputtedUnlockDEPassword", hasInputted);
        }

        public bool GetHasInputtedUnlockDEPassword()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasInputtedUnlockDEPassword");
        }

        public void SetHasInstalledDE(bool hasInstalled)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasInstalledDE", hasInstalled);
        }

        public bool GetHasInstalledDE()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasInstalledDE");
        }

        public void SetHasShownTowerTopPizarroMessage(bool hasShownMessage)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasShownTowerTopPizarroMessage", hasShownMessage);
        }

        public bool HasShownTowerTopPizarroMessage()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasShownTowerTopPizarroMessage");
        }

        public void SetHasUnlockedAdminsProfilePassword(bool hasUnlocked)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasUnlockedAdminsProfilePassword", hasUnlocked);
        }

        public bool GetHasUnlockedAdminsProfilePassword()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasUnlockedAdminsProfilePassword");
        }

        public void SetHasSeenDEAnalysisCipher(bool hasSeen)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasSeenDEAnalysisCipher", hasSeen);
        }

        public bool GetHasSeenDEAnalysisCipher()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasSeenDEAnalysisCipher");
        }

        public void SetHasSeenPizarroNudgeAdminCipher(bool hasSeen)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasSeenPizarroNudgeAdminCipher", hasSeen);
        }

        public bool GetHasSeenPizarroNudgeAdminCipher()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasSeenPizarroNudgeAdminCipher");
        }

        public void SetHasInitializedTowerPreviously(bool hasInitialized)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasInitializedTowerPreviously", hasInitialized);
        }

        public bool GetHasInitializedTowerPreviously()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasInitializedTowerPreviously");
        }

        public void SetHasInstalledTower(bool hasInstalled)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasInstalledTower", hasInstalled);
        }

        public bool GetHasInstalledTower()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasInstalledTower");
        }

        /// <summary>
        /// The stored key spells Guppys with an s while the method names do not; both methods use
        /// that key, so keep them matched if either changes.
        /// </summary>
        public void SetHasWrittenGuppySeventhEntry(bool hasWritten)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasWrittenGuppysSeventhEntry", hasWritten);
        }

        public bool GetHasWrittenGuppySeventhEntry()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasWrittenGuppysSeventhEntry");
        }

        public void SetHasSeenAdminInterludeCutscene(bool hasFinished)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasSeenAdminInterludeCutscene", hasFinished);
        }

        public bool GetHasSeenAdminInterludeCutscene()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasSeenAdminInterludeCutscene");
        }

        public void SetHasAdminInterludeCutsceneStarted(bool hasStarted)
        {
            ((IChapterPersistenceRepository)this).StoreData("HasAdminInterludeCutsceneStarted", hasStarted);
        }

        public bool HasAdminInterludeCutsceneStarted()
        {
            return ((IChapterPersistenceRepository)this).GetData<bool>("HasAdminInterludeCutsceneStarted");
        }

        public void SetInteractableState(string interactableId, string state)
        {
            // The dictionary is fetched, changed and then written back whole, so the new state
            // takes effect only through the StoreData call below.
            Dictionary<string, TowerInteractablePersistence> towerInteractablePersistence = GetTowerInteractablePersistence();

            // A missing id gets a new entry; an existing entry is changed in place through the
            // indexer, which compiles only because TowerInteractablePersistence is a reference
            // type.
            if (!towerInteractablePersistence.TryGetValue(interactableId, out TowerInteractablePersistence _))
            {
                TowerInteractablePersistence interactablePersistenceEntry = new TowerInteractablePersistence()
                {
                    state = state
                };
                towerInteractablePersistence.Add(interactableId, interactablePersistenceEntry);
            }
            else
            {
                towerInteractablePersistence[interactableId].state = state;
            }

            ((IChapterPersistenceRepository)this).StoreData("InteractableState", towerInteractablePersistence);

            // Sent after StoreData, so any listener that reads the state back already gets the new
            // value.
            Event.Tower.DETowerRoomEvent.Sender.SendInteractableStateChanged(interactableId);
        }

        public string GetInteractableState(string interactableId)
        {
            Dictionary<string, TowerInteractablePersistence> towerInteractablePersistence = GetTowerInteractablePersistence();

            if (towerInteractablePersistence.TryGetValue(interactableId, out TowerInteractablePersistence interactablePersistence))
            {
                return interactablePersistence.state;
            }

            // Reading an unknown id has side effects: it logs a warning, adds and stores a default
            // entry, and returns that entry's default state, and unlike SetInteractableState it
            // sends no change event.
            Debug.LogWarning($"Can't find interactable {interactableId} on persistence repository, creating default entry");
            TowerInteractablePersistence interactablePersistenceEntry = new TowerInteractablePersistence();
            towerInteractablePersistence.Add(interactableId, interactablePersistenceEntry);
            ((IChapterPersistenceRepository)this).StoreData("InteractableState", towerInteractablePersistence);
            return interactablePersistenceEntry.state;
        }

        public bool HasCommandBeenRunOnInteractable(string interactableId, TerminalSO.TerminalCommandType commandType)
        {
            // An unknown id only logs an error and answers false, and unlike GetInteractableState
            // no entry is created.
            if(GetTowerInteractablePersistence().TryGetValue(interactableId, out TowerInteractablePersistence interactablePersistence))
            {
                return interactablePersistence.commands.Contains(commandType);
            }

            Debug.LogError($"Can't find interactable {interactableId} on persistence repository");
            return false;
        }

        public HashSet<TerminalSO.TerminalCommandType> GetAllCommandsRunOnInteractable(string interactableId)
        {
            if(GetTowerInteractablePersistence().TryGetValue(interactableId, out TowerInteractablePersistence interactablePersistence))
            {
                // Returns the entry's own set rather than a copy, so a caller's edits are not
                // passed to StoreData; a missing id yields null, which callers must handle.
                return interactablePersistence.commands;
            }

            Debug.LogError($"Can't find interactable {interactableId} on persistence repository");
            return null;
        }

        Dictionary<string, TowerInteractablePersistence> GetTowerInteractablePersistence()
        {
            // An enum's ToString gives its member name, so this key matches the literal
            // "InteractableState" used by the methods above. The result is used without a null
            // check, so GetData must return a dictionary here.
            return ((IChapterPersistenceRepository)this).GetData<Dictionary<string, TowerInteractablePersistence>>(DETowerPersistenceKeys.InteractableState.ToString());
        }

        public void AddCommandRunToInteractable(string interactableId, TerminalSO.TerminalCommandType commandType)
        {
            Dictionary<string, TowerInteractablePersistence> towerInteractablePersistence = GetTowerInteractablePersistence();
            // The command set ignores repeats, so running the same command twice on an
            // interactable records it once.
            if (!towerInteractablePersistence.ContainsKey(interactableId))
            {
                TowerInteractablePersistence interactablePersistenceEntry = new TowerInteractablePersistence();
                interactablePersistenceEntry.commands.Add(commandType);
                towerInteractablePersistence.Add(interactableId, interactablePersistenceEntry);
            }
            else
            {
                towerInteractablePersistence[interactableId].commands.Add(commandType);
            }

            ((IChapterPersistenceRepository)this).StoreData(DETowerPersistenceKeys.InteractableState.ToString(), towerInteractablePersistence);
        }

        public bool IsFileUnlocked(string requiredFileId)
        {
            return GetUnlockedFiles().Contains(requiredFileId);
        }

        public void AddFileUnlocked(string requiredFileId)
        {
            HashSet<String> fileIdsUnlocked = GetUnlockedFiles();

            // HashSet.Add returns false for an id already present, and the early return skips
            // storing an unchanged set.
            bool didAdd = fileIdsUnlocked.Add(requiredFileId);
            if (!didAdd)
                return;

            ((IChapterPersistenceRepository)this).StoreData("FilesUnlocked", fileIdsUnlocked);
        }

        HashSet<string> GetUnlockedFiles()
        {
            return ((IChapterPersistenceRepository)this).GetData<HashSet<String>>("FilesUnlocked");
        }

        public void SetVisitedTowerRoom(DETowerRoomName roomName)
        {
            Dictionary<string, TowerRoomPersistence> towerRoomPersistence = GetTowerRoomPersistence();
            // A room that already has an entry returns early, so its unlocked commands and read
            // flag are kept; entries are keyed by the enum name.
            if (towerRoomPersistence.ContainsKey(roomName.ToString()))
            {
                return;
            }

            TowerRoomPersistence towerRoomPersistenceEntry = new TowerRoomPersistence();
            towerRoomPersistence.Add(roomName.ToString(), towerRoomPersistenceEntry);

            ((IChapterPersistenceRepository)this).StoreData("VisitedRooms", towerRoomPersistence);
        }

        public bool HasVisitedRoom(DETowerRoomName room)
        {
            // Visited means only that the room's key exists in the VisitedRooms data.
            return GetTowerRoomPersistence().ContainsKey(room.ToString());
        }

        public void SetHasReadRoomStp(DETowerRoomName roomName, bool hasReadStp)
        {
            // This reads the same VisitedRooms data as GetTowerRoomPersistence, so creating an
            // entry here for a room not yet visited also makes HasVisitedRoom return true for it.
            Dictionary<string, TowerRoomPersistence> towerRoomStpPersistences = GetTowerRoomStpPersistence();

            if (!towerRoomStpPersistences.ContainsKey(roomName.ToString()))
            {
                TowerRoomPersistence towerRoomPersistence = new TowerRoomPersistence();
                towerRoomStpPersistences.Add(roomName.ToString(), towerRoomPersistence);
            }

            towerRoomStpPersistences[roomName.ToString()].SetHasReadStp(hasReadStp);

            ((IChapterPersistenceRepository)this).StoreData("VisitedRooms", towerRoomStpPersistences);
        }

        public bool GetHasReadRoomStp(DETowerRoomName room)
        {
            // A room with no entry counts as not read.
            return GetTowerRoomStpPersistence().TryGetValue(room.ToString(), out TowerRoomPersistence towerRoomPersistence) && towerRoomPersistence.hasReadStp;
        }

        public void UpdateUnlockedCommandInRoom(bool didUnlock, DETowerRoomName roomName, TerminalSO.TerminalCommandType unlockedCommand)
        {
            Dictionary<string, TowerRoomPersistence> towerRoomPersistence = GetTowerRoomPersistence();
            // Unlike SetHasReadRoomStp, this never creates an entry: the room must already be
            // recorded, otherwise a warning is logged and neither the store nor the event happens.
            if (!towerRoomPersistence.ContainsKey(roomName.ToString()))
            {
                Debug.LogWarning($"TowerPersistenceRepository attempting to persist unlocked command {unlockedCommand} " +
                    $"in room {roomName} that is not present in TowerRoomPersistence");
                return;
            }

            // Add and Remove on the set are harmless when repeated: unlocking twice, or removing
            // an absent command, leaves the set as it was, but the data is still stored and the
            // event still sent.
            if (didUnlock)
            {
                towerRoomPersistence[roomName.ToString()].UnlockedCommands.Add(unlockedCommand);
            }
            else
            {
                towerRoomPersistence[roomName.ToString()].UnlockedCommands.Remove(unlockedCommand);
            }

            
            ((IChapterPersistenceRepository)this).StoreData("VisitedRooms", towerRoomPersistence);

            Event.Tower.DETowerRoomEvent.Sender.SendUpdatedCurrentRoomCommands();
        }

        public bool HasUnlockedCommandInRoom(DETowerRoomName room, TerminalSO.TerminalCommandType command)
        {
            // False when the room has no entry or its set lacks the command.
            return GetTowerRoomPersistence().TryGetValue(room.ToString(), out TowerRoomPersistence towerRoomPersistence) && towerRoomPersistence.UnlockedCommands.Contains(command);
        }

        Dictionary<string, TowerRoomPersistence> GetTowerRoomPersistence()
        {
            return ((IChapterPersistenceRepository)this).GetData<Dictionary<string, TowerRoomPersistence>>("VisitedRooms");
        }

        Dictionary<string, TowerRoomPersistence> GetTowerRoomStpPersistence()
        {
            return ((IChapterPersistenceRepository)this).GetData<Dictionary<string, TowerRoomPersistence>>("VisitedRooms");
        }

        public void AddWebsiteToHistory(string websiteUrl, bool hasBeenVisited)
        {
            // Goes through GetWebSurferHistory, so on an empty history the four default sites are
            // added first; the first call therefore stores five entries, or four if the address is
            // one of the defaults.
            Dictionary<string, WebsiteMetadata> surferHistory = GetWebSurferHistory();

            // The indexer replaces any existing metadata for the address, so a later call with
            // hasBeenVisited false resets a site that was marked visited.
            surferHistory[websiteUrl] = new WebsiteMetadata(websiteUrl, hasBeenVisited);

            ((IChapterPersistenceRepository)this).StoreData("WebsurferHistory", surferHistory);
        }

        public Dictionary<string, WebsiteMetadata> GetWebSurferHistory()
        {
            Dictionary<string, WebsiteMetadata> surferHistory = ((IChapterPersistenceRepository)this).GetData<Dictionary<string, WebsiteMetadata>>("WebsurferHistory");
            // An empty history gets four unvisited default sites in the returned dictionary; this
            // method does not store them itself, but AddWebsiteToHistory does when it writes the
            // dictionary back.
            if (surferHistory.Count == 0)
            {
                // default websites when the surfer history is empty
                surferHistory["http://dweebnation.com/youranswers"] = new WebsiteMetadata("http://dweebnation.com/youranswers", false);
                surferHistory["http://chainmailer.com/esounder/inbox"] = new WebsiteMetadata("http://chainmailer.com/esounder/inbox", false);
                surferHistory["http://panopticonjournal.com/110696-ca"] = new WebsiteMetadata("http://panopticonjournal.com/110696-ca", false);
                surferHistory["http://thefiddler.com"] = new WebsiteMetadata("http://thefiddler.com", false);
            }

            return surferHistory;
        }
    }

    /// <summary>
    /// Marked Serializable; one instance is kept per room-name key, holding the commands unlocked
    /// in that room and the hasReadStp flag.
    /// </summary>
    [Serializable]
    public class TowerRoomPersistence
    {
        public HashSet<TerminalSO.TerminalCommandType> UnlockedCommands;
        public bool hasReadStp;

        /// <summary>
        /// Keeps the caller's set itself, not a copy, so the argument must be non-null for the Add,
        /// Remove and Contains calls in the repository to work.
        /// </summary>
        public TowerRoomPersistence(HashSet<TerminalSO.TerminalCommandType> commands)
        {
            UnlockedCommands = commands;
        }

        public void SetHasReadStp(bool hasRead)
        {
            hasReadStp = hasRead;
        }

        /// <summary>
        /// Both repository methods that create room entries use this constructor; it starts with an
        /// empty command set so those calls work on a new room, and hasReadStp starts false.
        /// </summary>
        public TowerRoomPersistence()
        {
            UnlockedCommands = new HashSet<TerminalSO.TerminalCommandType>();
        }
    }
}
