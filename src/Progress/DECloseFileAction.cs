/*
 * Closes every open window that shows the file at filepathToClose. GetWindow is checked first, so
 * nothing happens when no window for that path is open. The instances are gathered into a list
 * before each one is closed.
 */
using Files;
using Models;
using Progress.Actions;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Windows;

namespace Progress
{
    [Serializable]
    public class DECloseFileAction : DEAction
    {
        public DEActionId ActionId => DEActionId.CloseFile;

        [SerializeField] public string filepathToClose;

        public IEnumerator Execute()
        {
            if (DEWindowManager.Instance.GetWindow(filepathToClose))
            {
                DEWindowManager.Instance.GetAllWindowInstancesForFilepath(filepathToClose).ToList().ForEach(window => 
                {
                    window.CloseWindow();
                });
            }

            yield return null;
        }

        public bool IsDebugIgnorable => true;
    }
}
