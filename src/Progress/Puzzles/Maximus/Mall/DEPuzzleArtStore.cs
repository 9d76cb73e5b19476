/*
 * Defines the Maximus art store puzzle asset. Its user, dialogues and tips are fixed properties.
 * Completing it runs the base completion steps first, then clears from the inventory the files
 * listed in the serialized usedItems field.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;
using Utils;
using UnityEngine.Rendering;
using Progress.Actions.NextRooms;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenuAttribute(fileName = "M-XArtStore", menuName = "DEPuzzle/Max/M-XArtStore", order = 1)]
    public class DEPuzzleArtStore : DEPuzzle
    {
        /// <summary>
        /// Holds required file ids set in the inspector. They are handed to the inventory cleanup
        /// action when the puzzle completes, and the action receives the list exactly as
        /// configured.
        /// </summary>
        [SerializeField] private List<string> usedItems;
        public override List<DEUser> User => new() { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new ()
        {
            new DEPizarroTalkToMeDialogue("Generic_TalkToMe_16", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_TimeMazeBArtShop", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_7", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_TimeMazeBArtShop", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_7", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // The coroutine waits on the base completion before anything else. Because of that,
            // the used items are removed only after completion finishes, and the cleanup cannot
            // run ahead of it.
            yield return base.CompletePuzzle(isDebug);
            DECleanupInventoryAction cleanupInventoryAction = new();
            cleanupInventoryAction.requireFileIds = usedItems;
            yield return cleanupInventoryAction.Execute();
        }
    }
}
