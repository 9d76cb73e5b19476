/*
 * Drives the end of Halibut's temple chapter by reacting to Chronolog, web browser and file
 * explorer events, keeping four progress flags for one run of the puzzle. InitializePuzzle clears
 * the flags, subscribes to the three observers and rewrites Halibut's last Chronolog entry if it
 * is gone; OnDestroy unsubscribes. Until the help-us-find page is visited, journal tab events only
 * steer the player to Halibut's entry; after it, they steer toward Guppy's tab and the writing
 * entry. Selecting Halibut's entry plays the chapter-end cutscene, and finishing reading Guppy's
 * third entry resumes it and completes the puzzle. Open looking-back image windows are closed on
 * completion and on most file explorer events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Cysharp.Threading.Tasks;
using Event;
using Event.Chronolog;
using Event.WebSurfer;
using Files;
using Models;
using Program;
using Program.Chronolog;
using Progress.SaveData;
using StringConstants;
using UnityEngine;
using Windows;
using Debug = UnityEngine.Debug;

namespace Progress.Puzzles
{

    [CreateAssetMenu(fileName = "PXPodiumEnd",
        menuName = "DEPuzzle/Halibut/Temple/PXPodiumEnd")]
    public class DEPuzzlePodiumEnd : DEPuzzle, IDESubscriber<DEChronologEvent>, IDESubscriber<DEFileExplorerEvent>, IDESubscriber<DEWebSurferEvent>
    {
        /// <summary>
        /// Matched both by the existence check at start and by the EntrySelected handler.
        /// </summary>
        private readonly string chronoEntryFilepath = "outside/01-24-1998.res";

        /// <summary>
        /// File explorer events on this path are ignored; events on any other path close the
        /// looking-back image windows.
        /// </summary>
        private const string OutsideFolder = @"desktop/outside.folder";
        private const string LookingBackFilepath = @"outside/lookingBack.img";

        /// <summary>
        /// Compared case-insensitively with each navigated URL; a match marks the website as seen.
        /// </summary>
        private readonly string helpUsFindHyperlink = "helpusfind.com/021299mfs";

        /// <summary>
        /// Target handed to the write button spawned on Guppy's third entry, and the entry
        /// highlighted once the dialogue is written.
        /// </summary>
        private const string GuppyEntryWrittenFilePath = @"guppyChrono/guppy3_ans.res";
        
        /// <summary>
        /// Cleared in InitializePuzzle, so these last only for one run; lasting progress goes
        /// through CavePersistenceRepository.
        /// </summary>
        private bool didTriggerCutscene = false;
        private bool hasSeenWebsite = false;
        private bool hasHighlightedHalibutEntry = false;
        private bool hasWrittenDialogue = false;

        /// <summary>
        /// Builds a new list on every access.
        /// </summary>
        public override List<DEUser> User => new List<DEUser> {DEUser.Halibut};

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            // Flags are reset before subscribing, so the first event handled already sees cleared
            // state.
            didTriggerCutscene = false;
            hasSeenWebsite = false;
            hasHighlightedHalibutEntry = false;
            hasWrittenDialogue = false;
            DEChronologObserver.Instance.AddSubscriber(this);
            DEWebSurferObserver.Instance.AddSubscriber(this);
            DEFileExplorerObserver.Instance.AddSubscriber(this);
            // Awaited last, after the subscriptions exist; as the method is async void, the caller
            // may regain control before the entry check ends.
            await CheckForChronoEntryExistence();
        }

        /// <summary>
        /// Leaves the same three observers that InitializePuzzle joined.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            DEChronologObserver.Instance.DeleteSubscriber(this);
            DEWebSurferObserver.Instance.DeleteSubscriber(this);
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
        }

        private async UniTask CheckForChronoEntryExistence()
        {
            // Check the existence of the last entry at puzzle start.
            // If it was deleted, rewrite it.
            var chronoDir = await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Halibut.TempleOutsideDirectoryId);
            // Any file whose GetFilepath equals the entry path leaves the directory untouched.
            if (chronoDir.fileList.Where(file => file.GetFilepath() == chronoEntryFilepath).Any()) return;

            // The rebuilt entry carries a localisation key plus fallback text.
            var chronoEntry = new DEFile
            {
                filename = "01-24-1998",
                type = DEFileType.res,
                data = new DEEntryRestore
                {
                    ContentLocKey = "HAL_1",
                    Content = "Entry 1 fallback text",
                    Date = "01-24-1998"
                },
                parentDirectoryID = FileSysConstants.Halibut.TempleOutsideDirectoryId,
                author = "Halibut",
                createdDate = "01/24/1998"
            };
            await FileIO.WriteFileOnDirectoryByIDAsync(FileSysConstants.Halibut.TempleOutsideDirectoryId, chronoEntry);
        }
        
        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            //Open Halibut tab
            //Select Halibut test entry
            //Guppy tabs gets opened,
            //Write in journal
            //Select test entry and open cutscene
            switch (deEvent.Type)
            {
                // Example: before the website, Halibut's tab highlights the entry once; a later
                // Halibut tab selection falls through and returns at the website check.
                case DEChronologEventType.DidSelectJournalTab:
                    switch (deEvent.ChronoUser)
                    {
                        case ChronologUser.Halibut:
                            // The highlight fires once until a Guppy tab selection clears the
                            // flag.
                            if (!hasSeenWebsite && !hasHighlightedHalibutEntry)
                            {
                                hasHighlightedHalibutEntry = true;
                                DEChronologEvent.Sender.SendHighlightEntryEvent(chronoEntryFilepath, ChronologUser.Halibut);
                                return;
                            }
                            break;
                        case ChronologUser.Guppy:
                            if (!hasSeenWebsite)
                            {
                                // Clearing the flag lets the next Halibut tab selection highlight
                                // the entry again, sending the player back to it.
                                hasHighlightedHalibutEntry = false;
                                DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Halibut);
                                return;
                            }
                            // hasSeenWebsite is already true at this point, so only the written
                            // dialogue decides.
                            if (hasWrittenDialogue && hasSeenWebsite)
                            {
                                DEChronologEvent.Sender.SendHighlightEntryEvent(GuppyEntryWrittenFilePath, ChronologUser.Guppy);
                            }
                            break;
                    }

                    // After the website, every tab selection also highlights the writing entry;
                    // picking Halibut's tab highlights Guppy's tab first, and picking Guppy's with
                    // the dialogue written highlights guppy3_ans before it.
                    if (!hasSeenWebsite)
                        return;

                    if (deEvent.ChronoUser != ChronologUser.Guppy)
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                    
                    DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                    break;
                case DEChronologEventType.EntrySelected:
                    switch (deEvent.SelectedEntryFilepath)
                    {
                        case "outside/01-24-1998.res":
                            // didTriggerCutscene stops repeat plays; it is set only once a
                            // Chronolog window is found, so a selection with none open can try
                            // again later.
                            if (didTriggerCutscene) return;
                            if (deEvent.SelectedEntryFilepath != chronoEntryFilepath) return;
                            // Recorded before the window check, so it is stored even when no
                            // cutscene starts.
                            CavePersistenceRepository.Instance.SetHasOpenedLastHalibutChronologEntry(true);
                            var allChronologWindows = DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Chronolog);
                            // Only a window whose Filepath is soft_Chronolog counts.
                            var chronoRef = allChronologWindows.FirstOrDefault(win => win.Filepath == "soft_Chronolog");
                            if (!chronoRef)
                            {
                                Debug.LogWarning("Attempting halibut chapter end cutscene trigger without an open Chronolog instance");
                                return;
                            }
                            didTriggerCutscene = true;
                            if (deEvent.ChronoUser == ChronologUser.Halibut && !hasHighlightedHalibutEntry)
                            {
                                hasHighlightedHalibutEntry = true;
                                DEChronologEvent.Sender.SendHighlightEntryEvent(chronoEntryFilepath, ChronologUser.Halibut);
                            }
                            // The window's GameObject is stored on CutsceneController before the
                            // cutscene plays.
                            CutsceneController.LastSpawnedCutsceneGameObject = chronoRef.gameObject;
                            CutsceneController.Instance.PlayCutscene(DECutscene.HalibutEndGuppyEntry);
                            break;
                        case "guppyChrono/guppy3.res":
                            // Selecting Guppy's third entry offers a write button that targets the
                            // answer entry path.
                            DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(0, "GUPPY_3_WRITEBTN_1", GuppyEntryWrittenFilePath);
                            break;
                    }
                    break;
                case DEChronologEventType.DidClickOnJournalDialogButton:
                    // Read by the Guppy tab branch to decide whether to highlight the written
                    // entry.
                    hasWrittenDialogue = true;
                    CavePersistenceRepository.Instance.SetHasWrittenGuppysThirdEntry(true);
                    break;
                case DEChronologEventType.FinishedReadingEntry:
                    // A substring match, so guppy3.res and guppy3_ans.res both resume the cutscene
                    // and complete the puzzle.
                    if (deEvent.SelectedEntryFilepath.Contains("guppyChrono/guppy3"))
                    {
                        CutsceneController.Instance.ResumeCutscene();
                        ProgressController.Instance.SelfCompletePuzzle(this);
                    }

                    break;
            }
        }

        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // Windows close when CompletePuzzle is called, before the returned base coroutine
            // runs.
            CheckCloseLookingBack();
            return base.CompletePuzzle(isDebug);
        }

        public void ReceiveMessage(DEFileExplorerEvent deEvent)
        {
            // Browsing the outside folder keeps the image open; any other explorer event closes
            // it.
            if (deEvent.Filepath == OutsideFolder) return;
            CheckCloseLookingBack();
        }

        private void CheckCloseLookingBack()
        {
            // Collects every open window for the image path.
            var lookingBackList = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(LookingBackFilepath);
            if (!lookingBackList.Any()) return;
            foreach (var lookingBack in lookingBackList)
            {
                lookingBack.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
            }
        }

        public void ReceiveMessage(DEWebSurferEvent deEvent)
        {
            if (deEvent.Type != DEWebSurferEventType.DidNavigateToUrl)
                return;
            if (!string.Equals(deEvent.Url, helpUsFindHyperlink, System.StringComparison.OrdinalIgnoreCase))
                return;
            
            hasSeenWebsite = true;
            CavePersistenceRepository.Instance.SetHasVisitedHelpUsFind(true);
            // Points the player to Guppy's tab right after the page is found.
            DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
        }
    }
}
