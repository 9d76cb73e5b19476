/*
 * Keeps the Cave chapter's progress for the Halibut user as named entries in a key/value
 * dictionary, using the default methods of IChapterPersistenceRepository. One lazily created
 * instance loads the chapter data on first access. Each getter reads one key. Each setter writes
 * one key and hands the whole dictionary back to SaveDataManager. Set-like progress (unlocked
 * files, played sounds, glitch texts) and the web browser history are each kept as one collection
 * under a single key, which is read, changed and written back as a whole.
 */
using System;
using System.Collections.Generic;
using Progress.SaveData.WebSurfer;


namespace Progress.SaveData
{
    public class CavePersistenceRepository : IChapterPersistenceRepository
    {
        /// <summary>
        /// Shared instance; it stays null until Instance is first read.
        /// </summary>
        static CavePersistenceRepository instance;
        
        /// <summary>
        /// The user and chapter values together choose which saved dictionary this repository reads
        /// and writes.
        /// </summary>
        public DEUser PersistenceRepositoryUser => DEUser.Halibut;
        public DEChapter PersistenceRepositoryChapter => DEChapter.Cave;
        /// <summary>
        /// Implemented explicitly because the interface declares it protected; it holds the loaded
        /// dictionary, or null before loading and after ClearCache.
        /// </summary>
        Dictionary<string, object> IChapterPersistenceRepository.ChapterData { get; set; }
        /// <summary>
        /// Set by LoadChapterData and cleared by ClearCache; while it is false, the next GetData or
        /// StoreData call loads first.
        /// </summary>
        public bool IsLoaded { get; set; } 
        
        public static CavePersistenceRepository Instance
        {
            get
            {
                // The first read creates the instance and loads its data at once; later reads
                // return the same object without loading again.
                if( instance != null)
                    return instance;
                instance = new CavePersistenceRepository();
                ((IChapterPersistenceRepository)instance).LoadChapterData();
                return instance;
            }
        }

        /// <summary>
        /// The interface's GetData and StoreData have default bodies, which C# exposes only through
        /// the interface type, so these wrappers cast this to it.
        /// </summary>
        T GetData<T>(string key) 
            => ((IChapterPersistenceRepository)this).GetData<T>(key);
        void StoreData(string key, object data) 
            => ((IChapterPersistenceRepository)this).StoreData(key, data);
        
        /// <summary>
        /// A missing key makes GetData return an empty set, so an id never stored reports false.
        /// </summary>
        public bool IsFileUnlocked(string requiredFileId)
         => GetUnlockedFiles().Contains(requiredFileId);
        public void AddFileUnlocked(string requiredFileId)
        {
            var unlockedFiles = GetUnlockedFiles();
            // HashSet.Add returns false for an id already present, so a repeat unlock skips the
            // save; adding the same id twice stores once.
            if (!unlockedFiles.Add(requiredFileId)) return;
            // The set goes back under the key it was read from and replaces that entry as a whole.
            StoreData("FilesUnlocked", unlockedFiles);
        }

        /// <summary>
        /// If the stored value is not a HashSet&lt;string&gt;, GetData returns a new empty set, and
        /// the next add overwrites the old value with it.
        /// </summary>
        HashSet<string> GetUnlockedFiles() 
            => GetData<HashSet<string>>("FilesUnlocked");
        
        public bool HasSingleTriggerSfxPlayed(string sfxId) 
            => GetPlayedSingleTriggerSfxs().Contains(sfxId);
        public void AddSingleTriggerSfxPlayed(string sfxId)
        {
            var playedSingleTriggerSfxs = GetPlayedSingleTriggerSfxs();
            // This uses the same read, add and store steps as AddFileUnlocked, so each sound id is
            // recorded once.
            if (!playedSingleTriggerSfxs.Add(sfxId)) return;
            StoreData("SingleTriggerSfxsPlayed", playedSingleTriggerSfxs);
        }
        
        HashSet<string> GetPlayedSingleTriggerSfxs() 
            => GetData<HashSet<string>>("SingleTriggerSfxsPlayed");
        
        public bool GetHasGlitchyTextPlayed(string glitchId)
            => GetPlayedGlitchyTexts().Contains(glitchId);
        public void SetHasGlitchyTextPlayed(string glitchId)
        {
            var playedGlitchyTexts = GetPlayedGlitchyTexts();
            // Glitch ids follow the same pattern under their own key, so the three id sets never
            // mix.
            if (!playedGlitchyTexts.Add(glitchId)) return;
            StoreData("HasGlitchyTextPlayed", playedGlitchyTexts);
        }
        HashSet<string> GetPlayedGlitchyTexts() 
            => GetData<HashSet<string>>("HasGlitchyTextPlayed");
        
