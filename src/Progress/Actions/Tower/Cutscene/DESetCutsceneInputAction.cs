/*
 * Sets cutscene input on the input controller from a serialized flag, then completes after one
 * frame.
 */
using DEInput;
using UnityEngine;

namespace Progress.Actions.Tower.Cutscene
{
    /// <summary>
    /// Toggle the input during a cutscene
    /// </summary>
    public class DESetCutsceneInputAction : DEAction
    {
        public DEActionId ActionId => DEActionId.SetCutsceneInput;
        public bool IsDebugIgnorable => true;

        [SerializeField] private bool isInputEnabled;

        public System.Collections.IEnumerator Execute()
        {
            // The flag is passed inverted: isInputEnabled true sends false.
            InputController.Instance.SetCutsceneInput(!isInputEnabled);
            yield return null;
        }
    }
}
