/*
 * Singleton store of Guppy chapter progress. Each public method reads or writes one flag, number
 * or collection in chapter data through GetData and StoreData, under a string literal key. Most
 * methods form setter and getter pairs that share one literal, and that literal, not the method
 * name, decides which saved value is touched, so several pairs use keys that differ from their
 * method names. The unlocked-file set and the web history are read whole, changed in place and
 * stored back whole. Instance creates the repository and loads its chapter data before first use.
 */
using System.Collections.Generic;
using Progress.SaveData.WebSurfer;
using UnityEngine;
using SODefinitions;

namespace Progress.SaveData.Tower
{
    public class GuppyPersistenceRepository : IChapterPersistenceRepository
    {
        /// <summary>
        /// Returns DEUser.NotSet as its user, whereas the showcase demo repository returns a named
        /// user.
        /// </summary>
        public DEUser PersistenceRepositoryUser => DEUser.NotSet;
        public DEChapter PersistenceRepositoryChapter => DEChapter.Guppy;
        Dictionary<string, object> IChapterPersistenceRepository.ChapterData { get; set; }
        public bool IsLoaded { get; set; }
        private static GuppyPersistenceRepository instance;
        /// <summary>
        /// The first access creates the object and calls LoadChapterData before returning it, so
        /// getters read loaded data. Later accesses reuse the same object.
        /// </summary>
        public static GuppyPersistenceRepository Instance
        {
            get
            {
                if (instance != null)
                    return instance;

                instance = new GuppyPersistenceRepository();
                (instance as IChapterPersistenceRepository).LoadChapterData();

                return instance;
            }
        }

        /// <summary>
        /// Each setter here passes its value to StoreData under a fixed key, and its getter asks
        /// GetData for the same key and type. Changing either literal alone would stop the getter
        /// from reading what the setter wrote.
        /// </summary>
        public void SetHasUnlockedDesktopTraversal(bool hasUnlocked)
        {
            (this as IChapterPersistenceRepository).StoreData("HasUnlockedDesktopTraversal", hasUnlocked);
        }

        public bool GetHasUnlockedDesktopTraversal()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasUnlockedDesktopTraversal");
        }

        /// <summary>
        /// A flag for whether the Guppy chapter is enabled, written and read under the key
        /// GuppyChapterEnabled.
        /// </summary>
        public void SetGuppyChapterEnabled(bool isEnabled)
        {
            (this as IChapterPersistenceRepository).StoreData("GuppyChapterEnabled", isEnabled);
        }

