/*
 * Completes the outside admin puzzle as soon as the tower reports a Use command on the outside
 * lever interactable. It listens to tower events from initialization until destruction.
 */
using System.Collections.Generic;
using Event;
using Event.Tower;
using Program;
using Program.Pizarro;
using Program.Tower.Interactables.Outside;
using Program.Tower.Navigation;
using SODefinitions.TerminalSO;
using UnityEngine;

namespace Progress.Puzzles.Admin.Tower
{
    [CreateAssetMenu(fileName = "A-0Outside", menuName = "DEPuzzle/Admin/A-0Outside", order = 1)]
    public class DEPuzzleOutside : DEPuzzle, IDESubscriber<DETowerEvent>
    {
        private const string LeverInteractableId = "int_Outside_lever";
        private OutsideGateInteractableController gateInteractable;
    
        public override List<DEUser> User => new () { DEUser.Admin };
        public override string PuzzleCongratsMessage => "ADM_0Outside_EndMessage";
        protected override bool HasPizarroPuzzleClearedMessage => true;
        
        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new ()
        {
            new DEPizarroTalkToMeDialogue(dialogueId: "ADM_TalkToMe_1", pizarroAnimation: DEPizarroAnimation.Suspicious)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new ()
        {
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_0Outside", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_General_1", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new ()
        {
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_0Outside", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue(dialogueId: "ADM_Tip_General_1", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };
        
        /// <summary>
        /// Subscribing here rather than at load means tower events are seen only after the puzzle
        /// has been initialized; OnDestroy removes the subscription.
        /// </summary>
        public override void InitializePuzzle() 
        {
            base.InitializePuzzle();
            DETowerObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DETowerObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Every other event type, command or interactable is ignored. The check is by id alone, so
        /// any Use event for int_Outside_lever completes the puzzle, whatever room state the tower
        /// is in.
        /// </summary>
        public void ReceiveMessage(DETowerEvent towerEvent)
        {
            switch (towerEvent.Type)
            {
                case TowerEventType.CommandReceived: 

                    if (towerEvent.Command != TerminalCommandType.Use)
                    {
                        return;
                    }

                    if (towerEvent.InteractableID != LeverInteractableId)
                    {
                        return;
                    }

                    ProgressController.Instance.SelfCompletePuzzle(this);
                    break;
            }
        }
    }
}
