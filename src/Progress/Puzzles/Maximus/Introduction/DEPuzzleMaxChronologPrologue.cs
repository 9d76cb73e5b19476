/*
 * Drives Max's prologue puzzle through Chronolog events. Selecting Max's desktop entry plays the
 * MaxGuppyIntro cutscene on the open Chronolog window. While that cutscene is playing, highlight
 * events lead the player from Max's entry to Guppy's journal tab, then to the writing button, then
 * to the written answer. Finishing that answer resumes the cutscene, saves that it was seen, and
 * completes the puzzle unless the save already has it cleared. Initialization subscribes to the
 * Chronolog observer and makes sure Max's entry file exists on the desktop, writing a fallback one
 * if it does not; OnDestroy removes the subscription.
 */
using Cutscene;
using Event;
using Event.Chronolog;
using Files;
using Models;
using Program.Chronolog;
using Progress.SaveData;
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Windows;

namespace Progress.Puzzles.Maximus.Introduction
{
    [CreateAssetMenu(fileName = "M-XMaxPrologue", menuName = "DEPuzzle/Max/M-XMaxPrologue", order = 1)]
    public class DEPuzzleMaxChronologPrologue : DEPuzzle, IDESubscriber<DEChronologEvent>
    {
        /// <summary>
        /// Paths are compared with each event's SelectedEntryFilepath; MaxChronoEntryFilepath is
        /// also looked up in the desktop listing by CheckForChronoEntryExistence.
        /// </summary>
        const string MaxChronoEntryFilepath = "desktop/03-14-1997.res";
        const string GuppyChronoEntryFilepath = "guppyChrono/guppy4.res";
        const string GuppyEntryWrittenFilePath = "guppyChrono/guppy4_ans.res";

        /// <summary>
        /// Both flags are reset in InitializePuzzle and never saved: didTriggerCutscene lets the
        /// intro cutscene start at most once per initialization, and hasWrittenDialogue decides
        /// which Guppy-tab highlight is sent.
        /// </summary>
        bool didTriggerCutscene;
        bool hasWrittenDialogue;

        public override List<DEUser> User => new() { DEUser.Maximus };

        /// <summary>
        /// The subscription is made before the directory read is awaited, so Chronolog events that
        /// arrive during the file check are still handled.
        /// </summary>
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();

            DEChronologObserver.Instance.AddSubscriber(this);
            didTriggerCutscene = false;
            hasWrittenDialogue = false;

