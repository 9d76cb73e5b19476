using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Event;
using Event.Chronolog;
using Models;
using OS.MusicManagement;
using Program;
using Progress.SaveData;
using Program.Chronolog;
using Steam;
using UnityEngine;

namespace Progress.Puzzles.Maximus.AfterMall
{
    [CreateAssetMenu(fileName = "M-XMaxEnd", menuName ="DEPuzzle/Max/M-XMaxEnd", order = 1)]
    public class DEPuzzleMaxEnd : DEPuzzle, IDESubscriber<DEChronologEvent>
    {
        private bool didTriggerCutscene;
        private const string MaxChronoEntryFilepath = "outside/02-22-1997.res";
        private const string GuppyChronoWrittenEntryFilepath = "guppyChrono/guppy6_ans.res";
        private bool hasWrittenDialogue;
        
        /// <summary>
        /// A new list is built on every access.
        /// </summary>
        public override List<DEUser> User => new List<DEUser> { DEUser.Maximus };

        /// <summary>
        /// The subscription is made before the await, so Chronolog events can arrive while the file
        /// check is still running. Being async void, the caller never sees exceptions from that
        /// check.
        /// </summary>
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            didTriggerCutscene = false;
            
            // Read once from persisted state so a restarted session resumes with the right
            // highlight. Later writes at the dialog button only update persistence, not this
            // field, until the next initialization.
            hasWrittenDialogue = NextRoomsPersistenceRepository.Instance.HasWrittenGuppyFinalEntry();
            
            // subsribe to chronolog for selecting the guppy guppy6 res and ansres
            DEChronologObserver.Instance.AddSubscriber(this);
            
            // Ensure the Maximus recall file exists on disk before Chronolog reads it.
            await CheckForChronoEntryExistence();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing stops a destroyed puzzle asset from receiving Chronolog events.
            DEChronologObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            switch (deEvent.Type)
            {
                // send event to chronolog to spawn writing button
                case DEChronologEventType.EntrySelected:

                    switch (deEvent.SelectedEntryFilepath)
                    {
                        case "guppyChrono/guppy6.res":
                            DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(0,
                                "GUPPY_6_WRITEBTN_1", GuppyChronoWrittenEntryFilepath);
                            return;
                        // Being a const, the recall path can be used directly as a case label. The
                        // flag allows the cutscene to play only once per InitializePuzzle call.
                        case (MaxChronoEntryFilepath):
                            if (didTriggerCutscene)
                                return;
                        
                            // The flag is set before the window lookup, so a selection made with
                            // no Chronolog window open still uses up the single trigger.
                            didTriggerCutscene = true;

                            // initialize guppy st cutscene
                            var chronolog =
                                Windows.DEWindowManager.Instance
                                    .GetAllWindowsOfSoftware(DESoftwareType.Chronolog)
                                    .FirstOrDefault(win => win.Filepath == "soft_Chronolog");

                            // A Unity object converts to false when it is null or destroyed, and
                            // FirstOrDefault gives null when no window has that filepath.
                            if (!chronolog)
                            {
                                Debug.LogWarning(
                                    "Attempting max intro cutscene trigger without an open Chronolog instance");
                                return;
                            }

                            // The Chronolog window's object is handed to the controller before
                            // playback starts.
                            CutsceneController.LastSpawnedCutsceneGameObject = chronolog.gameObject;

                            CutsceneController.Instance.PlayCutscene(
                                DECutscene.MaxGuppyEnd);
                            return;
                    }
                    break;
                
                // finished reading a chrono entry
                case DEChronologEventType.FinishedReadingEntry:
                     // mark player has accessed max's chrono
                    if (deEvent.SelectedEntryFilepath == MaxChronoEntryFilepath)
                    {
                        // Persisted so the tab highlighting below stays correct across sessions.
                        NextRoomsPersistenceRepository.Instance.SetHasReadGuppyFinalEntry(true);
                        
                        // send event to highlight guppy chrono so player can jot it down
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                    }
                    
                    // mark player has done custom chrono dialogue
                    else if (deEvent.SelectedEntryFilepath == GuppyChronoWrittenEntryFilepath)
                    {
                        // send event to resume play rest of svu cutscene
                        CutsceneController.Instance.ResumeCutscene();

                        // complete puzzle and free movement
                        ProgressController.Instance.SelfCompletePuzzle(this, false);
                    }
                    break;
                
                // player selects a journal tab
                case DEChronologEventType.DidSelectJournalTab:
                    // Read from persistence on every tab click, so it always reflects the latest
                    // finished reading of Max's entry.
                    var hasReadGuppyFinalEntry = NextRoomsPersistenceRepository.Instance.HasReadGuppyFinalEntry();
                    // Before Max's entry is read, every tab steers the player to Maximus.
                    // Afterwards, they are steered to Guppy and then to the written entry or the
                    // writing button.
                    switch (deEvent.ChronoUser)
                    {
                        // player clicks halibuts chrono
                        case ChronologUser.Halibut:
                            // swap highlight to guppy chrono once max's chrono has been read, otherwise to max's chrono
                            if (hasReadGuppyFinalEntry)
                            {
                                DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                            }
                            else
                            {
                                DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Maximus);
                            }
                            break;
                        // player clicks guppy chrono
                        case ChronologUser.Guppy:
                            // highlights guppy entry their written if they've unlocked max's chrono
                            if (hasReadGuppyFinalEntry)
                            {
                                if (hasWrittenDialogue)
                                {
                                    DEChronologEvent.Sender.SendHighlightEntryEvent(GuppyChronoWrittenEntryFilepath, ChronologUser.Guppy);
                                }
                                
                                // highlights writing entry event to player writes guppy chrono
                                else
                                {
                                    DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                                }
                            }
                            // swap highlight to max's chrono if player hasn't read it
                            else
                            {
                                DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Maximus);
                            }
                            break;
                        
