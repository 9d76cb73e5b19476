/*
 * A room-level tower message sent to DETowerRoomObserver.Instance through Sender. Only navigation
 * events carry a DETowerRoomSO; the others pass null. Only the interactable state and enabled
 * events put an id in InteractableId; the rest pass an empty string.
 */
using SODefinitions.Tower;

namespace Event.Tower
{
    public class DETowerRoomEvent : DEEvent
    {
        /// <summary>
        /// Room is readonly, but EventType and InteractableId are plain public fields that a
        /// receiver can reassign.
        /// </summary>
        public readonly DETowerRoomSO Room;
        public DETowerRoomEventType EventType;
        public string InteractableId;

        private DETowerRoomEvent(DETowerRoomEventType type, DETowerRoomSO room, string interactableId)
        {
            EventType = type;
            Room = room;
            InteractableId = interactableId;
        }
        
        public static class Sender
        {
            public static void SendRoomNavigationEvent(DETowerRoomSO room)
            {
                DETowerRoomObserver.Instance.SendMessage(new DETowerRoomEvent(DETowerRoomEventType.Navigation, room, ""));
            }

            public static void SendUpdatedCurrentRoomCommands()
            {
                // Sent with no room, so Room is null on UpdatedRoomCommands events.
                DETowerRoomObserver.Instance.SendMessage(new DETowerRoomEvent(DETowerRoomEventType.UpdatedRoomCommands, null, ""));
            }

            public static void SendInteractableStateChanged(string interactableId) 
            {
                // The state-changed and enabled-changed events differ only in type; both carry
                // just the interactable id.
                DETowerRoomObserver.Instance.SendMessage(new DETowerRoomEvent(DETowerRoomEventType.InteractableStateChanged, null, interactableId));
            }

            public static void SendInteractableEnabledChanged(string interactableId)
            {
                DETowerRoomObserver.Instance.SendMessage(new DETowerRoomEvent(DETowerRoomEventType.InteractableEnabledChanged, null, interactableId));
            }

            public static void SendChangedRoomPosition()
            {
                // Carries neither room nor id, only the ChangedRoomPosition type.
                DETowerRoomObserver.Instance.SendMessage(new DETowerRoomEvent(DETowerRoomEventType.ChangedRoomPosition, null, ""));
            }
        }
    }
}