        public void SetHasReadDEReadMe(bool hasRead)
        {
            StoreData("HasReadDEReadMe", hasRead);
        }
        /// <summary>
        /// Boolean getters return false when the key was never stored, because GetData falls back
        /// to the default value for non-collection types.
        /// </summary>
        public bool GetHasReadDEReadMe() => GetData<bool>("HasReadDEReadMe");
        public void SetHasSeenHallOfMirrorsJumpScare(bool hasSeenJumpScare)
        {
            StoreData("HasSeenHallOfMirrorsJumpScare", hasSeenJumpScare);
        }
        public bool HasSeenHallOfMirrorsJumpScare() => GetData<bool>("HasSeenHallOfMirrorsJumpScare");
        public void SetHasFinishedCave(bool hasUnlocked)
        {
            StoreData("HasFinishedCave", hasUnlocked);
        }
        public bool GetHasFinishedCave() => GetData<bool>("HasFinishedCave");
        public void SetHasChosenTemplePath(bool hasChosen)
        {
            StoreData("HasChosenTemplePath", hasChosen);
        }
        public bool GetHasChosenTemplePath() => GetData<bool>("HasChosenTemplePath");
        public void SetR2AboutHasRenamedCorpse(bool hasRenamed)
        {
            StoreData("R2AboutHasRenamedCorpse", hasRenamed);
        }
        public bool GetR2AboutHasRenamedCorpse() => GetData<bool>("R2AboutHasRenamedCorpse");
        public void SetR2AboutStep4HasOpenedPassword(bool hasOpened)
        {
            // The key name differs from the method name; GetR2AboutStep4HasOpenedPassword reads
            // this same key, so the two must change together.
            StoreData("R2AboutHasFocusedPassword", hasOpened);
        }
        public bool GetR2AboutHasFlattenedFile() => GetData<bool>("R2AboutHasFlattenedFile");
        public void SetR2AboutHasFlattenedFile(bool hasOpened)
        {
            StoreData("R2AboutHasFlattenedFile", hasOpened);
        }
        public bool GetR2AboutStep4HasOpenedPassword() => GetData<bool>("R2AboutHasFocusedPassword");
        public void SetSolvedTemplePathsCount(int pathsCount)
        {
            // The count is kept under the PodiumTrackState key; GetSolvedTemplePathsCount returns
            // 0 until a value is stored.
            StoreData("PodiumTrackState", pathsCount);
        }
        public int GetSolvedTemplePathsCount() => GetData<int>("PodiumTrackState");
        /// <summary>
        /// The A, T and R paths each have their own flag, separate from the solved-path count.
        /// </summary>
        public bool GetHasBeatenPathA() => GetData<bool>("HasBeatenPathA");
        public void SetHasBeatenPathA(bool hasBeaten)
        {
            StoreData("HasBeatenPathA", hasBeaten);
        }
        public bool GetHasBeatenPathT() => GetData<bool>("HasBeatenPathT");
        public void SetHasBeatenPathT(bool hasBeaten)
        {
            StoreData("HasBeatenPathT", hasBeaten);
        }
        public bool GetHasBeatenPathR() => GetData<bool>("HasBeatenPathR");
        public void SetHasBeatenPathR(bool hasBeaten)
        {
            StoreData("HasBeatenPathR", hasBeaten);
        }
        public bool GetHasSeenTopazMessage() 
            => GetData<bool>("HasSeenTopazMessage");
        public void SetHasSeenTopazMessage(bool hasSeenMessage) 
            => StoreData("HasSeenTopazMessage", hasSeenMessage);
        
        public void SetActivateGuppyIntroEntry(bool activate)
        {
            StoreData("ActivateGuppyIntroEntry", activate);
        }

        public bool GetActivateGuppyIntroEntry() => 
            GetData<bool>("ActivateGuppyIntroEntry");

        public void SetHasSeenGuppyInitialCutscene(bool hasSeen) =>
            StoreData("HasSeenGuppyInitialCutscene", hasSeen);
        
        public bool GetHasSeenGuppyInitialCutscene() =>
            GetData<bool>("HasSeenGuppyInitialCutscene");
        
        public void SetHasWrittenGuppyFirstEntry(bool hasSeen) =>
            StoreData("HasWrittenGuppyFirstEntry", hasSeen);
        
        public bool GetHasWrittenGuppyFirstEntry() => 
            GetData<bool>("HasWrittenGuppyFirstEntry");
        
        public void SetHasUnlockedGuppysJournal(bool hasUnlocked) =>
            StoreData("HasUnlockedGuppysJournal", hasUnlocked);
        
        public bool GetHasUnlockedGuppysJournal() => 
            GetData<bool>("HasUnlockedGuppysJournal");
        public void SetHasVisitedHelpUsFind(bool hasVisited) => 
            StoreData("HasVisitedHelpUsFind", hasVisited);
        
