/*
 * Abstract base that loads a dialogue list for its serialized id in Start; subclasses implement
 * StartConversation, which can use that list only after Start has run.
 */
using Event;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public abstract class NextRoomsConversationController: MonoBehaviour
    {
        [SerializeField]
        protected string nextRoomsInteractableId;
        protected DENextRoomsDialogueList nextRoomsDialogueList;

        protected void Start()
        {
            nextRoomsDialogueList = FileIO.LoadNextRoomsRoomieDialogueList(nextRoomsInteractableId);
        }
        
        public abstract void StartConversation();
    }
}
