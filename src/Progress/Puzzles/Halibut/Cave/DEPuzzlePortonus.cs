/*
 * Halibut's cave puzzle 4 turns on the Pizarro cleared message with its own congratulations key.
 * On top of the base OS event handling, it plays the rename sound when a file-system reload
 * reports an updated file whose data is an image with the solution image path. Every matching
 * update plays the sound, since nothing records that it has already played.
 */
using System.Collections.Generic;
using Event;
using Audio;
using Program;
using Program.Pizarro;
using UnityEngine;
using Windows;

namespace Progress.Puzzles.Halibut.Cave
{
    [CreateAssetMenu(fileName = "4Portonus", menuName ="DEPuzzle/Halibut/Cave/4Portonus", order = 4)]
    public class DEPuzzlePortonus : DEPuzzle
    {
        /// <summary>
        /// Matched against DEImage.imagePath, not against a file path.
        /// </summary>
        private const string SolutionImagePath = "KeyBMP";
        public override List<DEUser> User => new List<DEUser> { DEUser.Halibut};

        protected override bool HasPizarroPuzzleClearedMessage => true;

        public override string PuzzleCongratsMessage => "HAL_P4Portonus_EndMessage";
        
        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            // Both checks must pass: only reload events that report a file update go on.
            if (osEvent.OSEventType != DEOSEventType.FileSystemReload) return;
            if (osEvent.FileOperationType != DEOSFileOperationType.FileUpdated) return;
            
            // The as cast gives null for any FileData that is not a DEImage, so the null check
            // below filters out other file types as well as missing data.
            var diskImage = osEvent.FileData as Models.DEImage;
            if (diskImage == null || diskImage.imagePath != SolutionImagePath) return;
            
            AudioController.PlayOneShot(FMODEvents.Instance.halibutRenameSFX);
        }

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues =>
            new()
            {
                new DEPizarroTalkToMeDialogue("Generic_TalkToMe_5", DEPizarroAnimation.None)
            };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues =>
            new()
            {
                new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle4", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("HAL_Tip_General_4", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("HAL_Tip_General_5", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
            };
        
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle4", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_4", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_5", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };
    }
}