        public bool GetHasVisitedHelpUsFind() => 
            GetData<bool>("HasVisitedHelpUsFind");

        /// <summary>
        /// Although the name says Has, this stores an int index; the getter returns 0 when nothing
        /// was stored.
        /// </summary>
        public void SetHasWrittenGuppySecondEntry(int indexSeen) => 
            StoreData("HasWrittenGuppysSecondEntry", indexSeen);
        public int GetHasWrittenGuppySecondEntry() => 
            GetData<int>("HasWrittenGuppysSecondEntry");
        public void SetHasOpenedLastHalibutChronologEntry(bool hasOpened) => 
            StoreData("HasOpenedLastHalibutChronologEntry", hasOpened);
        
        public bool GetHasOpenedLastHalibutChronologEntry() => 
            GetData<bool>("HasOpenedLastHalibutChronologEntry");

        public void SetHasWrittenGuppysThirdEntry(bool hasWritten) => 
            StoreData("HasWrittenGuppysThirdEntry", hasWritten);
        public bool GetHasWrittenGuppysThirdEntry() =>
            GetData<bool>("HasWrittenGuppysThirdEntry");
        public void SetHasNewWebSurferCachedWebsites(int newCachedWebsite) =>
            StoreData("HasNewWebSurferCachedWebsites", newCachedWebsite);
        /// <summary>
        /// The stored int counts as true only when it is positive: 2 gives true, while 0, a
        /// negative value or a missing key gives false.
        /// </summary>
        public bool HasNewWebSurferCachedWebsites() => 
            GetData<int>("HasNewWebSurferCachedWebsites") > 0;
        /// <summary>
        /// Reads, changes and writes back the whole history; the indexer overwrites any entry with
        /// the same url, so adding a site again replaces its visited flag rather than adding a
        /// second entry.
        /// </summary>
        public void AddWebsiteToHistory(string websiteUrl, bool hasBeenVisited)
        {
            var history = GetWebSurferHistory();
            var metadata = new WebsiteMetadata(websiteUrl, hasBeenVisited);
            history[websiteUrl] = metadata;
            // Storing the history also saves any default entries that GetWebSurferHistory seeded
            // into it.
            StoreData("WebsurferHistory", history);
        }

        public Dictionary<string, WebsiteMetadata> GetWebSurferHistory()
        {
            var history = GetData<Dictionary<string, WebsiteMetadata>>("WebsurferHistory");
            // An absent or empty history gets six default sites, all marked unvisited; the seeding
            // itself calls no StoreData.
            if (history.Count == 0)
            {
                history["http://panopticonjournal.com/061497-wa"] = new WebsiteMetadata("http://panopticonjournal.com/061497-wa", false);
                history["http://storytellerplus.com/about"] = new WebsiteMetadata("http://storytellerplus.com/about", false);
                history["http://thefiddler.com"] = new WebsiteMetadata("http://thefiddler.com", false);
                history["http://panopticonjournal.com/092197-wa"] = new WebsiteMetadata("http://panopticonjournal.com/092197-wa", false);
                history["http://questchart.com/directions/home-leilashouse"] = new WebsiteMetadata("http://questchart.com/directions/home-leilashouse", false);
                history["http://questchart.com/directions/compoundroute-home-cmaa"] = new WebsiteMetadata("http://questchart.com/directions/compoundroute-home-cmaa", false);
            }
            return history;
        }
        public void SetHasSeenMaxSecurityQuestions(bool hasUnlocked) =>
            StoreData("HasSeenMaxSecurityQuestions", hasUnlocked);

        public bool GetHasSeenMaxSecurityQuestions() =>
            GetData<bool>("HasSeenMaxSecurityQuestions");
        
        /// <summary>
        /// The stored key ends in uppercase SFX; the getter uses the same spelling, so both must
        /// change together.
        /// </summary>
        public void SetHasTriggerDeadEndRocksSfx(bool hasTriggered) =>
            StoreData("HasTriggerDeadEndRocksSFX", hasTriggered);
        
        public bool HasTriggerDeadEndRocksSfx() =>
            GetData<bool>("HasTriggerDeadEndRocksSFX");
        public void SetHasFinishedTempleCutscene(bool hasFinishedCutscene) =>
            StoreData("HasFinishedTempleCutscene", hasFinishedCutscene);
        public bool HasFinishedTempleCutscene() => 
            GetData<bool>("HasFinishedTempleCutscene");
        /// <summary>
        /// Start and finish are separate flags, so a cutscene that began but did not end reads as
        /// started true and finished false.
        /// </summary>
        public void SetHasStartedTempleCutscene(bool hasStartedCutscene) =>
            StoreData("HasStartedTempleCutscene", hasStartedCutscene);
        public bool HasStartedTempleCutscene() => GetData<bool>("HasStartedTempleCutscene");
        
    }
}
