/*
 * Gives Maximus a puzzle with its own Pizarro dialogue lists and, on completion, removes the items
 * listed in usedItems from the inventory. CompletePuzzle is a coroutine that runs the base
 * completion to its end first. It then builds a DECleanupInventoryAction with those file ids and
 * waits for that action as well.
 */
using System.Collections;
using System.Collections.Generic;
using Program;
using Program.Pizarro;
using Progress.Actions.NextRooms;
using UnityEngine;

namespace Progress.Puzzles.Maximus.Mall {
    [CreateAssetMenu(fileName = "M-XPhotoLab", menuName = "DEPuzzle/Max/M-XPhotoLab", order = 1)]
    public class DEPuzzlePhotoLab : DEPuzzle {
        /// <summary>
        /// File ids removed from the inventory when the puzzle completes; filled in on the asset.
        /// </summary>
        [SerializeField] private List<string> usedItems;

        public override List<DEUser> User => new List<DEUser> { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<DEPizarroTalkToMeDialogue> {
            new(
                "Generic_TalkToMe_21", DEPizarroAnimation.None),
            new(
                "Generic_TalkToMe_22", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_PhotoLab", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new(
                "Max_Tip_General_12", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<DEPizarroSystemTipDialogue> {
            new(
                "Max_Tip_PhotoLab", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new(
                "Max_Tip_General_12", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override IEnumerator CompletePuzzle(bool isDebug = false) {
            // Yielding the base coroutine makes cleanup wait until the base completion has
            // finished.
            yield return base.CompletePuzzle(isDebug);
            var cleanupInventoryAction = new DECleanupInventoryAction {
                requireFileIds = usedItems
            };
            yield return cleanupInventoryAction.Execute();
        }
    }
}
