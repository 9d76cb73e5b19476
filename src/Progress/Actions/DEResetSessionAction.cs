/*
 * Action that resets the session through the session controller, then yields once so the runner
 * resumes next frame.
 */
using Program;
using UnityEngine;

namespace Progress.Actions
{
    public class DEResetSessionAction : DEAction
    {
        public DEActionId ActionId => DEActionId.ResetSession;
        public bool IsDebugIgnorable => true;
        
        public System.Collections.IEnumerator Execute()
        {
            SessionController.Instance.ResetSession();
            yield return null;
        }
    }
}
