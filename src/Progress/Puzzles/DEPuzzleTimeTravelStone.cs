/*
 * Completes the puzzle by itself when an OS time change moves the year at least ten years past the
 * saved current year, playing the gem-placed sound just before. The progress controller is cached
 * in InitializePuzzle, which therefore has to run before any time change arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Event;
using Pizarro = Program.Pizarro;
using Program;
using AudioController = Audio.AudioController;
using FMODEvents = Audio.FMODEvents;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "Evt_TimeTravelStone", menuName = "DEPuzzle/Halibut/Temple/Evt_TimeTravelStone")]
    public class DEPuzzleTimeTravelStone : DEPuzzle
    {
        private ProgressController progressController;
        /// <summary>
        /// The smallest forward jump in years that completes the puzzle.
        /// </summary>
        private readonly int numberOfYearsToTurnStone = 10;
        public override List<DEUser> User { get { return new List<DEUser> { DEUser.Halibut }; } }
        public override string PuzzleCongratsMessage { get { return "HAL_T2Sapphire_EndMessage"; } }
        protected override bool HasPizarroPuzzleClearedMessage { get { return true; } }
        public override List<Pizarro.DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues { get { return new List<Pizarro.DEPizarroTalkToMeDialogue>()
        {
            new Pizarro.DEPizarroTalkToMeDialogue("Generic_TalkToMe_12", DEPizarroAnimation.None)
        }; } }

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            // Cached here for ReceiveMessage, which completes the puzzle through it.
            progressController = ProgressController.Instance;
        }

        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            if (osEvent.OSEventType == DEOSEventType.TimeChanged)
            {
                // Example: with a saved year Y, a new year of Y+10 gives a difference of 10 and
                // completes the puzzle, while Y+9 does not; moving back gives a negative
                // difference and never completes.
                var currDateTime = SaveDataManager.Instance.GetCurrentDateTime();
                // Increment a year in the temple world may put us forward more than just 1 year
                if (osEvent.DateTime.Year - currDateTime.Year >= numberOfYearsToTurnStone)
                {
                    AudioController.PlayOneShot(FMODEvents.Instance.podiumGemOnPlace);
                    progressController.SelfCompletePuzzle(this);
                }
            }
        }
    }
}
