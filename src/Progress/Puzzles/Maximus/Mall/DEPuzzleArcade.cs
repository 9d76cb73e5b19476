/*
 * Configures the arcade puzzle asset for Maximus only through overridden properties, with no
 * behaviour of its own: the assigned user, one talk-to-me dialogue, and the system tips offered
 * before and after completion.
 */
using System.Collections.Generic;
using Event;
using OS.Daemon;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;
using Utils;
using UnityEngine.Rendering;
using Program;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenu(fileName = "M-XArcade", menuName = "DEPuzzle/Max/M-XArcade", order = 1)]
    public class DEPuzzleArcade : DEPuzzle
    {
        /// <summary>
        /// The property is expression-bodied, so each read builds a new list, and a caller that
        /// changes the list does not alter the puzzle.
        /// </summary>
        public override List<DEUser> User => new() { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("MAX_TalkToMe_Arcade", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_Arcade", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_NonogramDoor", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_9", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        /// <summary>
        /// This list has the same entries as the pending tip list, so the same three tips stay
        /// available once the puzzle is completed: two at Puzzle priority and one at OS priority.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_Arcade", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_NonogramDoor", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_9", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };
    }
}
