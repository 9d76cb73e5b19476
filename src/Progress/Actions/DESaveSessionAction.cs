/*
 * Action that writes the session through the session controller and ends with yield break, so it
 * finishes in the same step.
 */
using Program;

namespace Progress.Actions
{
    public class DESaveSessionAction : DEAction
    {
        public DEActionId ActionId => DEActionId.SaveSession;
        public bool IsDebugIgnorable => true;
        
        public System.Collections.IEnumerator Execute()
        {
            SessionController.Instance.WriteSession();
            yield break;
        }
    }
}
