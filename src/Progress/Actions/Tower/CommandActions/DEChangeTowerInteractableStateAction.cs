/*
 * Sets a Tower interactable's state in the saved Tower data, then asks for the current room's
 * commands to be sent again.
 */
using System.Collections;
using OS;
using Event.Tower;
using Progress.SaveData.Tower;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.Tower.CommandActions
{
  public class DEChangeTowerInteractableStateAction : DEAction
  {
    [SerializeField] private string towerInteractableId;
    [SerializeField] private string interactableStateType;

    public DEActionId ActionId => DEActionId.ChangeTowerInteractableState;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      TowerPersistenceRepository.Instance.SetInteractableState(towerInteractableId, interactableStateType);

      // This is sent after the state is stored; the coroutine then waits until the end of the
      // frame before finishing.
      DETowerRoomEvent.Sender.SendUpdatedCurrentRoomCommands();
      yield return new WaitForEndOfFrame();
    }
  }
}
