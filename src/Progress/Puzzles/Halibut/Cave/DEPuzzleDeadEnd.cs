/*
 * Halibut's cave dead-end puzzle keeps the base puzzle's OS event handling and adds one sound cue:
 * the rock effect plays the first time the storyteller typewriter finishes on
 * puzzle8/dead_end.stp. The played flag lives in CavePersistenceRepository rather than in a field,
 * so it is checked before playing and set straight after. The Pizarro dialogue properties build
 * new lists on every read.
 */
using System.Collections.Generic;
using Event;
using Audio;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;
using Windows;

namespace Progress.Puzzles.Halibut.Cave
{
    [CreateAssetMenu(fileName = "8DeadEnd", menuName ="DEPuzzle/Halibut/Cave/8DeadEnd", order = 8)]
    public class DEPuzzleDeadEnd : DEPuzzle
    {
        public override List<DEUser> User => new List<DEUser> { DEUser.Halibut };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues =>
            new()
            {
                new DEPizarroTalkToMeDialogue("HAL_TalkToMe_Puzzle8", DEPizarroAnimation.None)
            };

        /// <summary>
        /// One puzzle-level tip plus two general OS tips; the completed list repeats the same three
        /// entries.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues =>
            new()
            {
                new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle8", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("HAL_Tip_General_8", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                new DEPizarroSystemTipDialogue("HAL_Tip_General_9", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
            };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle8", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_8", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_9", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };


        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            // The stored flag is tested first, and the FileData null check comes before FileData
            // is dereferenced, so events without file data are skipped.
            if (!CavePersistenceRepository.Instance.HasTriggerDeadEndRocksSfx()
                && osEvent.FileData != null
                && osEvent.FileData.file.GetFilepath() == "puzzle8/dead_end.stp"
                && osEvent.OSEventType == DEOSEventType.StorytellerTypewriterFinished)
            {
                AudioController.PlayOneShot(FMODEvents.Instance.deadEndRocks);
                // Recording the flag right after playing keeps later typewriter finishes on the
                // same file silent.
                CavePersistenceRepository.Instance.SetHasTriggerDeadEndRocksSfx(true);
            }
        }
    }
}
