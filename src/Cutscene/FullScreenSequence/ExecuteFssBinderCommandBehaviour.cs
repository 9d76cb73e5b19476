/*
 * On clip start, passes the configured command name to
 * FullScreenSequenceManager.ExecuteBinderCommand, unless the clip has been disabled.
 */
using OS.FullScreenSequence.Main;
using UnityEngine.Playables;

namespace Cutscene.FullScreenSequence
{
    public class ExecuteFssBinderCommandBehaviour : PlayableBehaviour {
        public string CommandName;
        public bool IsCommandEnabled;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            if (IsCommandEnabled) FullScreenSequenceManager.ExecuteBinderCommand(CommandName);
        }
    }
}
