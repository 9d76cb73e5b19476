/*
 * Timeline clip asset that, when the graph is built, creates an ExecuteFssBinderCommandBehaviour
 * and copies the inspector-set command name and enabled flag into it, so the behaviour can fire
 * that command when the clip starts.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.FullScreenSequence
{
    public class ExecuteFssBinderCommandAsset : PlayableAsset {
        [SerializeField] private string commandName;
        [SerializeField] private bool isCommandEnabled = true;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<ExecuteFssBinderCommandBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.CommandName = commandName;
            behaviour.IsCommandEnabled = isCommandEnabled;
            
            return playable;
        }
    }
}
