/*
 * Adds no behavior of its own. It only overrides DEPuzzle properties to place this step under the
 * Halibut user and the T1HallOfMirrors parent, clear earlier child puzzles and show a cleared
 * message.
 */
using System;
using System.Collections.Generic;
using Desktop;
using DEInput;
using Files;
using Models;
using OS.Daemon;
using Program.Pizarro;
using Progress.SaveData;
using Program;
using UnityEngine;
using UnityEngine.EventSystems;
using Windows;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "T2HallOfMirrors_Step3",
        menuName = "DEPuzzle/Halibut/Temple/T2HallOfMirrors_Step3")]
    public class DEPuzzleHallOfMirrorsStep3 : DEPuzzle
    {
        #region ATTRIBUTES

        // User
        public override List<DEUser> User => new() { DEUser.Halibut };

        // Iginitio puzzle overrides
        public override DEParentPuzzleId ParentPuzzleId => DEParentPuzzleId.T1HallOfMirrors;
        public override bool ShouldClearPreviousChildPuzzles => true;

        // Pizarro dialogues
        protected override bool HasPizarroPuzzleClearedMessage => true;

        /// <summary>
        /// Dialogue id for the congratulation shown when the hall of mirrors ends.
        /// </summary>
        public override string PuzzleCongratsMessage => "HAL_T1HallOfMirrors_EndMessage";        

        #endregion
    }
}
