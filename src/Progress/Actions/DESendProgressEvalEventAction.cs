/*
 * Sends a progress evaluation event through the OS event sender and finishes on the next step
 * without waiting for a result.
 */
namespace Progress.Actions
{
    public class DESendProgressEvalEventAction : DEAction
    {
        public DEActionId ActionId => DEActionId.SendProgressEval;
        
        public bool IsDebugIgnorable => false;

        public System.Collections.IEnumerator Execute()
        {
            Event.DEOSEvent.Sender.SendProgressEvaluationEvent();
            yield return null;
        }
    }
}
