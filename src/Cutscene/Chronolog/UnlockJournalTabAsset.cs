/*
 * Timeline clip that sends a chronolog event to unlock the configured user's journal tab. The
 * asset copies the user into a new behaviour per playable. The behaviour sends the unlock event on
 * every play callback, so a clip that plays again sends it again.
 */
using Event.Chronolog;
using Program.Chronolog;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Chronolog
{
    public class UnlockJournalTabAsset : PlayableAsset
    {
        [SerializeField]
        private ChronologUser userToUnlock;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<UnlockJournalTabBehavior>.Create(graph);

            var behaviour = playable.GetBehaviour();

            behaviour.UserToUnlock = userToUnlock;

            return playable;
        }
    }


    public class UnlockJournalTabBehavior : PlayableBehaviour
    {
        public ChronologUser UserToUnlock;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            base.OnBehaviourPlay(playable, info);
            DEChronologEvent.Sender.SendUnlockJournalTabEvent(UserToUnlock);
        }
    }
}
