/*
 * Stores a NextRooms interactable's state string under its id in the saved NextRooms data, then
 * yields one frame step. Nothing is spawned or refreshed here; only the stored state changes.
 */
using System.Collections;
using OS;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.NextRooms
{
  public class DESetInteractableStateAction : DEAction
  {
    [SerializeField] private string interactableId;
    [SerializeField] private string interactableState;

    public DEActionId ActionId => DEActionId.SetNextRoomInteractableState;
    public bool IsDebugIgnorable => false;

    public IEnumerator Execute()
    {
      NextRoomsPersistenceRepository.Instance.SetInteractableState(interactableId, interactableState);
      yield return null;
    }
  }
}
