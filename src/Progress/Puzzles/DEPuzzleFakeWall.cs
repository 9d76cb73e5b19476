/*
 * Supplies fixed data for a third cave puzzle asset through DEPuzzle overrides: owning user, an
 * enabled Pizarro cleared message, the congratulations key, one talk-to-me line and two tip lists.
 */
using System.Collections.Generic;
using Program;
using Program.Pizarro;
using UnityEngine;

namespace Progress.Puzzles
{
    /// <summary>
    /// Adds a Unity Create menu entry for this asset, with order 3 placing it between the
    /// neighbouring cave puzzles.
    /// </summary>
    [CreateAssetMenu(fileName = "3FakeWall", menuName = "DEPuzzle/Halibut/Cave/3FakeWall", order = 3)]
    public class DEPuzzleFakeWall : DEPuzzle
    {
        public override List<DEUser> User => new List<DEUser>(){ DEUser.Halibut };

        protected override bool HasPizarroPuzzleClearedMessage => true;
        public override string PuzzleCongratsMessage => "HAL_P3FakeWall_EndMessage";

        /// <summary>
        /// Unlike its siblings, which use puzzle-specific keys, this talk-to-me entry uses a
        /// generic key.
        /// </summary>
        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue>()
        {
            new DEPizarroTalkToMeDialogue("Generic_TalkToMe_4", DEPizarroAnimation.None)
        };

        /// <summary>
        /// HAL_Tip_General_3 also appears in the previous puzzle's tips, so the same general tip
        /// can show in both puzzles; the list is rebuilt on each read.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue>()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle3", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_4", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue>()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_Puzzle3", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_3", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_4", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };
    }
}
