/*
 * Clears NextRooms inventory files. It reads the inventory folder, and for each file whose
 * required file id is in the configured list, it closes every window showing that file and then
 * deletes the file. Files with other ids are left in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Files;
using OS;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress.Actions.NextRooms
{
  using Windows;

  public class DECleanupInventoryAction : DEAction
  {
    [SerializeField] public List<string> requireFileIds;
    public DEActionId ActionId => DEActionId.CleanUpNextRoomsInventory;
    public bool IsDebugIgnorable => false;

    public IEnumerator Execute()
    {
      Models.DEDirectory directory = null;
      yield return FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.Maximus.InventoryFolderId).ToCoroutine(
        result => directory = result);

      foreach (var file in directory.fileList) {
        if (!requireFileIds.Contains(file.requiredFileId)) continue;

        // ToList takes a snapshot of the matching windows before any of them is closed.
        DEWindowManager.Instance.GetAllWindowInstancesForFilepath(file.GetFilepath()).ToList()
          .ForEach(window => window.CloseWindow(DEWindowCloseAnimation.NoAnimation, false, false));

        // This short wait sits between closing the file's windows and deleting the file.
        yield return new WaitForSeconds(.1f);
        yield return FileIO.DeleteFileByFilepath(file.GetFilepath()).ToCoroutine();
      }
    }
  }
}
