/*
 * Carries terminal notifications through the DETerminalObserver instance, in two groups: output
 * requests that ask for printing, a countdown, loading text or clearing, and reports about
 * commands that were sent or interpreted. All go through one private constructor whose optional
 * parameters fill unused fields with empty strings, zeros, false or the Unknown command type.
 * ShouldRegainUserControl defaults to true, so every command notification leaves it true.
 */
namespace Event
{
    public class DETerminalEvent : DEEvent
    {
        public DETerminalEventType EventType;
        public string Output;
        public bool PrintsEmptyNewLine;
        public float Duration;
        public float LoadingInterval;
        public string SuccessMessage;
        public bool IsTextAnimated;
        public bool ShouldRegainUserControl;
        public bool ClearOutput;
        public SODefinitions.TerminalSO.TerminalCommandType CommandType;
        public string CommandArgument;
        
        /// <summary>
        /// Senders pass arguments positionally, so they must follow this parameter order: output,
        /// newline flag, duration, interval, success message, animation flag, regain control; the
        /// assignment order inside does not matter.
        /// </summary>
        private DETerminalEvent(DETerminalEventType eventType, string output = "", bool printsEmptyNewLine = false, float duration = 0f, float loadingInterval = 0f, string successMessage = "", bool isTextAnimated = false, bool shouldRegainUserControl = true, bool clearOutput = false, SODefinitions.TerminalSO.TerminalCommandType commandType = SODefinitions.TerminalSO.TerminalCommandType.Unknown, string commandArgument = "")
        {
            Output = output;
            ShouldRegainUserControl = shouldRegainUserControl;
            LoadingInterval = loadingInterval;
            PrintsEmptyNewLine = printsEmptyNewLine;
            IsTextAnimated = isTextAnimated;
            Duration = duration;
            SuccessMessage = successMessage;
            EventType = eventType;
            ClearOutput = clearOutput;
            CommandType = commandType;
            CommandArgument = commandArgument;
        }
        
        //Sender object class - use this class to notify all subscribers about a new received signal.
        //To use, call DETerminalEvent.Sender.NotifyNameOfSignalReceived
        public static class Sender
        {
            public static void PrintOutputEvent(string output, bool withNewLine, bool shouldRegainUserControl)
            {
                // withNewLine lands in PrintsEmptyNewLine; duration and interval are zero, the
                // success message is empty and IsTextAnimated is false, as it is for every shown
                // sender.
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.PrintOutput, output, withNewLine, 0f, 0f, "", false, shouldRegainUserControl));
            }
            
            public static void PrintCountdownOutputEvent(string output, bool withNewLine, float outputDuration, string successMessage, bool shouldRegainUserControl)
            {
                // The countdown stores outputDuration in Duration and leaves LoadingInterval at
                // zero.
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.PrintCountdownOutput, output, withNewLine, outputDuration, 0f, successMessage, false, shouldRegainUserControl));
            }
            
            public static void PrintLoadingOutputEvent(string output, bool withNewLine, float duration, float interval, string successMessage, bool shouldRegainUserControl)
            {
                // Duration and interval are stored unchecked, so a zero or negative interval
                // reaches subscribers unchanged.
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.PrintLoadingOutput, output, withNewLine, duration,interval, successMessage,false, shouldRegainUserControl));
            }

            public static void ClearOutputEvent(bool shouldRegainUserControl)
            {
                // Only the event type marks this as a clear request; the ClearOutput field is left
                // false here.
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.ClearOutput, "", false, 0f, 0f, "", false, shouldRegainUserControl));
            }

            public static void NotifyDidSendCommand(SODefinitions.TerminalSO.TerminalCommandType commandType, string commandArgument = "")
            {
                // Named arguments skip the output parameters, so Output and SuccessMessage are
                // empty and the argument defaults to an empty string.
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.DidSendCommand, commandType: commandType, commandArgument:commandArgument));
            }
            
            public static void NotifyDidUnlockCommands()
            {
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.DEPRECATED_DidUnlockNewCommands));
            }
            
            /// <summary>
            /// The parameter id goes into CommandArgument, the same field NotifyDidSendCommand
            /// uses, so subscribers tell the two apart only by EventType.
            /// </summary>
            public static void SendInterpretedValidCommand(SODefinitions.TerminalSO.TerminalCommandType commandType, string parameterId)
            {
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.InterpretedValidCommand, commandType: commandType, commandArgument: parameterId));
            }
            
            public static void SendDidSelectUninstallHalibutModule()
            {
                DETerminalObserver.Instance.SendMessage(new DETerminalEvent(DETerminalEventType.DidSelectUninstallHalibutModule));
            }
        }
        
    }
}
