/*
 * Spawns a configured NextRooms interactable at a fixed position inside the scene of the open Mall
 * window. If that window is not open, it logs an error instead.
 */
using System.Collections;
using OS;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.NextRooms
{
  using Program.Mall;
  using Program.NextRooms.Player;
  using Windows;

  public class DEAddNextRoomInteractable : DEAction
  {
    [SerializeField] private NextRoomsInteractable nextRoomsInteractable;
    [SerializeField] private Vector3 interactablePosition;
    public DEActionId ActionId => DEActionId.AddNextRoomInteractable;
    public bool IsDebugIgnorable => false;

    public IEnumerator Execute()
    {
      var nextRoomsWindow = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall);

      // A missing or destroyed window object tests false in Unity, so either case takes the error
      // branch and nothing is spawned.
      if (nextRoomsWindow) {
        var nextRoomController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
        nextRoomController.NextRoomsSceneController.SpawnInteractable(nextRoomsInteractable, interactablePosition);
      } else {
        Debug.LogError("Attempting to create an interactable without NextRooms being Open");
      }

      // Execute contains no yield, so the spawn happens at call time and the caller receives a
      // null enumerator.
      return null;
    }
  }
}
