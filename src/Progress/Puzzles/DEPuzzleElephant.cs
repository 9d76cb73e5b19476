/*
 * Supplies fixed data for another cave puzzle asset through DEPuzzle overrides: owning user, an
 * enabled Pizarro cleared message, the congratulations key, a puzzle-specific talk-to-me line and
 * two tip lists.
 */
using System.Collections.Generic;
using Program;
using Program.Pizarro;
using UnityEngine;

namespace Progress.Puzzles
{
    /// <summary>
    /// Registers an editor Create menu entry for this asset type, and order 2 sorts it among the
    /// sibling puzzle entries.
    /// </summary>
    [CreateAssetMenu(fileName = "2Elephant", menuName = "DEPuzzle/Halibut/Cave/2Elephant", order = 2)]
    public class DEPuzzleElephant : DEPuzzle
    {
        public override List<DEUser> User => new List<DEUser>(){ DEUser.Halibut };

        protected override bool HasPizarroPuzzleClearedMessage => true;
        public override string PuzzleCongratsMessage => "HAL_P2Elephant_EndMessage";

        /// <summary>
        /// Like every list override here, this is rebuilt on each read, so edits to a returned list
        /// are not kept.
        /// </summary>
        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue>()
        {
            new DEPizarroTalkToMeDialogue("HAL_TalkToMe_Puzzle2", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue>()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle2", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_2", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };

        /// <summary>
        /// This holds the same three entries as the list above: one Puzzle-priority tip followed by
        /// two OS-priority tips; change both lists together unless they are meant to diverge.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue>()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle2", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_2", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };
    }
}
