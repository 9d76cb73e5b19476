/*
 * Timeline clip asset that copies the terminal event type and its print settings into a
 * SendTerminalCommandBehaviour.
 */
using Event;
using OS;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Cutscene.Terminal {
    public class SendTerminalCommandAsset : PlayableAsset {
        [SerializeField] private DETerminalEventType eventType;
        [SerializeField] private string output;
        [SerializeField] private bool printsEmptyNewLine;
        [SerializeField] private bool shouldRegainUserControl;
        /// <summary>
        /// FormerlySerializedAs lets values saved under the field name duration load into
        /// outputDuration, which is then passed on as the behaviour's duration.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("duration")]
        private float outputDuration;
        [SerializeField] private string successMessage;
        [SerializeField] private float loadingInterval;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<SendTerminalCommandBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.eventType = eventType;
            behaviour.output = output;
            behaviour.printsEmptyNewLine = printsEmptyNewLine;
            behaviour.shouldRegainUserControl = shouldRegainUserControl;
            behaviour.duration = outputDuration;
            behaviour.successMessage = successMessage;
            behaviour.loadingInterval = loadingInterval;
            // Worked out from the event type rather than set on its own, so it is true only for
            // ClearOutput.
            behaviour.clearOutput = eventType == DETerminalEventType.ClearOutput;

            return playable;
        }
    }
}
