/*
 * Keeps one chapter's progress (flags, counters, unlocked sets, leaderboards, web history,
 * interactable states and roomie conversations) behind IChapterPersistenceRepository. Every method
 * reads or writes one key, named after a DEMallPersistenceKeys member, through the interface's
 * GetData and StoreData, so no progress is held in fields here. Callers reach the one shared
 * object through Instance, which loads chapter data once on first use. Collections are read,
 * changed in memory and written back whole; enum sets are stored as member-name strings and parsed
 * back on each read.
 */
using System.Collections.Generic;
using System.Linq;
using Program.NextRooms.InteractableObjects.Arcade;
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;
using Progress.SaveData.NextRooms;
using Progress.SaveData.WebSurfer;
using UnityEngine;

namespace Progress.SaveData {
    
    /// <summary>
    /// ChapterData is implemented explicitly, and GetData, StoreData and LoadChapterData are always
    /// reached through a cast of this to IChapterPersistenceRepository, which is why nearly every
    /// method below starts with that cast.
    /// </summary>
    public class NextRoomsPersistenceRepository : IChapterPersistenceRepository {
        
        /// <summary>
        /// Backing field for Instance; it stays null until the first read of Instance and is never
        /// reset in this class.
        /// </summary>
        private static NextRoomsPersistenceRepository instance;
        /// <summary>
        /// Fixed answer for the interface; every read returns the same user member, and nothing
        /// here changes it at run time.
        /// </summary>
        public DEUser PersistenceRepositoryUser => DEUser.Maximus;
        /// <summary>
        /// Fixed answer for the interface; every read returns the same chapter member.
        /// </summary>
        public DEChapter PersistenceRepositoryChapter => DEChapter.Mall;
        /// <summary>
        /// Declared explicitly, so this dictionary can be read or replaced only through an
        /// IChapterPersistenceRepository reference, never through a variable typed as this class.
        /// </summary>
        Dictionary<string, object> IChapterPersistenceRepository.ChapterData { get; set; }
        /// <summary>
        /// Part of the interface; no method in this class reads or sets it.
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Lazy single instance: the first read constructs the repository and loads its chapter
        /// data before returning it, so callers never receive an unloaded object. Every later read
        /// returns that same object without loading again.
        /// </summary>
        public static NextRoomsPersistenceRepository Instance {
            get {
                if (instance == null) {
                    // The field is assigned before LoadChapterData runs, so an Instance read made
                    // during loading returns this object instead of building a second one.
                    instance = new NextRoomsPersistenceRepository();
                    ((IChapterPersistenceRepository)instance).LoadChapterData();
                }
                return instance;
            }
        }

        /// <summary>
        /// While the Guppy switch (IsGuppyNextRoomsModeOn) reads true, the call returns before
        /// StoreData, so the stored navigation keeps whatever was last saved with the switch off.
        /// </summary>
        public void UpdateNavigationData(DENextRoomsNavigationData navigationData) {
            if (IsGuppyNextRoomsModeOn()) {
                return;
            }

            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.NextRoomsNavigation.ToString(), navigationData);
        }

        /// <summary>
        /// There is no fallback here: a save that never went through UpdateNavigationData yields
        /// whatever GetData returns for an absent key.
        /// </summary>
        public DENextRoomsNavigationData GetNavigationData() {
            return ((IChapterPersistenceRepository)this).GetData<DENextRoomsNavigationData>(DEMallPersistenceKeys.NextRoomsNavigation.ToString());
        }
        
        /// <summary>
        /// Sections are matched by enum member name; for example AddVisitedSection(s) stores
        /// s.ToString(), and HasVisitedSection(s) later finds that same string.
        /// </summary>
        public bool HasVisitedSection(DENextRoomSection section) {
            return GetNextRoomSectionPersistence().Contains(section.ToString());
        }

