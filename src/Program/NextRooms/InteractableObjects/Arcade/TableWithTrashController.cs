/*
 * Runs a table interactable that shows one fixed dialogue when used; its Leave option dismisses
 * the interaction.
 */
using System;
using System.Collections.Generic;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using Program.NextRooms.Player;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.Arcade
{
    public class TableWithTrashController : NextRoomsInteractable
    {
        [SerializeField]
        private string initialDialogueId = "ArcadeTableWithTrash_InitialDialogue";

        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XArcade_TableWithTrash";


        /// <summary>
        /// Binding happens once per instance, because Dictionary.Add throws ArgumentException if
        /// Leave were added twice.
        /// </summary>
        void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        /// <summary>
        /// After the base interaction, it sends the initial dialogue together with the action map,
        /// so choosing Leave calls DismissInteractable.
        /// </summary>
        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
    }
}
