/*
 * Marks a NextRoom UI section as unlocked in the saved NextRooms data; no window needs to be open
 * for this.
 */
using System.Collections;
using OS;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.NextRooms
{
  using Program.NextRooms.Scene;

  public class DEAddUINavigationSectionAction : DEAction
  {
    [SerializeField] private DENextRoomSection unlockableNextRoomSection;
    public DEActionId ActionId => DEActionId.UnlockNextRoomUISection;
    public bool IsDebugIgnorable => false;

    public IEnumerator Execute()
    {
      global::Progress.SaveData.NextRoomsPersistenceRepository.Instance.AddUnlockedUISection(unlockableNextRoomSection);

      // Yields once, so the coroutine finishes on the next step after the unlock has been stored.
      yield return null;
    }
  }
}
