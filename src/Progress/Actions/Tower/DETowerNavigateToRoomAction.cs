/*
 * Moves the tower camera by one room using a serialized direction string. The value "back" returns
 * to the previous room when one exists and otherwise logs a warning. Any other value is looked up
 * in the current room's adjacent-room map, and a match is navigated to with the async move
 * awaited. A missing controller or unknown direction logs an error and ends without moving.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Program.Tower.Navigation;
using SODefinitions.Tower;
using UnityEngine;

namespace Progress.Actions.Tower
{
    public class DETowerNavigateToRoomAction : DEAction
    {
        [SerializeField] private string direction;
        
        public DEActionId ActionId => DEActionId.NavigateToTowerRoom;
        public bool IsDebugIgnorable => true;
        
        public IEnumerator Execute()
        {
            var towerNavigationController = TowerRoomNavigationController.Instance;
            // Returning here on a null instance keeps GetCurrentRoom from being called on null.
            if (towerNavigationController == null)
            {
                Debug.LogError($"TowerRoomNavigationController is null");
                yield break;
            }

            var currentRoom = towerNavigationController.GetCurrentRoom();
            // "back" is handled before the lookup, so it never needs to be a key in AdjacentRooms.
            if (direction == "back")
            {
                // go back
                if (towerNavigationController.IsThereAPreviousRoom())
                {
                    yield return towerNavigationController.GoToPreviousRoom().ToCoroutine();
                }
                else
                {
                    Debug.LogWarning("There is no room available to go back");
                }

                yield break;
            }

            // For example, a direction absent from the map logs the room name with that direction
            // and ends without navigating.
            if (!currentRoom.AdjacentRooms.TryGetValue(direction, out var roomSO))
            {
                Debug.LogError($"Room: {currentRoom.RoomName} does not contain direction: {direction}");
                yield break;
            }

            yield return towerNavigationController.NavigateToRoom(roomSO).ToCoroutine();
        }
    }
}
