/*
 * Switches to newTheme through the ControlPanelController instance, then waits until the end of
 * the frame before the action completes.
 */
using System.Collections;
using OS;
using Progress.Actions;
using UnityEngine;
using UnityEngine.UI;

namespace Progress
{
    public class DEUpdateTheme : DEAction
    {
        [SerializeField] private DEThemeId newTheme;
        public DEActionId ActionId => Actions.DEActionId.UpdateTheme;

        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            ControlPanelController.Instance.SetTheme(newTheme);
            yield return new WaitForEndOfFrame();
        }
    }
}
