/*
 * Pressing the hidden button sends its dialogue, looked up by id, as a mall conversation event.
 */
using Event.NextRooms;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public partial class ManagerPhotoController
    {
        void PressHiddenButton()
        {
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(hiddenButtonDialogueId), dialogueActions);
        }
    }
}
