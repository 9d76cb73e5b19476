/*
 * Starts a photo lab conversation when the player interacts, highlighting the object with the
 * interaction shader first. Two options are routed through dialogueActions: pressing the hidden
 * button runs PressHiddenButton, and leaving dismisses the interaction. Start fills that map, so
 * it must run before the first interaction.
 */
using System;
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public partial class ManagerPhotoController : NextRoomsInteractable
    {
        // Initial dialogue to interact with the ManagerPhoto
        [SerializeField] string initialDialogueId = "PhotoLabManagerPhoto_InitialDialogue";

        // Once a player presses the hidden button
        [SerializeField] string hiddenButtonDialogueId = "PhotoLabManagerPhoto_HiddenButton";

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XPhotoLab_ManagerPhoto";
        /// <summary>
        /// Filled once in Start. Each conversation event passes this map so the chosen dialogue can
        /// be matched to its handler; a duplicate dialogue object would make Add throw.
        /// </summary>
        Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        
        void Start()
        {
            BindDialogueActions();
        }
        
        void BindDialogueActions()
        {
            DENextRoomsDialogue pressHiddenButton = InteractableDialogues.GetDialogueById("PressHiddenButton");
            dialogueActions.Add(pressHiddenButton, PressHiddenButton);

            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, DismissInteractable);
        }
        
        public override void InteractAction()
        {
            base.InteractAction();
            ToggleInteractionShader(true);
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
    }
}
