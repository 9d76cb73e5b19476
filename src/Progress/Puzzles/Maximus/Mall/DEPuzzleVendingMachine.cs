/*
 * Defines Max's vending machine mall puzzle: its Pizarro talk-to-me and system tip lines, and an
 * inventory cleanup run after the base completion, which removes the items listed in usedItems.
 */
using System.Collections;
using System.Collections.Generic;
using Event.NextRooms;
using Event;
using Files;
using Models;
using Program;
using Program.NextRooms.Roomies;
using Program.Pizarro;
using Progress.Actions.NextRooms;
using Progress.SaveData;
using UnityEngine;


namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenu(fileName = "M-XVendingMachine", menuName = "DEPuzzle/Max/M-XVendingMachine", order = 1)]
    public class DEPuzzleVendingMachine: DEPuzzle
    {
        /// <summary>
        /// Interactable ids are serialized, so values set in the inspector replace these defaults.
        /// </summary>
        [SerializeField]
        string vendingMachineInteractableId = "XVendingMachine_vendingMachine";
        [SerializeField]
        string instantPhotographInteractableId = "XVendingMachine_photograph";
        /// <summary>
        /// File ids handed to the inventory cleanup action on completion; set per asset in the
        /// inspector.
        /// </summary>
        [SerializeField]
        List<string> usedItems;
        [SerializeField]
        GameObject instantPhotograph;

        public override List<DEUser> User => new() { DEUser.Maximus };
        
        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("Generic_TalkToMe_20", DEPizarroAnimation.None),
        };

        /// <summary>
        /// Both tips, one at puzzle priority and one at OS priority, are listed unchanged for
        /// before and after completion.
        /// </summary>
        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                "Max_Tip_VendingMachine",
                DEPizarroSystemTipPriority.Puzzle,
                DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(
                "Max_Tip_General_11", 
                DEPizarroSystemTipPriority.OS,
                DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue(
                "Max_Tip_VendingMachine",
                DEPizarroSystemTipPriority.Puzzle,
                DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(
                "Max_Tip_General_11", 
                DEPizarroSystemTipPriority.OS,
                DEPizarroAnimation.None),
        };
        
        /// <summary>
        /// The cleanup is yielded only after the base completion coroutine has finished, so the
        /// items are removed at the very end of completion.
        /// </summary>
        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);

            //cleanup inventory
            var cleanInvAction = new DECleanupInventoryAction();
            cleanInvAction.requireFileIds = usedItems;
            yield return cleanInvAction.Execute();
        }
    }
}
