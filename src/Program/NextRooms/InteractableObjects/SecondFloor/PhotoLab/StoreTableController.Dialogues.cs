/*
 * Handles the store table's dialogues. Interacting runs the base interaction and then sends the
 * initial dialogue as a mall conversation event. InspectStoreTable sends the inspect dialogue the
 * same way. Both dialogues are looked up by their serialized ids and share dialogueActions.
 */
using Event.NextRooms;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public partial class StoreTableController
    {
        [SerializeField] private string initialDialogueId = "PhotoLabStoreTable_InitialDialogue";
        [SerializeField] private string inspectDialogueId = "PhotoLabStoreTable_InspectDialogue";

        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        private void InspectStoreTable()
        {
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(inspectDialogueId), dialogueActions);
        }
    }
}
