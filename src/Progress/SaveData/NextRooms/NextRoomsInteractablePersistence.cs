/*
 * Serializable holder for one interactable's state string. The parameterless constructor sets it
 * to "default", and the other constructor keeps the given state unchanged.
 */
using SODefinitions;

namespace Progress.SaveData.NextRooms
{
    [System.Serializable]
    public class NextRoomsInteractablePersistence
    {
        public string state;

        private readonly string defaultState = "default";
        public NextRoomsInteractablePersistence(string state)
        {
            this.state = state;
        }

        public NextRoomsInteractablePersistence()
        {
            this.state = defaultState;
        }
    }
}
