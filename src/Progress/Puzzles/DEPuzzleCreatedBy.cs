/*
 * Supplies fixed data for one cave puzzle asset by overriding DEPuzzle members: the owning user,
 * an enabled Pizarro puzzle-cleared message, the congratulations message key, one talk-to-me
 * dialogue and two system tip lists.
 */
using System.Collections.Generic;
using Program;
using Program.Pizarro;
using UnityEngine;

namespace Progress.Puzzles
{
    /// <summary>
    /// CreateAssetMenu adds an entry to Unity's asset Create menu for making instances of this
    /// type, and the order value positions it relative to the sibling cave puzzle entries.
    /// </summary>
    [CreateAssetMenu(fileName = "DePuzzle", menuName = "DEPuzzle/Halibut/Cave/5CreatedBy", order = 5)]
    public class DEPuzzleCreatedBy : DEPuzzle
    {
        /// <summary>
        /// Each expression-bodied list here builds a fresh list on every read, so a caller that
        /// edits a returned list does not change what the next read gives.
        /// </summary>
        public override List<DEUser> User => new List<DEUser>(){ DEUser.Halibut };

        protected override bool HasPizarroPuzzleClearedMessage => true;
        public override string PuzzleCongratsMessage => "HAL_P5CreatedBy_EndMessage";

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue>()
        {
            new DEPizarroTalkToMeDialogue("HAL_TalkToMe_Puzzle5", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue>()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle5", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_5", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_6", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };

        /// <summary>
        /// The completed-tip list repeats the three entries of the list above in the same order, so
        /// both lists must be edited if the tips should differ once the puzzle is done.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue>()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle5", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_5", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_6", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };
    }
}