        public bool GetGuppyChapterEnabled()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("GuppyChapterEnabled");
        }


        /// <summary>
        /// Unlike the boolean flags around it, this value is stored and read as an int, like the
        /// memory lane index below. Both sides of the pair must keep the int type.
        /// </summary>
        public void SetDesktopGlitchLevel(int glitchLevel)
        {
            (this as IChapterPersistenceRepository).StoreData("DesktopGlitchLevel", glitchLevel);
        }

        public int GetDesktopGlitchLevel()
        {
            return (this as IChapterPersistenceRepository).GetData<int>("DesktopGlitchLevel");
        }

        /// <summary>
        /// This flag and the later seen flags record one-time viewings, and nothing in this class
        /// clears them except a setter call with false.
        /// </summary>
        public void SetHasSeenPizarroShortcutIntro(bool hasSeen)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenPizarroShortcutIntro", hasSeen);
        }

        public bool GetHasSeenPizarroShortcutIntro()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenPizarroShortcutIntro");
        }

        /// <summary>
        /// An index number stored as an int under MemoryLaneCrashImageIndex. This class does not
        /// check its range.
        /// </summary>
        public void SetMemoryLaneCrashImageIndex(int memoryLaneIndex)
        {
            (this as IChapterPersistenceRepository).StoreData("MemoryLaneCrashImageIndex", memoryLaneIndex);
        }

        public int GetMemoryLaneCrashImageIndex()
        {
            return (this as IChapterPersistenceRepository).GetData<int>("MemoryLaneCrashImageIndex");
        }
        
        /// <summary>
        /// The pawn-taken flag and the ankh pawn unlock below use separate keys, and neither setter
        /// changes the other.
        /// </summary>
        public void SetHasTakenPawnFromTower(bool hasTaken) 
        {
            (this as IChapterPersistenceRepository).StoreData("HasTakenPawnFromTower", hasTaken);
        }

        public bool GetHasTakenPawnFromTower()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasTakenPawnFromTower");
        }

        /// <summary>
        /// Writes the key HasPutShipWheel, which GetHasPutWheelOnShipWheel reads. The key, not the
        /// differing method names, ties the two together.
        /// </summary>
        public void SetHasPutShipWheel(bool hasPutWheelOnShipWheel)
        {
            (this as IChapterPersistenceRepository).StoreData("HasPutShipWheel", hasPutWheelOnShipWheel);
        }

        public bool GetHasPutWheelOnShipWheel()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasPutShipWheel");
        }

        public void SetHasUnlockedAnkhPawn(bool unlockedPawn)
        {
            (this as IChapterPersistenceRepository).StoreData("HasUnlockedAnkhPawn", unlockedPawn);
        }

        public bool GetHasUnlockedAnkhPawn()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasUnlockedAnkhPawn");
        }
        
        public void SetHasSeenFirstTimeCorruptedDesktop(bool hasUnlocked)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenFirstTimeCorruptedDesktop", hasUnlocked);
        }

        public bool GetHasSeenFirstTimeCorruptedDesktop()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenFirstTimeCorruptedDesktop");
        }
        
        /// <summary>
        /// The getter for this flag drops the Get prefix. IsStuckOnMemoryLaneFolder,
        /// HasSetPaintingOnFire and several later readers are named the same way.
        /// </summary>
        public void SetIsGuppyTrashCanFull(bool isTrashCanFull) 
        {
            (this as IChapterPersistenceRepository).StoreData("IsGuppyTrashCanFull", isTrashCanFull);
        }

        public bool IsGuppyTrashCanFull()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("IsGuppyTrashCanFull");
        }
        
        public void SetIsStuckOnMemoryLaneFolder(bool isStuck) 
        {
            (this as IChapterPersistenceRepository).StoreData("IsStuckOnMemoryLaneFolder", isStuck);
        }

        public bool IsStuckOnMemoryLaneFolder()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("IsStuckOnMemoryLaneFolder");
        }
        
        public void SetHasSetPaintingOnFire(bool hasSetPaintingOnFire) 
        {
            (this as IChapterPersistenceRepository).StoreData("HasSetPaintingOnFire", hasSetPaintingOnFire);
        }

        public bool HasSetPaintingOnFire()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSetPaintingOnFire");
        }

        /// <summary>
        /// The safe mode flag is separate from the memory lane stuck flag above, and each has its
        /// own key.
        /// </summary>
        public void SetIsStuckInSafeMode(bool isStuck)
        {
            (this as IChapterPersistenceRepository).StoreData("IsStuckInSafeMode", isStuck);
        }

        public bool GetIsStuckInSafeMode()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("IsStuckInSafeMode");
        }
        
        /// <summary>
        /// This seen flag for the max redacted cutscene uses a different key from the started and
        /// finished flags set further down. None of these methods updates another.
        /// </summary>
        public void SetHasSeenMaxRedactedCutscene(bool hasSeenCutscene)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenMaxRedactedCutscene", hasSeenCutscene);
        }

        public bool GetHasSeenMaxRedactedCutscene()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenMaxRedactedCutscene");
        }

        public void SetHasSeenHalibutFinalImg(bool hasSeenImg)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenHalibutFinalImg", hasSeenImg);
        }

        public bool GetHasSeenHalibutFinalImg()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenHalibutFinalImg");
        }

        /// <summary>
        /// The epilogue chrono keys come in two parts: one flag records that the cutscene was seen
        /// and another activates the entry, and each is written on its own.
        /// </summary>
        public void SetHasSeenGuppyEpilogueChronoCutscene(bool hasSeenCutscene)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenGuppyEpilogueChronoCutscene", hasSeenCutscene);
        }

        public bool GetHasSeenGuppyEpilogueChronoCutscene()
        {
           return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenGuppyEpilogueChronoCutscene");
        }

        public void SetActivateGuppyEpilogueChronoEntry(bool activate)
        {
            (this as IChapterPersistenceRepository).StoreData("ActivateGuppyEpilogueChronoEntry", activate);
        }

        public bool GetActivateGuppyEpilogueChronoEntry()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("ActivateGuppyEpilogueChronoEntry");
        }

            /// <summary>
            /// The written flag for the eighth entry and the finished flag for its cutscene are
            /// separate keys, so a caller sets each one on its own.
            /// </summary>
            public void SetHasWrittenGuppyEighthEntry(bool hasWritten)
        {
            (this as IChapterPersistenceRepository).StoreData("HasWrittenGuppyEighthEntry", hasWritten);
        }
        
        public bool GetHasWrittenGuppyEighthEntry()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasWrittenGuppyEighthEntry");
        }
        
        /// <summary>
        /// Writes HasFinishedGuppyEighthEntryCutscene, the same key
        /// GetHasFinishedGuppyEighthEntryCutscene reads. The key, not the setter's name, links the
        /// two.
        /// </summary>
        public void SeHasFinishedGuppyEighthEntryCutscene(bool hasSeen)
        {
            (this as IChapterPersistenceRepository).StoreData("HasFinishedGuppyEighthEntryCutscene", hasSeen);
        }
        
        public bool GetHasFinishedGuppyEighthEntryCutscene()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasFinishedGuppyEighthEntryCutscene");
        }
        
        public void SetHasWrittenGuppyFinalEntry(bool hasWritten)
        {
            (this as IChapterPersistenceRepository).StoreData("HasWrittenGuppyFinalEntry", hasWritten);
        }

        public bool GetHasWrittenGuppyFinalEntry()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasWrittenGuppyFinalEntry");
        }
        /// <summary>
        /// Here the getter comes before its setter, and both use the key HasSeenFullTrashCan. This
        /// is a separate key from IsGuppyTrashCanFull above.
        /// </summary>
        public bool GetHasSeenFullTrashCan()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenFullTrashCan");
        }

        public void SetHasSeenFullTrashCan(bool hasSeenFullTrashCan)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenFullTrashCan", hasSeenFullTrashCan);
        }

        /// <summary>
        /// The fishing lure notification flag and the inserted lure flag below use separate keys,
        /// so seeing the notice does not mark the lure as inserted.
        /// </summary>
        public bool HasSeenFishingLureNotification()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenFishingLureNotification");
        }

        public void SetHasSeenFishingLureNotification(bool hasSeenFishingLureNotification)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenFishingLureNotification", hasSeenFishingLureNotification);
        }

        public bool HasSeenAnkhFromTower()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSeenAnkhFromTower");
        }

        public void SetHasSeenAnkhFromTower(bool hasSeenAnkhFromTower)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSeenAnkhFromTower", hasSeenAnkhFromTower);
        }

        public void SetHasInsertedFishingLure(bool hasInsertedFishingLure)
        {
            (this as IChapterPersistenceRepository).StoreData("HasInsertedFishingLure", hasInsertedFishingLure);
        }
        
        public bool HasInsertedFishingLure()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasInsertedFishingLure");
        }

        /// <summary>
        /// The chess piece insertion flag uses its own key and is not linked to the pawn flags
        /// above.
        /// </summary>
        public void SetHasInsertedChessPiece(bool hasInsertedChessPiece)
        {
            (this as IChapterPersistenceRepository).StoreData("HasInsertedChessPiece", hasInsertedChessPiece);
        }

        public bool HasInsertedChessPiece()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasInsertedChessPiece");
        }

        /// <summary>
        /// The SM_ prefix is part of the stored key for these flags, so it must appear in both the
        /// setter and getter literals.
        /// </summary>
        public void SetSM_HasSeenAdmChrono(bool hasSeen)
        {
            (this as IChapterPersistenceRepository).StoreData("SM_HasSeenAdmChrono", hasSeen);
        }
        
        public bool GetSM_HasSeenAdmChrono()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("SM_HasSeenAdmChrono");
        }

        /// <summary>
        /// The key is the literal text SetSM_HasSeenHalChrono, Set prefix included, in both this
        /// setter and its getter. A saved value lives under exactly that text.
        /// </summary>
        public void SetSM_HasSeenHalChrono(bool hasSeen)
        {
            (this as IChapterPersistenceRepository).StoreData("SetSM_HasSeenHalChrono", hasSeen);
        }
        
        public bool GetSM_HasSeenHalChrono()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("SetSM_HasSeenHalChrono");
        }
        
        /// <summary>
        /// Both reading and writing the note use the key SM_HasSeenMaxNote, even though the method
        /// names speak of reading it.
        /// </summary>
        public void SetSM_HasReadMaxNote(bool hasRead)
        {
            (this as IChapterPersistenceRepository).StoreData("SM_HasSeenMaxNote", hasRead);
        }
        
        public bool GetSM_HasReadMaxNote()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("SM_HasSeenMaxNote");
        }

        /// <summary>
        /// The three Hal story flags each have a numbered key, and setting one does not affect the
        /// others.
        /// </summary>
        public void SetSM_HasReadHalStory1(bool hasRead)
        {
            (this as IChapterPersistenceRepository).StoreData("SM_HasReadHalStory1", hasRead);
        }
        
        public bool GetSM_HasReadHalStory1()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("SM_HasReadHalStory1");
        }

        public void SetSM_HasReadHalStory2(bool hasRead)
        {
            (this as IChapterPersistenceRepository).StoreData("SM_HasReadHalStory2", hasRead);
        }
        
        public bool GetSM_HasReadHalStory2()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("SM_HasReadHalStory2");
        }

        public void SetSM_HasReadHalStory3(bool hasRead)
        {
            (this as IChapterPersistenceRepository).StoreData("SM_HasReadHalStory3", hasRead);
        }
        
        public bool GetSM_HasReadHalStory3()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("SM_HasReadHalStory3");
        }

        /// <summary>
        /// Started and finished are two independent keys. Nothing here sets one when the other
        /// changes, so the caller decides the order.
        /// </summary>
        public void SetHasMaxRedactedCutsceneStarted(bool hasStarted)
        {
            (this as IChapterPersistenceRepository).StoreData("HasMaxRedactedCutsceneStarted", hasStarted);
        }

        public bool HasMaxRedactedCutsceneStarted()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasMaxRedactedCutsceneStarted");
        }

        public void SetHasMaxRedactedCutsceneFinished(bool hasFinished)
        {
            (this as IChapterPersistenceRepository).StoreData("HasMaxRedactedCutsceneFinished", hasFinished);
        }

        public bool HasMaxRedactedCutsceneFinished()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasMaxRedactedCutsceneFinished");
        }

        /// <summary>
        /// The method names in this pair drop the SM_ prefix, but the value is stored under
        /// SM_HasSeenPizarroMaxGatekeep.
        /// </summary>
        public bool GetHasSeenPizarroMaxGatekeep()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("SM_HasSeenPizarroMaxGatekeep");
        }

        public void SetHasSeenPizarroMaxGatekeep(bool hasSeenGatekeep)
        {
            (this as IChapterPersistenceRepository).StoreData("SM_HasSeenPizarroMaxGatekeep", hasSeenGatekeep);
        }

        /// <summary>
        /// Stores whatever bool it is given under IsEpilogueChapterActive. The parameter's name has
        /// no effect on the key.
        /// </summary>
        public void SetIsEpilogueChapterActive(bool hasFinished)
        {
            (this as IChapterPersistenceRepository).StoreData("IsEpilogueChapterActive", hasFinished);
        }

        public bool IsEpilogueChapterActive()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("IsEpilogueChapterActive");
        }
        
        /// <summary>
        /// Both this setter and HasWrittenNextSocialMessage below use the key
        /// HasSendNextSocialMessage.
        /// </summary>
        public void SetHasWrittenNextSocialMessage(bool hasSendNextSocialMessage)
        {
            (this as IChapterPersistenceRepository).StoreData("HasSendNextSocialMessage", hasSendNextSocialMessage);
        }

        public bool HasWrittenNextSocialMessage()
        {
            return (this as IChapterPersistenceRepository).GetData<bool>("HasSendNextSocialMessage");
        }
        
        /// <summary>
        /// Reads the whole unlocked set on each call and checks whether it contains the id.
        /// </summary>
        public bool IsFileUnlocked(string requiredFileId)
        {
            return GetUnlockedFiles().Contains(requiredFileId);
        }

        /// <summary>
        /// HashSet.Add returns false for an id already present, and the method then returns without
        /// storing. Example: if the set is {a}, adding a exits early, while adding b gives {a, b}
        /// and stores it.
        /// </summary>
        public void AddFileUnlocked(string requiredFileId)
        {
            var fileUnlocked = GetUnlockedFiles();
            var added = fileUnlocked.Add(requiredFileId);
            if (!added) return;

            (this as IChapterPersistenceRepository).StoreData("FilesUnlocked", fileUnlocked);
        }
        
        /// <summary>
        /// Shared by both file methods. The unlocked ids are kept under the key FilesUnlocked as a
        /// HashSet of strings.
        /// </summary>
        HashSet<string> GetUnlockedFiles()
        {
            return (this as IChapterPersistenceRepository).GetData<HashSet<string>>("FilesUnlocked");
        }
        
        /// <summary>
        /// The URL is both the dictionary key and the stored url, so adding a URL again replaces
        /// its entry. Example: if x is stored as unvisited, adding x with true leaves one entry for
        /// x, now marked visited.
        /// </summary>
        public void AddWebsiteToHistory(string websiteUrl, bool hasBeenVisited)
        {
            var websurferHistory = GetWebSurferHistory();
            websurferHistory[websiteUrl] = new WebsiteMetadata(websiteUrl, hasBeenVisited);
            (this as IChapterPersistenceRepository).StoreData("WebsurferHistory", websurferHistory);
        }
        
        /// <summary>
        /// Returns the dictionary stored under WebsurferHistory. AddWebsiteToHistory changes the
        /// dictionary it gets from here and then stores it back.
        /// </summary>
        public Dictionary<string, WebsiteMetadata> GetWebSurferHistory()
        {
            return (this as IChapterPersistenceRepository).GetData<Dictionary<string, WebsiteMetadata>>("WebsurferHistory");
        }
    }
}
