/*
 * Binds the photo lab store table's conversation choices: "InspectStoreTable" runs
 * InspectStoreTable and "Leave" ends the interaction. The other members configure the base
 * interactable.
 */
using System;
using System.Collections.Generic;
using Models.NextRooms;
using Program.NextRooms.Player;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public partial class StoreTableController : NextRoomsInteractable
    {
        /// <summary>
        /// Filled once in Start; each dialogue can be added only once because Dictionary.Add
        /// rejects duplicate keys.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XPhotoLab_StoreTable";
        
        /// <summary>
        /// The dialogue lookups in BindDialogueActions depend on InteractableDialogues being
        /// populated by the time Start runs.
        /// </summary>
        private void Start()
        {
            BindDialogueActions();
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectTableDialogue = InteractableDialogues.GetDialogueById("InspectStoreTable");
            dialogueActions.Add(inspectTableDialogue, InspectStoreTable);
            
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }
    }
}