                        // player clicks max's chrono
                        case ChronologUser.Maximus:
                            // highlight max's entry if player hasn't read it, otherwise swap highlight to guppy chrono
                            if (!hasReadGuppyFinalEntry)
                            {
                                DEChronologEvent.Sender.SendHighlightEntryEvent(MaxChronoEntryFilepath,
                                    ChronologUser.Maximus);
                            }
                            else
                            {
                                DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                            }
                            break;
                    } 
                    break;
                
                // player clicks on dialog to write a new entry
                case DEChronologEventType.DidClickOnJournalDialogButton:
                    NextRoomsPersistenceRepository.Instance.SetHasWrittenGuppyFinalEntry(true);
                    break;
            }
        }


        /// <summary>
        /// Creates <c>outside/02-22-1997.res</c> on disk if it does not exist yet.
        /// </summary>
        private async Cysharp.Threading.Tasks.UniTask CheckForChronoEntryExistence()
        {
            var directory = await Files.FileIO.ReadDirectoryFromIDAsync("outside", DEUser.NotSet);
            // Matches on the full path, including the directory and the .res extension, not on the
            // filename alone.
            var matchingFiles = directory.fileList.Where(file =>
                file.GetFilepath() == MaxChronoEntryFilepath);

            // An existing file is left as it is and is never overwritten.
            if (matchingFiles.Any())
            {
                return;
            }

            // The filename carries no extension; the type field supplies the res kind. Date and
            // createdDate use different separators.
            var newMaxRestore = new DEFile
            {
                filename = "02-22-1997",
                type = DEFileType.res,
                data = new DEEntryRestore
                {
                    ContentLocKey = "MAX_6",
                    Content = "Entry 6 fallback text",
                    Date = "02-22-1997"
                },
                parentDirectoryID = "outside",
                author = "M4x1mus",
                createdDate = "02/22/1997",
            };

            await Files.FileIO.WriteFileOnDirectoryByIDAsync("outside", newMaxRestore,
                DEOSFileOperationType.FileWritten);
        }

        public override System.Collections.IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // Base completion runs in full before the achievement check.
            yield return base.CompletePuzzle(isDebug);

            // Checking first means an achievement that is already unlocked is not unlocked again
            // on replays.
            if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.MallSecondFloorBeaten))
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.MallSecondFloorBeaten);
            }
        }
    }
}
