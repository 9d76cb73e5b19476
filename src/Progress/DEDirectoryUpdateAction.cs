/*
 * Rewrites a stored directory record read by its ID. It can move the directory under a new parent
 * and replace its action ID, then writes it back as a FileUpdated operation. When the parent
 * changes, ModifyNavigationStacks passes the old and new parent IDs to the NavigationController of
 * every open file explorer window.
 */
using Cysharp.Threading.Tasks;
using Desktop;
using Files;
using Models;
using OS;
using Progress;
using Progress.Actions;
using Program;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Windows;

namespace Progress
{
    [Serializable]
    public class DEDirectoryUpdateAction : DEAction
    {
        public DEActionId ActionId => DEActionId.DirectoryUpdate;

        [SerializeField] public string directoryToUpdate;

        public bool changeParentDirectory;
        [SerializeField] private string parentDirectoryID;

        public bool changeActionID;
        [SerializeField] private string actionID;

        TaskbarController taskbarController;

        public IEnumerator Execute()
        {
            DEDirectory directory = null;
            yield return FileIO.ReadDirectoryFromIDAsync(directoryToUpdate, DEUser.NotSet).ContinueWith(result => directory = result).ToCoroutine();

            if (changeParentDirectory) 
            {
                // The old parent must be saved before it is overwritten, because it is the ID the
                // navigation stacks are searched for.
                string replace = directory.parentDirectoryID;
                directory.parentDirectoryID = parentDirectoryID;
                ModifyNavigationStacks(replace);
            }
            if (changeActionID) { directory.actionID = actionID; }

            yield return FileIO.WriteOnDirectoryAsync(directory, operationType: Event.DEOSFileOperationType.FileUpdated).ToCoroutine();
            yield return new WaitForEndOfFrame();
        }

        public void ModifyNavigationStacks(string directoryToReplace)
        {
            taskbarController = GameObject.Find("Taskbar").GetComponent<TaskbarController>();

            // Only windows whose software type is FileExplorer are affected. The Select to
            // FileExplorerController is only a step toward the same object's NavigationController.
            foreach (var item in taskbarController.GetAllOpenWindows().Where(x => x.softwareType == DESoftwareType.FileExplorer).Select(x => x.GetComponent<FileExplorerController>()))
            {
                item.GetComponent<NavigationController>().ModifyNavigationStacks(directoryToReplace, parentDirectoryID);
            }
        }

        public bool IsDebugIgnorable => false;
    }
}
