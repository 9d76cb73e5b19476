/*
 * A painting canvas in the art store that, when interacted with, shows one fixed dialogue whose
 * Leave option closes the interaction.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.FirstFloor.ArtStore
{
    public class CanvasController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "Canvas_InitialDialogue";
        
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        
        protected override NextRoomsInteractableType InteractableType
        {
            get => NextRoomsInteractableType.Directional;
        }

        protected override NextRoomsInteractableAnimationType InteractableAnimationType
        {
            get => NextRoomsInteractableAnimationType.Interact;
        }

        protected override string InteractableID
        {
            get => "XArtStore_Canvas";
        }
        
        private void Start()
        {
            BindDialogueActions();
        }
        
        /// <summary>
        /// Runs once from Start. A second call would throw on the duplicate Leave key.
        /// </summary>
        private void BindDialogueActions()
        {
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }
        
        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
    }
}