        /// <summary>
        /// The set is read fresh on each call; nothing is cached in this class between calls.
        /// </summary>
        public void AddVisitedSection(DENextRoomSection section) {
            HashSet<string> nextRoomSectionPersistence =  GetNextRoomSectionPersistence();
            // HashSet.Add returns false when the name is already present, so a repeat visit
            // returns early and no StoreData write happens.
            if (!nextRoomSectionPersistence.Add(section.ToString())) {
                return;
            }
            
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.VisitedSections.ToString(), nextRoomSectionPersistence);            
        }

        /// <summary>
        /// Shared reader for HasVisitedSection and AddVisitedSection; both rely on it returning a
        /// set they can call Contains and Add on.
        /// </summary>
        private HashSet<string> GetNextRoomSectionPersistence() {
            return ((IChapterPersistenceRepository)this).GetData<HashSet<string>>(DEMallPersistenceKeys.VisitedSections.ToString());
        }

        /// <summary>
        /// File IDs are free-form strings, compared with the default ordinal, case-sensitive string
        /// equality of HashSet&lt;string&gt;.
        /// </summary>
        public bool IsFileUnlocked(string requiredFileId) {
            return GetUnlockedFiles().Contains(requiredFileId);
        }

        /// <summary>
        /// Same read, add, write-back scheme as AddVisitedSection, under its own key.
        /// </summary>
        public void AddFileUnlocked(string requiredFileId) {
            HashSet<string> filesUnlockedPersistence =  GetUnlockedFiles();
            // A file ID already in the set makes Add return false, so the method returns without
            // writing.
            if (!filesUnlockedPersistence.Add(requiredFileId)) {
                return;
            }
            
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.FilesUnlocked.ToString(), filesUnlockedPersistence);    
        }

        private HashSet<string> GetUnlockedFiles() {
            return ((IChapterPersistenceRepository)this).GetData<HashSet<string>>(DEMallPersistenceKeys.FilesUnlocked.ToString());
        }
                
        /// <summary>
        /// Roomies make a round trip: stored names are parsed into DERoomie values, the new value
        /// is added, and the whole set is turned back into names and stored. For example, stored
        /// {A} plus B stores {A, B}; adding A again returns before any write.
        /// </summary>
        public void AddAvailableRoomie(DERoomie unlockedRoomie) {
            HashSet<DERoomie> availableRoomies = GetAvailableRoomies();
            if (!availableRoomies.Add(unlockedRoomie)) {
                return;
            }

            // Stored as strings, not enum values, so the saved form is the member name.
            HashSet<string> availableRoomieStrings = availableRoomies
                .Select(enumValue => enumValue.ToString())
                .ToHashSet();
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.AvailableRoomies.ToString(), availableRoomieStrings);
        }

        /// <summary>
        /// Parses the whole stored set on every call; the cost grows with the number of unlocked
        /// roomies.
        /// </summary>
        public bool IsRoomieUnlocked(DERoomie roomie) {
            return GetAvailableRoomies().Contains(roomie);
        }
        
        /// <summary>
        /// Converts each stored name back to an enum value.
        /// </summary>
        public HashSet<DERoomie> GetAvailableRoomies() {
            HashSet<string> availableRoomies = ((IChapterPersistenceRepository)this).GetData<HashSet<string>>(DEMallPersistenceKeys.AvailableRoomies.ToString());
            // Enum.Parse throws ArgumentException for a name that matches no DERoomie member, so
            // renaming a member makes saves holding the old name fail here.
            return availableRoomies
                .Select(System.Enum.Parse<DERoomie>)
                .ToHashSet();
        }

        
        /// <summary>
        /// Same string round trip as AddAvailableRoomie but under its own key, independent of the
        /// visited-sections set; a section can be UI-unlocked without being visited, or the
        /// reverse.
        /// </summary>
        public void AddUnlockedUISection(DENextRoomSection section) {
            HashSet<DENextRoomSection> unlockedUISections = GetUnlockedUISections();
            // A section already unlocked makes Add return false, and nothing is written.
            if (!unlockedUISections.Add(section)) {
                return;
            }

            HashSet<string> unlockedUISectionsStrings = unlockedUISections
                .Select(enumValue => enumValue.ToString())
                .ToHashSet();
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.NextRoomsUIUnlockedSections.ToString(), unlockedUISectionsStrings);
        }
        
        /// <summary>
        /// Like GetAvailableRoomies, Enum.Parse throws on any stored name that is not a
        /// DENextRoomSection member.
        /// </summary>
        public HashSet<DENextRoomSection> GetUnlockedUISections() {
            HashSet<string> unlockedUISections = ((IChapterPersistenceRepository)this).GetData<HashSet<string>>(DEMallPersistenceKeys.NextRoomsUIUnlockedSections.ToString());
            return unlockedUISections
                .Select(System.Enum.Parse<DENextRoomSection>)
                .ToHashSet();
        }



        #region IntroducingMax
        
        /// <summary>
        /// Stores the index as given; no range check is made here, so callers own its valid range.
        /// </summary>
        public void SetUserRecoveryQuestionIndex(int index) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.MaxSecurityQuestionsAnsweredIndex.ToString(), index);
        }
        
        /// <summary>
        /// Returns the stored int; the value for a save that never set it depends on GetData.
        /// </summary>
        public int GetUserRecoveryQuestionIndex() {
            return ((IChapterPersistenceRepository)this).GetData<int>(DEMallPersistenceKeys.MaxSecurityQuestionsAnsweredIndex.ToString());
        }

        
        /// <summary>
        /// Each Set/Get pair from here down writes and reads one value under its own key; setters
        /// overwrite without looking at the old value, so passing false clears a flag.
        /// </summary>
        public void SetIsTimeMazeUnlocked(bool isUnlocked) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.IsTimeMazeUnlocked.ToString(), isUnlocked);
        }

        public bool IsTimeMazeUnlocked() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.IsTimeMazeUnlocked.ToString());
        }

        /// <summary>
        /// Like the other cutscene flags, this one is written only when a caller sets it; nothing
        /// in this class sets it.
        /// </summary>
        public void SetHasSeenMaxInitialCutscene(bool hasSeen) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenMaxInitialCutscene.ToString(), hasSeen);
        }

        public bool GetHasSeenMaxInitialCutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenMaxInitialCutscene.ToString());
        }

        public void SetHasSeenMaxDECutscene(bool hasSeen) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenMaxDECutscene.ToString(), hasSeen);
        }

        public bool GetHasSeenMaxDECutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenMaxDECutscene.ToString());
        }

        /// <summary>
        /// Stored under the HasSeenNextRoomsTutorialDialog key and returned unchanged by the
        /// matching getter.
        /// </summary>
        public void SetHasSeenNextRoomsTutorialDialog(bool hasSeenTutorialDialogue) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenNextRoomsTutorialDialog.ToString(), hasSeenTutorialDialogue);
        }

        public bool GetHasSeenNextRoomsTutorialDialog() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenNextRoomsTutorialDialog.ToString());
        }

        public void SetHasSeenLightsOffCutscene(bool hasSeen) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenLightsOffCutscene.ToString(), hasSeen);
        }

        public bool GetHasSeenLightsOffCutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenLightsOffCutscene.ToString());
        }

        public void SetHasSeenCorpseCutscene(bool hasSeen) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenCorpseCutscene.ToString(), hasSeen);
        }

        public bool GetHasSeenCorpseCutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenCorpseCutscene.ToString());
        }
        public void SetHasSeenMagicStoreBoxCutscene(bool hasSeen) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenMagicStoreBoxCutscene.ToString(), hasSeen);
        }

        public bool GetHasSeenMagicStoreBoxCutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenMagicStoreBoxCutscene.ToString());
        }

        public void SetHasSeenElevatorCutscene(bool hasSeen) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenElevatorCutscene.ToString(), hasSeen);
        }

        public bool GetHasSeenElevatorCutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenElevatorCutscene.ToString());
        }

        /// <summary>
        /// The getter for this key is named HasSeenTimeMazeDoorCutscene, without a Get prefix.
        /// </summary>
        public void SetHasSeenTimeMazeDoorCutscene(bool hasSeenCutscene) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenTimeMazeDoorCutscene.ToString(), hasSeenCutscene);
        }

        public bool HasSeenTimeMazeDoorCutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenTimeMazeDoorCutscene.ToString());
        }

        /// <summary>
        /// The key is HasSeenUnderConstructionDoorFakeWall, which differs from the method name;
        /// search by the key name when tracing this flag in saved data.
        /// </summary>
        public void SetHasSeenUnderConstructionFakeWall(bool hasSeenFakeWall) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenUnderConstructionDoorFakeWall.ToString(), hasSeenFakeWall);
        }

        public bool GetHasSeenUnderConstructionFakeWall() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenUnderConstructionDoorFakeWall.ToString());
        }

        
        #endregion
        
        
        #region Pizarro
        
        /// <summary>
        /// Setter and getter share the HasSeenMimi key.
        /// </summary>
        public void SetHasSeenMimi(bool hasSeenMimi) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenMimi.ToString(), hasSeenMimi);
        }

        public bool GetHasSeenMimi() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenMimi.ToString());
        }

        /// <summary>
        /// Setter and getter share the HasShownMissingColorsPizarro key; the getter has no Get
        /// prefix.
        /// </summary>
        public void SetHasShownMissingColorsPizarro(bool hasSeenPizarro) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasShownMissingColorsPizarro.ToString(), hasSeenPizarro);
        }

        public bool HasShownMissingColorsPizarro() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasShownMissingColorsPizarro.ToString());
        }
        
        /// <summary>
        /// The value passed is stored as-is under HasAllColorsInSketchy and returned unchanged by
        /// GetSketchyHasAllColors.
        /// </summary>
        public void SetSketchyHasAllColors(bool hasMissingColors) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasAllColorsInSketchy.ToString(), hasMissingColors);
        }

        public bool GetSketchyHasAllColors() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasAllColorsInSketchy.ToString());
        }

        
        #endregion
        

        #region WebSurfer

        /// <summary>
        /// Login state is a plain stored bool; no other method here reads it to gate anything.
        /// </summary>
        public void SetIsLoggedInIntoNextRooms(bool isLoggedIn) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.IsLoggedIn.ToString(), isLoggedIn);
        }
        
        public bool IsLoggedInIntoNextRooms() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.IsLoggedIn.ToString());
        }

        /// <summary>
        /// The history is read through GetWebSurferHistory, so on an empty history the four default
        /// entries are included in what gets stored along with the new one.
        /// </summary>
        public void AddWebsiteToHistory(string websiteUrl, bool hasBeenVisited) {
            Dictionary<string, WebsiteMetadata> webSurferHistory = GetWebSurferHistory();
            // Indexer assignment adds or replaces; re-adding a known URL with hasBeenVisited false
            // turns a visited entry back to unvisited.
            webSurferHistory[websiteUrl] = new WebsiteMetadata(websiteUrl, hasBeenVisited);
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.WebsurferHistory.ToString(), webSurferHistory);
        }

        /// <summary>
        /// Returns the stored history, seeded with defaults when it is empty.
        /// </summary>
        public Dictionary<string, WebsiteMetadata> GetWebSurferHistory() {
            Dictionary<string, WebsiteMetadata> webSurferHistory = ((IChapterPersistenceRepository)this).GetData<Dictionary<string, WebsiteMetadata>>(DEMallPersistenceKeys.WebsurferHistory.ToString());

            // The check is on Count, so any empty history, including one emptied later, gets the
            // four defaults again on the next read.
            if (webSurferHistory.Count == 0) {
                // Four fixed sites are added, all marked unvisited; this method never calls
                // StoreData, so they are written under the key only when AddWebsiteToHistory
                // stores the dictionary.
                webSurferHistory["http://chainmailer.com/m4x1mus/inbox/page2"] = new WebsiteMetadata("http://chainmailer.com/m4x1mus/inbox/page2", false);
                webSurferHistory["http://thefiddler.com"] = new WebsiteMetadata("http://thefiddler.com", false);
                webSurferHistory["http://questchart.com/directions/home-renodt"] = new WebsiteMetadata("http://questchart.com/directions/home-renodt", false);
                webSurferHistory["http://questchart.com/directions/home-divisionterrace"] = new WebsiteMetadata("http://questchart.com/directions/home-divisionterrace", false);
            }
            return webSurferHistory; 
        }

        public void SetHasNewWebSurferCachedWebsites(int newCachedWebsite) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasNewWebSurferCachedWebsites.ToString(), newCachedWebsite);

        }

        public bool HasNewWebSurferCachedWebsites() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasNewWebSurferCachedWebsites.ToString());
        }



        #endregion


        #region ScreenSaverMaze

        /// <summary>
        /// Each int pair in this region stores the number as given with no bounds check.
        /// </summary>
        public int GetMovieQuizIndex() {
            return ((IChapterPersistenceRepository)this).GetData<int>(DEMallPersistenceKeys.MovieQuizIndex.ToString());
        }

        public void SetMovieQuizIndex(int currentMovieQuizIndex) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.MovieQuizIndex.ToString(), currentMovieQuizIndex);
        }
        /// <summary>
        /// Stored under UnderConstructionDoorIndex; the value read for a save that never set it
        /// depends on GetData.
        /// </summary>
        public int GetUnderConstructionCurrentDoorIndex() {
            return ((IChapterPersistenceRepository)this).GetData<int>(DEMallPersistenceKeys.UnderConstructionDoorIndex.ToString());
        }

        public void SetUnderConstructionCurrentDoorIndex(int doorIndex) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.UnderConstructionDoorIndex.ToString(), doorIndex);
        }

        /// <summary>
        /// Independent of the door index; changing the index does not touch this flag.
        /// </summary>
        public bool GetUnderConstructionHasDoorGlitched() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.UnderConstructionHasDoorGlitched.ToString());
        }

        public void SetUnderConstructionHasDoorGlitched(bool hasGlitched) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.UnderConstructionHasDoorGlitched.ToString(), hasGlitched);
        }
        /// <summary>
        /// Started and finished are separate keys, and nothing here keeps them consistent; a save
        /// can hold finished true while started is false.
        /// </summary>
        public bool GetHasFullScreenSequenceFinish() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasFullScreenSequenceFinish.ToString());
        }

        public void SetHasFullScreenSequenceFinish(bool hasFinishedSequence) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasFullScreenSequenceFinish.ToString(), hasFinishedSequence);
        }
        
        /// <summary>
        /// Checked separately from the finished flag; a sequence that started and finished reads
        /// true from both.
        /// </summary>
        public bool GetHasFullScreenSequenceStarted() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasFullScreenSequenceStarted.ToString());
        }

        public void SetHasFullScreenSequenceStarted(bool hasSequenceStarted) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasFullScreenSequenceStarted.ToString(), hasSequenceStarted);
        }
        
        /// <summary>
        /// The setter for this key is named SetGetCurrentBrokenCircuitsIndex; both use the
        /// BrokenCircuits key.
        /// </summary>
        public int GetCurrentBrokenCircuitsIndex() {
            return ((IChapterPersistenceRepository)this).GetData<int>(DEMallPersistenceKeys.BrokenCircuits.ToString());
        }

        public void SetGetCurrentBrokenCircuitsIndex(int currentBrokenCircuitsIndex) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.BrokenCircuits.ToString(), currentBrokenCircuitsIndex);
        }
        
        /// <summary>
        /// Plain stored bool; it stays true across loads until
        /// SetPlayerLockedInScreenSaverMaze(false) is called.
        /// </summary>
        public bool IsPlayerLockedInScreenSaverMaze() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.IsLockedOnScreenSaverMaze.ToString());
        }

        public void SetPlayerLockedInScreenSaverMaze(bool isPlayerLockedInScreenSaverMaze) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.IsLockedOnScreenSaverMaze.ToString(), isPlayerLockedInScreenSaverMaze);
        }

        /// <summary>
        /// UpdateNavigationData reads this on each call, so toggling it with
        /// SetIsGuppyNextRoomsModeOn takes effect from the next navigation update.
        /// </summary>
        public bool IsGuppyNextRoomsModeOn() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.GuppysNextRoomsSwitch.ToString());
        }
        
        public void SetIsGuppyNextRoomsModeOn(bool isOnGuppyMode) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.GuppysNextRoomsSwitch.ToString(), isOnGuppyMode);
        }
        #endregion
        
        #region ArtStore/PhotoLab

        /// <summary>
        /// The art store and photo lab getters and setters are interleaved; each door has its own
        /// key and they never affect each other.
        /// </summary>
        public bool GetHasUnlockedArtStoreDoor() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasUnlockedArtStoreDoor.ToString());
        }

        public void SetHasUnlockedPhotoLabDoor(bool hasUnlockedDoor) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasUnlockedPhotoLabDoor.ToString(), hasUnlockedDoor);
        }

        public bool GetHasUnlockedPhotoLabDoor() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasUnlockedPhotoLabDoor.ToString());
        }

        public void SetHasUnlockedArtStoreDoor(bool hasUnlockedDoor) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasUnlockedArtStoreDoor.ToString(), hasUnlockedDoor);
        }

        /// <summary>
        /// The notification flag is separate from the door flag, so whether a notification was sent
        /// is tracked apart from whether the door is unlocked.
        /// </summary>
        public bool GetHasUnlockedArtStoreDoorNotification() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.UnlockedArtStoreDoorNotification.ToString());
        }

        public void SetHasUnlockedArtStoreDoorNotification(bool hasSendNotification) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.UnlockedArtStoreDoorNotification.ToString(), hasSendNotification);
        }
        #endregion
        
        #region ArcadeRelated
        
        /// <summary>
        /// Current ticket total as last stored.
        /// </summary>
        public int GetCurrentArcadeTickets() {
            return ((IChapterPersistenceRepository)this).GetData<int>(DEMallPersistenceKeys.ArcadeTickets.ToString());
        }

        /// <summary>
        /// Read, add, write back: with 10 stored, adding 5 stores 15, and adding -3 then stores 12.
        /// No lower bound is applied, so negative amounts can take the total below zero.
        /// </summary>
        public void AddArcadeTickets(int ticketsToAdd) {
            int current = GetCurrentArcadeTickets();
            current += ticketsToAdd;
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.ArcadeTickets.ToString(), current);
        }

        /// <summary>
        /// Reads the IsFirstTimePlayingWormHole key; its setter writes the value passed.
        /// </summary>
        public bool HasPlayedWormHole() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.IsFirstTimePlayingWormHole.ToString());
        }

        public void SetHasPlayedWormHole(bool isFirstTimePlaying) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.IsFirstTimePlayingWormHole.ToString(), isFirstTimePlaying);
        }

        /// <summary>
        /// Reads the IsFirstTimePlayingMineSniffer key; its setter writes the value passed.
        /// </summary>
        public bool HasPlayedMineSniffer() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.IsFirstTimePlayingMineSniffer.ToString());
        }

        public void SetHasPlayedMineSniffer(bool isFirstTimePlaying) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.IsFirstTimePlayingMineSniffer.ToString(), isFirstTimePlaying);
        }

        /// <summary>
        /// Returns the stored list; SetWormHoleLeaderboards replaces it whole.
        /// </summary>
        public List<NextRoomsWormHoleLeaderboardEntry> GetWormHoleLeaderboards() {
            return ((IChapterPersistenceRepository)this).GetData<List<NextRoomsWormHoleLeaderboardEntry>>(DEMallPersistenceKeys.WormHoleLeaderboards.ToString());
        }

        /// <summary>
        /// Stores the list passed; no sorting or length limit is applied.
        /// </summary>
        public void SetWormHoleLeaderboards(List<NextRoomsWormHoleLeaderboardEntry> leaderboardEntries) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.WormHoleLeaderboards.ToString(), leaderboardEntries);
        }
        /// <summary>
        /// The mine sniffer board uses the same entry type as the worm hole board but its own key,
        /// so the two boards never mix.
        /// </summary>
        public List<NextRoomsWormHoleLeaderboardEntry> GetMineSnifferLeaderboards() {
            return ((IChapterPersistenceRepository)this).GetData<List<NextRoomsWormHoleLeaderboardEntry>>(DEMallPersistenceKeys.MineSnifferLeaderboards.ToString());
        }

        public void SetMineSnifferLeaderboards(List<NextRoomsWormHoleLeaderboardEntry> leaderboardEntries) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.MineSnifferLeaderboards.ToString(), leaderboardEntries);
        }
        
        /// <summary>
        /// Appends one entry and writes the whole list back through SetMineSnifferLeaderboards.
        /// Nothing sorts, trims or removes duplicates, so the list grows by one on each call in
        /// insertion order, and a repeated gamertag gets a second entry.
        /// </summary>
        public void AddNewMineSnifferLeaderboardEntry(string gamertag, int score) {
            List<NextRoomsWormHoleLeaderboardEntry> leaderboards = GetMineSnifferLeaderboards();
            leaderboards.Add(new NextRoomsWormHoleLeaderboardEntry(gamertag, score));
            SetMineSnifferLeaderboards(leaderboards);
        }
        
        #endregion

        #region PhotoLabRelated

        /// <summary>
        /// Read and opened are tracked under two keys; one can be true while the other is false.
        /// </summary>
        public bool HasReadScreenSaverMazeStp() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasReadScreenSaverMazeStp.ToString());
        }

        public void SetHasReadScreenSaverMazeStp(bool hasReadStp) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasReadScreenSaverMazeStp.ToString(), hasReadStp);
        }

        public bool HasOpenedScreenSaverMazeStp() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasOpenedScreenSaverMazeStp.ToString());
        }

        public void SetHasOpenedScreenSaverMazeStp(bool hasOpenedStp) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasOpenedScreenSaverMazeStp.ToString(), hasOpenedStp);
        }
        
        #endregion

        
        #region Roomies
        /// <summary>
        /// Plain flag pair; a save that never set it reads whatever GetData yields for the key.
        /// </summary>
        public bool HasSeenMallFirstFloor() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenMallFirstFloor.ToString());
        }

        public void SetHasSeenMallFirstFloor(bool hasSeenMallFirstFloor) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenMallFirstFloor.ToString(), hasSeenMallFirstFloor);
        }
        
        /// <summary>
        /// This pair and the two below each track one conversation as seen, under its own key.
        /// </summary>
        public bool HasSeenPizarroArcadeSoldOut() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenPizarroArcadeSoldOut.ToString());
        }

        public void SetHasSeenPizarroArcadeSoldOut(bool hasSeenConversation) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenPizarroArcadeSoldOut.ToString(), hasSeenConversation);
        }

        public bool HasSeenPizarroTimeMazeStp() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenPizarroTimeMazeStp.ToString());
        }

        public void SetHasSeenPizarroTimeMazeStp(bool hasSeenConversation) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenPizarroTimeMazeStp.ToString(), hasSeenConversation);
        }
        
        public bool HasSeenPizarroCopperBoxMessage() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenPizarroCopperBoxMessage.ToString());
        }

        public void SetHasSeenPizarroCopperBoxMessage(bool hasSeenConversation) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenPizarroCopperBoxMessage.ToString(), hasSeenConversation);
        }
        
        /// <summary>
        /// Setter and getter share HasUnlockedMaxsJournal.
        /// </summary>
        public void SetHasUnlockedMaxsJournal(bool hasUnlocked) { 
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasUnlockedMaxsJournal.ToString(), hasUnlocked);
        }
        
        public bool GetHasUnlockedMaxsJournal() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasUnlockedMaxsJournal.ToString());
        }     
        /// <summary>
        /// Stored under HasReadMaxFirstChronolog, a key name that differs from the method name.
        /// </summary>
        public void SetHasReadFirstMaxChronologEntry(bool hasUnlocked) { 
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasReadMaxFirstChronolog.ToString(), hasUnlocked);
        }
        
        public bool GetHasReadFirstMaxChronologEntry() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasReadMaxFirstChronolog.ToString());
        }  
        
        public void SetHasWrittenGuppysFourthEntry(bool hasUnlocked) { 
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasWrittenGuppysFourthEntry.ToString(), hasUnlocked);
        }
        
        public bool GetHasWrittenGuppysFourthEntry() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasWrittenGuppysFourthEntry.ToString());
        }
        
        /// <summary>
        /// Returns an int, not a bool: the index stored by SetHasWrittenElevatorGuppyEntry under
        /// HasWrittenGuppyElevatorEntry.
        /// </summary>
        public int HasWrittenElevatorGuppyEntry() {
            return ((IChapterPersistenceRepository)this).GetData<int>(DEMallPersistenceKeys.HasWrittenGuppyElevatorEntry.ToString());
        }
        
        public void SetHasWrittenElevatorGuppyEntry(int index) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasWrittenGuppyElevatorEntry.ToString(), index);
        }
        
        /// <summary>
        /// Bool flag under HasWrittenGuppyFinalEntry, separate from HasReadGuppyFinalEntry below.
        /// </summary>
        public bool HasWrittenGuppyFinalEntry() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasWrittenGuppyFinalEntry.ToString());
        }
        
        public void SetHasWrittenGuppyFinalEntry(bool hasWrittenEntry) { 
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasWrittenGuppyFinalEntry.ToString(), hasWrittenEntry);
        }
        
        public void SetHasVisitedElevator(bool hasUnlocked) { 
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasVisitedElevator.ToString(), hasUnlocked);
        }
        
        public bool HasVisitedElevator() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasVisitedElevator.ToString());
        }
        
        /// <summary>
        /// Separate from HasVisitedElevator; visiting and finishing this cutscene are stored apart.
        /// </summary>
        public void SetHasFinishedChronologElevatorCutscene(bool hasFinishedCutscene) { 
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasFinishedChronologElevatorCutscene.ToString(), hasFinishedCutscene);
        }
        public bool HasFinishedChronologElevatorCutscene() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasFinishedChronologElevatorCutscene.ToString());
        }
        
        /// <summary>
        /// Reading and writing the final entry are separate keys, so either can be set without the
        /// other.
        /// </summary>
        public void SetHasReadGuppyFinalEntry(bool hasUnlocked) { 
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasReadGuppyFinalEntry.ToString(), hasUnlocked);
        }
        
        public bool HasReadGuppyFinalEntry() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasReadGuppyFinalEntry.ToString());
        }

        
        #endregion

        #region ArcadePrizes

        /// <summary>
        /// Same scheme as AddVisitedSection: the prize name is added to the stored string set, and
        /// a prize already claimed returns before any write.
        /// </summary>
        public void ClaimArcadePrize(DEArcadePrize deArcadePrize) {
            HashSet<string> prizesClaimed =  GetStringifyArcadeClaimedPrizes();
            if (!prizesClaimed.Add(deArcadePrize.ToString())) {
                return;
            }
            
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.ArcadePrizesClaimed.ToString(), prizesClaimed);    
        }

        /// <summary>
        /// Parses every stored name; Enum.Parse throws if a name no longer matches a DEArcadePrize
        /// member.
        /// </summary>
        public HashSet<DEArcadePrize> GetArcadeClaimedPrizes() {
            return GetStringifyArcadeClaimedPrizes()
                .Select(System.Enum.Parse<DEArcadePrize>)
                .ToHashSet();
        }

        /// <summary>
        /// Shared string reader for ClaimArcadePrize and GetArcadeClaimedPrizes.
        /// </summary>
        private HashSet<string> GetStringifyArcadeClaimedPrizes() {
            return ((IChapterPersistenceRepository)this).GetData<HashSet<string>>(DEMallPersistenceKeys.ArcadePrizesClaimed.ToString());
        }

        #endregion

        
        #region Interactables

        /// <summary>
        /// A getter that can write: an unknown ID gets a new default entry, which is stored before
        /// its state is returned.
        /// </summary>
        public string GetInteractableState(string interactableId) {
            Dictionary<string, NextRoomsInteractablePersistence> nextRoomsInteractablePersistence = GetNextRoomsInteractablePersistence();
            
            NextRoomsInteractablePersistence interactablePersistence;
            // Known IDs return their stored state with no write.
            if (nextRoomsInteractablePersistence.TryGetValue(interactableId, out interactablePersistence)) {
                return interactablePersistence.state;
            }

            // Logged once per new ID; after the entry is stored, the next call for the same ID
            // finds it and stays silent.
            Debug.LogWarning($"Can't find interactable {interactableId} on persistence repository, creating default entry");
            interactablePersistence = new NextRoomsInteractablePersistence();
            // Add cannot collide here because TryGetValue just missed this key.
            nextRoomsInteractablePersistence.Add(interactableId, interactablePersistence);
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.InteractableState.ToString(), nextRoomsInteractablePersistence);

            // Returns the state a freshly constructed NextRoomsInteractablePersistence carries.
            return interactablePersistence.state;
        }

        /// <summary>
        /// Creates or updates: unknown IDs get a new entry with the given state, known IDs have
        /// their state replaced. The whole dictionary is written back either way.
        /// </summary>
        public void SetInteractableState(string interactableId, string state) {
            Dictionary<string, NextRoomsInteractablePersistence> nextRoomsInteractablePersistence = GetNextRoomsInteractablePersistence();
            if (!nextRoomsInteractablePersistence.ContainsKey(interactableId)) {
                NextRoomsInteractablePersistence interactablePersistence = new NextRoomsInteractablePersistence {
                    state = state
                };
                nextRoomsInteractablePersistence.Add(interactableId, interactablePersistence);
            } else {
                // Changes the existing entry object in place; the StoreData after the branch
                // writes the dictionary holding it.
                nextRoomsInteractablePersistence[interactableId].state = state;
            }
            
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.InteractableState.ToString(), nextRoomsInteractablePersistence);
        }

        /// <summary>
        /// Shared reader for both interactable methods; the callers use TryGetValue, ContainsKey
        /// and Add on its result.
        /// </summary>
        private Dictionary<string, NextRoomsInteractablePersistence> GetNextRoomsInteractablePersistence() {
            return ((IChapterPersistenceRepository)this).GetData<Dictionary<string, NextRoomsInteractablePersistence>>(DEMallPersistenceKeys.InteractableState.ToString());
        }
        #endregion

        
        #region Conversations

        /**
         * Marks a conversation as finished, which means it won't show up in the UI anymore
         */
        public void FinishConversation(DERoomie roomie, string conversationId) {
            // Reads the unlocked-conversations dictionary, which is written back at the end
            // whether or not the roomie was found.
            Dictionary<string, NextRoomsRoomieConversationPersistence> availableConversations = GetAllAvailableRoomieConversations();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            // Conversation dictionaries are keyed by GetDisplayName(), not by the enum member name
            // used for the roomie set, so a change to a display name stops lookups from finding
            // older entries.
            if (availableConversations.TryGetValue(roomie.GetDisplayName(), out roomieConversations)) {
                roomieConversations.RemoveConversation(conversationId);

                // Only reached when the roomie has an unlocked entry; for an unknown roomie
                // nothing is recorded as finished. The finished dictionary is stored here, before
                // the unlocked dictionary is stored below.
                MarkConversationAsFinished(roomie, conversationId);
            } else {
                Debug.LogWarning($"Attempting to finish a conversation of invalid roomie: {roomie} conversationId: {conversationId}");
            }

            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.AvailableRoomieConversations.ToString(), availableConversations);
        }

        /// <summary>
        /// Create or add: a roomie with no finished entry gets a new one holding just this ID;
        /// otherwise the ID is added to the existing entry. The finished dictionary is then stored.
        /// </summary>
        public void MarkConversationAsFinished(DERoomie roomie, string conversationId) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> finishedConversations = GetFinishedRoomieConversations();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            // The same display-name key is used in every conversation dictionary, so the three
            // dictionaries line up per roomie.
            if (!finishedConversations.ContainsKey(roomie.GetDisplayName())) {
                HashSet<string> newRoomieConversations = new HashSet<string>();
                newRoomieConversations.Add(conversationId);
                roomieConversations = new NextRoomsRoomieConversationPersistence(newRoomieConversations);
                
                finishedConversations.Add(roomie.GetDisplayName(), roomieConversations);
            } else {
                // Adds to the existing entry object in place before the dictionary is stored.
                finishedConversations[roomie.GetDisplayName()].AddConversation(conversationId);
            }

            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.FinishedConversations.ToString(), finishedConversations);
        }

        /// <summary>
        /// Checks the finished dictionary only; a conversation can be both finished and still
        /// unlocked if DeleteConversationForRoomie or UnlockConversationForRoomie were used.
        /// </summary>
        public bool IsRoomieConversationFinished(DERoomie roomie, string conversationId) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> finishedRoomieConversations = GetFinishedRoomieConversations();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            if (finishedRoomieConversations.TryGetValue(roomie.GetDisplayName(), out roomieConversations)) {
                // The same persistence type is reused for all three dictionaries, so its
                // availableConversations field here holds finished IDs.
                return roomieConversations.availableConversations.Contains(conversationId);
            }

            // An unknown roomie counts as having no finished conversations.
            return false;
        }
        
        /// <summary>
        /// Same create-or-add scheme as MarkConversationAsFinished, but under the
        /// ConversationNotifications key.
        /// </summary>
        public void MarkConversationNotificationAsGiven(DERoomie roomie, string conversationId) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> notificationsGiven = GetAvailableRoomieConversationNotifications();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            // The first notification for a roomie creates its entry holding only this ID.
            if (!notificationsGiven.ContainsKey(roomie.GetDisplayName())) {
                HashSet<string> newRoomieConversations = new HashSet<string>();
                newRoomieConversations.Add(conversationId);
                roomieConversations = new NextRoomsRoomieConversationPersistence(newRoomieConversations);
                
                notificationsGiven.Add(roomie.GetDisplayName(), roomieConversations);
            } else {
                notificationsGiven[roomie.GetDisplayName()].AddConversation(conversationId);
            }

            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.ConversationNotifications.ToString(), notificationsGiven);
        }
        
        /// <summary>
        /// Looks in the notification dictionary, where availableConversations holds the IDs already
        /// notified.
        /// </summary>
        public bool HasGivenNotificationForRoomieConversation(DERoomie roomie, string conversationId) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> notificationsGiven = GetAvailableRoomieConversationNotifications();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            if (notificationsGiven.TryGetValue(roomie.GetDisplayName(), out roomieConversations)) {
                return roomieConversations.availableConversations.Contains(conversationId);
            }

            // An unknown roomie has had no notifications given.
            return false;
        }
        
        /// <summary>
        /// Adds the ID to the roomie's unlocked set, creating the entry on first use. It does not
        /// look at the finished dictionary, so a finished conversation can be unlocked again.
        /// </summary>
        public void UnlockConversationForRoomie(DERoomie roomie, string conversationId) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> availableConversations = GetAllAvailableRoomieConversations();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            // The first unlock for a roomie creates its entry with just this ID.
            if (!availableConversations.ContainsKey(roomie.GetDisplayName())) {
                HashSet<string> newRoomieConversations = new HashSet<string>();
                newRoomieConversations.Add(conversationId);
                roomieConversations = new NextRoomsRoomieConversationPersistence(newRoomieConversations);
                
                availableConversations.Add(roomie.GetDisplayName(), roomieConversations);
            } else {
                availableConversations[roomie.GetDisplayName()].AddConversation(conversationId);
            }

            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.AvailableRoomieConversations.ToString(), availableConversations);
        }

        /// <summary>
        /// Removes the ID from the roomie's unlocked entry, or logs a warning for an unknown
        /// roomie. Unlike FinishConversation, it does not record the conversation as finished.
        /// </summary>
        public void DeleteConversationForRoomie(DERoomie roomie, string conversationId) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> availableConversations = GetAllAvailableRoomieConversations();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            if (availableConversations.TryGetValue(roomie.GetDisplayName(), out roomieConversations)) {
                roomieConversations.RemoveConversation(conversationId);
            } else {
                Debug.LogWarning($"Attempting to delete a conversation of invalid roomie: {roomie} conversationId: {conversationId}");
            }
        }

        /// <summary>
        /// Returns false for an unknown roomie as well as for an ID not in its unlocked set.
        /// </summary>
        public bool IsConversationAvailableForRoomie(DERoomie roomie, string conversationId) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> availableConversations = GetAllAvailableRoomieConversations();
            NextRoomsRoomieConversationPersistence roomieConversations;
            
            if (availableConversations.TryGetValue(roomie.GetDisplayName(), out roomieConversations)) {
                return roomieConversations.availableConversations.Contains(conversationId);
            }

            return false;
        }

        /// <summary>
        /// Returns the roomie's unlocked IDs, creating and storing an empty entry when the roomie
        /// has none.
        /// </summary>
        public HashSet<string> GetAvailableConversationsByRoomie(DERoomie roomie) {
            Dictionary<string, NextRoomsRoomieConversationPersistence> availableConversations = GetAllAvailableRoomieConversations();
            
            NextRoomsRoomieConversationPersistence roomieConversations;
            if (availableConversations.TryGetValue(roomie.GetDisplayName(), out roomieConversations)) {
                // Returns the set held by the entry itself, not a copy, so changes made by the
                // caller change that entry.
                return roomieConversations.availableConversations;
            }
            
            // Like GetInteractableState, a read that writes: the default entry is added and
            // stored, so the warning appears only on the first call for a roomie.
            Debug.LogWarning($"Can't find roomie {roomie} on persistence repository, creating default entry");
            roomieConversations = new NextRoomsRoomieConversationPersistence();
            availableConversations.Add(roomie.GetDisplayName(), roomieConversations);
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.AvailableRoomieConversations.ToString(), availableConversations);

            // The set of the new default entry, as built by its parameterless constructor.
            return roomieConversations.availableConversations;
        }

        /// <summary>
        /// Public, unlike the finished and notification readers, and used by every
        /// unlocked-conversation method above.
        /// </summary>
        public Dictionary<string, NextRoomsRoomieConversationPersistence> GetAllAvailableRoomieConversations() {
            return ((IChapterPersistenceRepository)this).GetData<Dictionary<string, NextRoomsRoomieConversationPersistence>>(DEMallPersistenceKeys.AvailableRoomieConversations.ToString());
        }
        
        /// <summary>
        /// Backs MarkConversationAsFinished and IsRoomieConversationFinished.
        /// </summary>
        private Dictionary<string, NextRoomsRoomieConversationPersistence> GetFinishedRoomieConversations() {
            return ((IChapterPersistenceRepository)this).GetData<Dictionary<string, NextRoomsRoomieConversationPersistence>>(DEMallPersistenceKeys.FinishedConversations.ToString());
        }
        
        /// <summary>
        /// Backs the two notification methods above.
        /// </summary>
        private Dictionary<string, NextRoomsRoomieConversationPersistence> GetAvailableRoomieConversationNotifications() {
            return ((IChapterPersistenceRepository)this).GetData<Dictionary<string, NextRoomsRoomieConversationPersistence>>(DEMallPersistenceKeys.ConversationNotifications.ToString());
        }
        #endregion

        
        #region Dialogues

        /// <summary>
        /// First and second time-maze dialogues have separate keys, so each can be tracked on its
        /// own.
        /// </summary>
        public bool HasSeenPizarroTimeMazeDialogue() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenPizarroTimeMazeDialogue.ToString());
        }

        public void SetHasSeenPizarroTimeMazeDialogue(bool hasSeenDialogue) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenPizarroTimeMazeDialogue.ToString(), hasSeenDialogue);
        }

        public bool HasSeenPizarroTimeMazeSecondDialogue() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenPizarroTimeMazeSecondDialogue.ToString());
        }

        public void SetHasSeenPizarroTimeMazeSecondDialogue(bool hasSeenDialogue) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenPizarroTimeMazeSecondDialogue.ToString(), hasSeenDialogue);
        }

        /// <summary>
        /// Plain flag pair under HasSeenPizarroVendingMachineNoFunds.
        /// </summary>
        public bool HasSeenPizarroVendingMachineNoFunds() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.HasSeenPizarroVendingMachineNoFunds.ToString());
        }

        public void SetHasSeenPizarroVendingMachineNoFunds(bool hasSeenDialogue) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.HasSeenPizarroVendingMachineNoFunds.ToString(), hasSeenDialogue);
        }
        
        /// <summary>
        /// Returns the stored bool as-is; its meaning is whatever
        /// SetFirstTimeInteractingWithNonogramDoor last wrote.
        /// </summary>
        public bool FirstTimeInteractingWithNonogramDoor() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.FirstTimeInteractingWithNonogramDoor.ToString());
        }

        public void SetFirstTimeInteractingWithNonogramDoor(bool hasSeenDialogue) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.FirstTimeInteractingWithNonogramDoor.ToString(), hasSeenDialogue);
        }

        #endregion


        #region Debug

        /// <summary>
        /// Debug switches are stored in the same chapter data as progress, so they persist with the
        /// save like any other flag.
        /// </summary>
        public bool UseFloorsDebugMenu() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.FloorMenuDebugMode.ToString());
        }

        public void SetUseFloorsDebugMenu(bool useDebugMenu) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.FloorMenuDebugMode.ToString(), useDebugMenu);
        }

        /// <summary>
        /// Stored and read the same way as the floor menu switch above, under its own key.
        /// </summary>
        public bool OverrideLoadingScreen() {
            return ((IChapterPersistenceRepository)this).GetData<bool>(DEMallPersistenceKeys.OverrideLoadingScreen.ToString());
        }

        public void SetOverrideLoadingScreen(bool overrideLoadingScreen) {
            ((IChapterPersistenceRepository)this).StoreData(DEMallPersistenceKeys.OverrideLoadingScreen.ToString(), overrideLoadingScreen);
        }

        #endregion
    }
}
