/*
 * Timeline clip asset for notifications. It creates a SendDEEventBehavior playable and copies
 * every notification setting onto it. One flag decides whether the clip sends a system
 * notification or a regular warning or notification. The OS-event field is never set here, so it
 * keeps its default.
 */
namespace Cutscene.File
{
    using Event;
    using UnityEngine;
    using UnityEngine.Playables;
    using System;

    [Serializable]
    public class SendDENotificationEventAsset : PlayableAsset
    {
        [SerializeField] bool isSystemNotification;
        [SerializeField] DENotificationEventType notificationEventType;
        [SerializeField] DESystemNotificationType systemNotificationType;
        [SerializeField] string notificationTitleStringID;
        [SerializeField] string notificationBodyStringID;
        /// <summary>
        /// New clips spawn their notification centered unless the Inspector changes this.
        /// </summary>
        [SerializeField] Windows.WindowSpawningType notificationSpawningType = Windows.WindowSpawningType.Centered;
        [SerializeField] Vector2 notificationSpawningOffset;
        [SerializeField] bool isSingleInstance;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<SendDEEventBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();
            // Example: with isSystemNotification true, the behaviour takes the system branch and
            // uses only systemNotificationType and the body ID, even though all other fields are
            // still copied.
            behaviour.EventType = isSystemNotification ? DEBehaviorEventType.SystemNotificationEvent : DEBehaviorEventType.NotificationEvent;
            behaviour.NotificationEventType = notificationEventType;
            behaviour.SystemNotificationType = systemNotificationType;
            behaviour.NotificationTitleStringID = notificationTitleStringID;
            behaviour.NotificationBodyStringID = notificationBodyStringID;
            behaviour.NotificationSpawningType = notificationSpawningType;
            behaviour.NotificationSpawningOffset = notificationSpawningOffset;
            behaviour.isSingleInstance = isSingleInstance;
            return playable;
        }
    }
}
