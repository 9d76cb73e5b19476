/*
 * On clip start, sends the terminal print event chosen by eventType through
 * DETerminalEvent.Sender, passing only the fields that event takes.
 */
using System;
using Event;
using OS;
using UnityEngine.Playables;

namespace Cutscene.Terminal {
    public class SendTerminalCommandBehaviour : PlayableBehaviour {
        public bool clearOutput;
        public float duration;
        public DETerminalEventType eventType;
        public float loadingInterval;
        public string output;
        public bool printsEmptyNewLine;
        public bool shouldRegainUserControl;
        public string successMessage;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            // PrintOutput ignores duration and loadingInterval, PrintLoadingOutput uses both, and
            // PrintCountdownOutput uses duration but not loadingInterval. ClearOutput,
            // PrintDaemonSysMetricSequence and DidSendCommand send nothing here, and any other
            // enum value throws ArgumentOutOfRangeException.
            switch (eventType) {
                case DETerminalEventType.PrintOutput:
                    DETerminalEvent.Sender.PrintOutputEvent(output, printsEmptyNewLine, shouldRegainUserControl);
                    break;
                case DETerminalEventType.PrintLoadingOutput:
                    DETerminalEvent.Sender.PrintLoadingOutputEvent(output, printsEmptyNewLine, duration, loadingInterval,
                        successMessage, shouldRegainUserControl);
                    break;
                case DETerminalEventType.PrintCountdownOutput:
                    DETerminalEvent.Sender.PrintCountdownOutputEvent(output, printsEmptyNewLine, duration,
                        successMessage, shouldRegainUserControl);
                    break;
                case DETerminalEventType.ClearOutput:
                    break;
                case DETerminalEventType.PrintDaemonSysMetricSequence:
                    break;
                case DETerminalEventType.DidSendCommand:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
