using Progress.Actions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Windows;

namespace Progress
{
    [System.Serializable]
    public class DECloseAllWindowsAction : DEAction
    {
        public DEActionId ActionId => DEActionId.CloseAllWindows;

        /// <summary>
        /// opened windows not inside this list will be closed, inside it will be minimized (but only if minizeExceptionWindows bool is true)
        /// </summary>
        [SerializeField] private List<string> exceptionFilepaths = new List<string>();
        [SerializeField] private bool minimizeExceptionWindows;

        public IEnumerator Execute()
        {
            foreach (var window in DEWindowManager.Instance.GetAllWindows())
            {
                // This is an exact string match on Filepath. Any window whose path is not listed
                // is closed.
                if (!exceptionFilepaths.Contains(window.Filepath))
                {
                    window.CloseWindow();
                    continue;
                }
                
                // When the flag is false, exception windows are left as they are.
                if (minimizeExceptionWindows)
                {
                    window.OnMinimizePress();
                    continue;
                }
            }

            yield return null;
        }

        public bool IsDebugIgnorable => true;
    }
}
