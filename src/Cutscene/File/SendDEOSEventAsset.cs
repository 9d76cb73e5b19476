/*
 * Timeline clip asset that configures a SendDEEventBehavior to send the selected OS event, such as
 * starting the countdown or marking the cutscene complete, when the clip starts playing.
 */
namespace Cutscene.File
{
    using Event;
    using UnityEngine.Playables;

    public class SendDEOSEventAsset : PlayableAsset
    {
        [UnityEngine.SerializeField]
        private DEOSEventType osEventType;

        public override Playable CreatePlayable(PlayableGraph graph, UnityEngine.GameObject owner)
        {
            var playable = ScriptPlayable<SendDEEventBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.EventType = DEBehaviorEventType.OSEvent;
            behaviour.OSEventType = osEventType;
            return playable;
        }
    }
}
