/*
 * Timeline clip that sends a chronolog event asking for the configured user's journal tab to be
 * highlighted. The asset copies the user into a new behaviour per playable. The behaviour sends
 * the event on every play callback, so a clip that plays again sends it again.
 */
using Event.Chronolog;
using Program.Chronolog;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Chronolog
{
    public class SelectJournalTabAsset : PlayableAsset
    {
        [SerializeField]
        private ChronologUser userToSelect;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<SelectJournalTabBehavior>.Create(graph);

            var behaviour = playable.GetBehaviour();

            behaviour.UserToSelect = userToSelect;

            return playable;
        }
    }


    public class SelectJournalTabBehavior : PlayableBehaviour
    {
        public ChronologUser UserToSelect;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            base.OnBehaviourPlay(playable, info);
            DEChronologEvent.Sender.SendHighlightJournalTabEvent(UserToSelect);
        }
    }
}