            await CheckForChronoEntryExistence();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            DEChronologObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            switch (deEvent.Type)
            {
                case DEChronologEventType.EntrySelected:
                    switch (deEvent.SelectedEntryFilepath)
                    {
                        case GuppyChronoEntryFilepath:
                            // The writing button is spawned only during the intro cutscene; at
                            // other times break leaves the switch and nothing happens.
                            if (Cutscene.CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.MaxGuppyIntro)
                                break;
                            
                            // The button's target file is GuppyEntryWrittenFilePath, and finishing
                            // reading that file is what ends the sequence below.
                            Event.Chronolog.DEChronologEvent.Sender.SendSpawnWritingJournalButtonEvent(0, "GUPPY_4_WRITEBTN_1", GuppyEntryWrittenFilePath);
                            return;

                        case MaxChronoEntryFilepath:
                            // The flag is set before the window lookup, so if no Chronolog window
                            // is found, later selections will not retry the cutscene until the
                            // puzzle is initialized again.
                            if (didTriggerCutscene) return;
                            didTriggerCutscene = true;

                            // Only a Chronolog window whose Filepath is "soft_Chronolog" counts;
                            // FirstOrDefault yields null when there is none, which the check below
                            // turns into a warning.
                            var chronologWindow = DEWindowManager.Instance.GetAllWindowsOfSoftware(Program.DESoftwareType.Chronolog)
                                .FirstOrDefault(win => win.Filepath == "soft_Chronolog");

                            if (!chronologWindow)
                            {
                                Debug.LogWarning("Attempting max intro cutscene trigger without an open Chronolog instance");
                                return;
                            }

                            // This is assigned before PlayCutscene is called, so the controller
                            // already holds the window's object when the cutscene starts.
                            CutsceneController.LastSpawnedCutsceneGameObject = chronologWindow.gameObject;
                            CutsceneController.Instance.PlayCutscene(DECutscene.MaxGuppyIntro);
                            return;
                    }

                    return;

                // Outside the intro cutscene, finished reads are ignored. Finishing Max's entry
                // saves the read flag, which the tab routing below treats as "response visible",
                // and points the player to Guppy's tab.
                case DEChronologEventType.FinishedReadingEntry:
                    if (Cutscene.CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.MaxGuppyIntro)
                        break;

                    if (deEvent.SelectedEntryFilepath == MaxChronoEntryFilepath)
                    {
                        NextRoomsPersistenceRepository.Instance.SetHasReadFirstMaxChronologEntry(true);
                        Event.Chronolog.DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                        return;
                    }

                    // Resume and the seen flag run on every finish of the written answer; the
                    // cleared check stops SelfCompletePuzzle from running a second time on a save
                    // where the puzzle is already cleared.
                    if (deEvent.SelectedEntryFilepath == GuppyEntryWrittenFilePath)
                    {
                        CutsceneController.Instance.ResumeCutscene();
                        CavePersistenceRepository.Instance.SetHasSeenGuppyInitialCutscene(true);

                        if (SaveDataManager.Instance.IsPuzzleCleared(puzzleId))
                        {
                            return;
                        }

                        ProgressController.Instance.SelfCompletePuzzle(this);
                        return;
                    }

                    return;

                case DEChronologEventType.DidSelectJournalTab:
                    if (Cutscene.CutsceneController.Instance.GetCurrentPlayingCutsceneId() != DECutscene.MaxGuppyIntro)
                        break;

                    // Routing uses the saved read flag. Before Max's entry is read, the Guppy and
                    // Halibut tabs redirect to Maximus, and the Maximus tab highlights the entry
                    // itself. After it is read, Maximus and Halibut redirect to Guppy, and the
                    // Guppy tab highlights the writing button, or the written answer once
                    // hasWrittenDialogue is true.
                    bool responseVisible = NextRoomsPersistenceRepository.Instance.GetHasReadFirstMaxChronologEntry();

                    switch (deEvent.ChronoUser)
                    {
                        case ChronologUser.Maximus:
                            if (responseVisible)
                            {
                                Event.Chronolog.DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                            }
                            else
                            {
                                Event.Chronolog.DEChronologEvent.Sender.SendHighlightEntryEvent(MaxChronoEntryFilepath, ChronologUser.Maximus);
                            }
                            return;
                        case ChronologUser.Guppy:
                            if (responseVisible)
                            {
                                if (hasWrittenDialogue)
                                {
                                    Event.Chronolog.DEChronologEvent.Sender.SendHighlightEntryEvent(GuppyEntryWrittenFilePath, ChronologUser.Guppy);
                                }
                                else
                                {
                                    Event.Chronolog.DEChronologEvent.Sender.SendHighlightWritingEntryEvent();
                                }
                            }
                            else
                            {
                                Event.Chronolog.DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Maximus);
                            }
                            return;
                        case ChronologUser.Halibut:
                            if (responseVisible)
                            {
                                Event.Chronolog.DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Guppy);
                            }
                            else
                            {
                                Event.Chronolog.DEChronologEvent.Sender.SendHighlightJournalTabEvent(ChronologUser.Maximus);
                            }
                            return;
                    }

                    return;

                // The click is saved as Guppy's fourth entry being written;
                // DEPuzzleMaxFirstFloorOutro reads that value as the starting value of its own
                // hasWrittenDialogue.
                case DEChronologEventType.DidClickOnJournalDialogButton:
                    if (Cutscene.CutsceneController.Instance.GetCurrentPlayingCutsceneId() == DECutscene.MaxGuppyIntro)
                    {
                        hasWrittenDialogue = true;
                        NextRoomsPersistenceRepository.Instance.SetHasWrittenGuppysFourthEntry(true);
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns early when any file in the "desktop" directory has MaxChronoEntryFilepath as its
        /// path. Otherwise it builds a res file carrying an entry restore (a localization key plus
        /// fallback text) and writes it to Max's desktop directory ID.
        /// </summary>
        async UniTask CheckForChronoEntryExistence()
        {
            DEDirectory desktopFiles = await FileIO.ReadDirectoryFromIDAsync("desktop");

            if (desktopFiles.fileList.Where(file => (file.GetFilepath() == MaxChronoEntryFilepath)).Any()) return;

            var restore = new DEEntryRestore
            {
                ContentLocKey = "MAX_7",
                Content = "Entry 7 fallback text",
                Date = "03-14-1997"
            };

            var file = new DEFile
            {
                filename = "03-14-1997",
                type = DEFileType.res,
                data = restore,
                parentDirectoryID = StringConstants.FileSysConstants.Maximus.DesktopDirectory,
                author = "M4x1mus",
                createdDate = "03-14-1997"
            };

            await FileIO.WriteFileOnDirectoryByIDAsync(StringConstants.FileSysConstants.Maximus.DesktopDirectory, file, DEOSFileOperationType.FileWritten, -1);
        }
    }
}
