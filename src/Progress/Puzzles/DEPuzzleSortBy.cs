/*
 * Counts the burning-coal images in the puzzleR1 folder and runs a scene action and a sound when
 * that count changes. InitializePuzzle records the starting count. ReceiveMessage counts again
 * after write, delete or update reloads of the file whose required ID is "r1coal-36", then chooses
 * an action from the new count. burningCoalCount is the only value kept between events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Event;
using Files;
using Models;
using Program;
using Program.Pizarro;
using SODefinitions.Puzzle;
using UnityEngine;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "R1SortBy", menuName = "DEPuzzle/Halibut/Temple/R1SortBy")]
    public class DEPuzzleSortBy : DEPuzzle
    {
        /// <summary>
        /// A file counts as burning coal when it is an image whose imagePath equals this value.
        /// </summary>
        private readonly string burningCoalImagePath = "R1SortBy/sort_BurningCoal";
        private readonly string puzzleDirId = "puzzleR1";

        [SerializeField] private ActionContainer burningCoalActionContainer;
        private int burningCoalCount;

        public override List<DEUser> User => new() {DEUser.Halibut};

        /// <summary>
        /// Because this is async void, burningCoalCount is set only after the directory read
        /// completes.
        /// </summary>
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();

            var puzzleDirectory = await FileIO.ReadDirectoryFromIDAsync(puzzleDirId);
            burningCoalCount = puzzleDirectory.fileList.Count(file =>
                file.type == DEFileType.img && (file.data as DEImage)?.imagePath == burningCoalImagePath);
        }

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues =>
            new() { new DEPizarroTalkToMeDialogue("Generic_TalkToMe_13", DEPizarroAnimation.None) };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleR1", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_16", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleR1", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_16", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            if (osEvent.OSEventType != DEOSEventType.FileSystemReload ||
                (osEvent.FileOperationType != DEOSFileOperationType.FileWritten &&
                 osEvent.FileOperationType != DEOSFileOperationType.FileDeleted &&
                 osEvent.FileOperationType != DEOSFileOperationType.FileUpdated)) return;

            // Reloads for any other file are ignored, even if they change how many coal images the
            // folder holds.
            if (osEvent.FileData.file.requiredFileId != "r1coal-36") return;

            var puzzleDirectory = await FileIO.ReadDirectoryFromIDAsync(puzzleDirId);
            var updatedBurningCoalCount = puzzleDirectory.fileList.Count(file =>
                file.type == DEFileType.img && (file.data as DEImage)?.imagePath == burningCoalImagePath);

            // A rise from 0 to 1 returns without storing the new count, so it stays 0 and the next
            // change is measured from 0: a later count of 1 is ignored again, while 2 runs
            // actions[0].
            if (updatedBurningCoalCount == burningCoalCount ||
                (burningCoalCount == 0 && updatedBurningCoalCount == 1)) return;

            burningCoalCount = updatedBurningCoalCount;

            // Mapping: 1 runs actions[2], 2 runs actions[0] and more than 2 runs actions[1], so
            // the container needs three actions; a drop to 0 stores the count but runs nothing.
            if (burningCoalCount == 1)
            {
                DECoroutineRunner.Run(burningCoalActionContainer.actions[2].Execute());
                AudioController.PlayOneShot(FMODEvents.Instance.r1MeltingHand);
            }
            else if (burningCoalCount == 2)
            {
                DECoroutineRunner.Run(burningCoalActionContainer.actions[0].Execute());
                AudioController.PlayOneShot(FMODEvents.Instance.r1MeltingHand);
            }
            else if (burningCoalCount > 2)
            {
                DECoroutineRunner.Run(RunBurningCoalAction(burningCoalActionContainer.actions[1]));
                AudioController.PlayOneShot(FMODEvents.Instance.r1MeltingHand);
            }
        }

        private IEnumerator RunBurningCoalAction(DEAction action)
        {
            yield return DECoroutineRunner.Run(action.Execute());
        }
    }
}
