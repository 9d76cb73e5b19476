/*
 * Scripts Halibut's Guppy intro inside Chronolog, acting only while the HalibutGuppyIntro cutscene
 * is playing. The expected path runs like this. The player finishes reading Halibut's first entry,
 * which resumes the cutscene once. They open Guppy's tab and select guppy1.res, which spawns a
 * writing button. They click the journal dialog button, which marks the entry written and renames
 * Guppy's tab with a localized string. Finishing the written entry resumes the cutscene again and
 * stores the unlock flags. Four bool fields hold per-run state. InitializePuzzle resets them and
 * subscribes to Chronolog events, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using Cutscene;
using Event;
using Event.Chronolog;
using Program;
using Program.Chronolog;
using Program.Pizarro;
using Progress.SaveData;
using Sirenix.Utilities;
using UnityEngine;
using LocalizationUtils = Utils.LocalizationUtils;
using Windows;

namespace Progress.Puzzles.Halibut.Cave
{
    /// <summary>
    /// This script tracks events for opening halibut's chrono the first time you open the cave
    /// <see cref="DEChronologEvent"/>
    /// </summary>
    [CreateAssetMenu(fileName = "GuppyIntro", menuName ="DEPuzzle/Halibut/Cave/GuppyIntro", order = 1)]
    public class DEPuzzleGuppyIntro : DEPuzzle, IDESubscriber<DEChronologEvent>
    {
        /// <summary>
        /// In-memory flags only; InitializePuzzle resets all four, while lasting progress goes to
        /// CavePersistenceRepository.
        /// </summary>
        private bool hasReadFirstTime;
        private bool hasUnlockedGuppyInCurrentInstance;
        private bool hasHighlightedHalibutEntry;
        private bool hasWrittenDialogue;
        
        /// <summary>
        /// Compared against the event's SelectedEntryFilepath to tell which entry was selected or
        /// finished.
        /// </summary>
        private const string HalibutFirstEntryFilePath = "desktop/08-20-2012.res";
        private const string GuppyFirstEntryFilePath = "guppyChrono/guppy1.res";
        private const string GuppyFirstEntryWrittenFilePath = "guppyChrono/guppy1_ans.res";
        
        public override List<DEUser> User => new List<DEUser> { DEUser.Halibut };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues =>
            new()
            {
                new DEPizarroTalkToMeDialogue("Generic_TalkToMe_1", DEPizarroAnimation.None)
            };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues =>
            new()
            {
                new DEPizarroSystemTipDialogue("HAL_Tip_General_1", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("HAL_Tip_General_2", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
            };
        
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_General_1", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_2", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            
            // add listener
            DEChronologObserver.Instance.AddSubscriber(this);
            
            // reset private vars
            hasUnlockedGuppyInCurrentInstance = false;
            hasReadFirstTime = false;
            hasHighlightedHalibutEntry = false;
            hasWrittenDialogue = false;

            // Set on every initialization, before any Chronolog event arrives.
            CavePersistenceRepository.Instance.SetActivateGuppyIntroEntry(true);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEChronologObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// async void because the dialog-button case awaits a localization lookup; the observer
        /// calling this cannot wait for it to finish.
        /// </summary>
        public async void ReceiveMessage(DEChronologEvent deEvent)
        {
            // Every Chronolog event is ignored unless the intro cutscene is the one playing.
            if (CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.HalibutGuppyIntro)
                return;
            
            UnityEngine.Debug.Log("GuppyIntro: " + deEvent.Type.ToString());
            switch (deEvent.Type)
            {
                // when selecting a chrono, send highlighting events as necessary
                case DEChronologEventType.DidSelectJournalTab:
                    // if player selects guppy tab
                    if (deEvent.ChronoUser == ChronologUser.Guppy)
                    {
                        // set has unlocked guppy journal for per instance play of Chronolog
                        hasUnlockedGuppyInCurrentInstance = true;
                        
                        // highlight guppy entry if the player has written
                        if (hasWrittenDialogue && deEvent.SelectedEntryFilepath.IsNullOrWhitespace())
                        {
                            // The written entry is highlighted only when writing is done and no
                            // entry is selected; otherwise, including after writing with an entry
                            // already selected, the write-new-entry control is highlighted.
                            DEChronologEvent.Sender.SendHighlightEntryEvent(GuppyFirstEntryWrittenFilePath, ChronologUser.Guppy);
                        }
                        // highlight write new entry 
                        else
                        {
                            DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                        }
                        
                    }
                    
                    // once guppy journal has been opened, swap highlight back to it from any other tab
                    if (deEvent.ChronoUser != ChronologUser.Guppy && hasUnlockedGuppyInCurrentInstance)
                    {
                        // Once Guppy's tab has been opened in this run, any other tab pulls the
                        // highlight back to Guppy; before that, selecting Halibut's tab highlights
                        // his first entry, and the flag below stops this from repeating.
                        DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                    }
                    
                    // if halibut journal, highlight their entry to unlock guppy
                    else if (deEvent.ChronoUser == ChronologUser.Halibut && !hasHighlightedHalibutEntry)
                    {
                        hasHighlightedHalibutEntry = true;
                        DEChronologEvent.Sender.SendHighlightEntryEvent(HalibutFirstEntryFilePath, ChronologUser.Halibut);
                    }
                    
                    break;
                
                //when selecting a different entry, send spawn writing button event
                case DEChronologEventType.EntrySelected:
                    // Entry selections in other journals are ignored.
                    if (deEvent.ChronoUser != ChronologUser.Guppy) return;
                    
                    // The writing button is offered only until the player has written the entry.
                    if (deEvent.SelectedEntryFilepath == GuppyFirstEntryFilePath && !hasWrittenDialogue)
                    {
                        DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(0,
                            "GUPPY_1_WRITEBTN_1", GuppyFirstEntryWrittenFilePath);
                    }
                    break;
                
                // finished reading an entry, send cutscene resume event if progressed past halibut's first entry, or guppy's first entry
                case DEChronologEventType.FinishedReadingEntry:
                    // Halibut's first entry resumes the cutscene just once per run.
                    if (deEvent.SelectedEntryFilepath == HalibutFirstEntryFilePath && !hasReadFirstTime)
                    {
                        CutsceneController.Instance.ResumeCutscene();
                        hasReadFirstTime = true;
                    }
                    
                    // player has written first entry
                    else if (deEvent.SelectedEntryFilepath == GuppyFirstEntryWrittenFilePath)
                    {
                        // Reaching the written Guppy entry stores the seen-cutscene flag, resumes
                        // the cutscene and stores the journal unlock.
                        CavePersistenceRepository.Instance.SetHasSeenGuppyInitialCutscene(true);
                        CutsceneController.Instance.ResumeCutscene();
                        
                        CavePersistenceRepository.Instance.SetHasUnlockedGuppysJournal(true);
                    }
                    break;
                
                // track when the player has finished the first scripted st
                case DEChronologEventType.DidClickOnJournalDialogButton:
                    // Recorded both in memory, for the tab highlight choice above, and in the
                    // repository.
                    hasWrittenDialogue = true;
                    CavePersistenceRepository.Instance.SetHasWrittenGuppyFirstEntry(true);
                    
                    // guppy loc override

                    string chronoUserLocString = await LocalizationUtils.GetLocalizedOSString("OS_Cronolog_Guppy");
                    // Runs only after the awaited lookup returns, so the tab rename lands after
                    // this event has been handled.
                    DEChronologEvent.Sender.SendCustomizeJournalTabEvent(ChronologUser.Guppy, chronoUserLocString);
                    break;
            }
        }
    }
}
