/*
 * Brings to the front the first open window whose file path matches windowFilepath. It does
 * nothing when no window for that path is open.
 */
using System.Linq;
using UnityEngine;
using Windows;

namespace Progress.Actions
{
    public class DEFocusWindowAction : DEAction
    {
        [SerializeField] private string windowFilepath;

        public DEActionId ActionId => DEActionId.FocusWindow;

        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            var windows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(windowFilepath);
            if (windows.Any())
            {
                // Only the first match is focused, even if several instances of the same file are
                // open.
                windows.First().FocusWindow(false);
            }
            yield return null;
        }
    }
}
