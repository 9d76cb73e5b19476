/*
 * Adds a roomie to the saved list of available roomies and, if sendEventMessage is set, announces
 * the unlock through a Mall event.
 */
using System.Collections;
using OS;
using Event.NextRooms;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.NextRooms
{
  using Program.NextRooms.Roomies;

  public class DEUnlockRoomieAction : DEAction
  {
    [SerializeField] public DERoomie deRoomie;
    [SerializeField] public bool sendEventMessage;
    public DEActionId ActionId => DEActionId.UnlockRoomie;
    public bool IsDebugIgnorable => false;

    public IEnumerator Execute()
    {
      var persistenceRepository = NextRoomsPersistenceRepository.Instance;

      // A roomie that is already in the list is only logged, so repeated runs never add a
      // duplicate or send a second event.
      if (!persistenceRepository.GetAvailableRoomies().Contains(deRoomie)) {
        persistenceRepository.AddAvailableRoomie(deRoomie);
        if (sendEventMessage) DEMallEvent.Sender.SendNextRoomUnlockRoomieEvent(deRoomie);
      } else {
        Debug.Log($"Attempted to unlock already obtained roomie: {deRoomie}");
      }

      yield return null;
    }
  }
}
