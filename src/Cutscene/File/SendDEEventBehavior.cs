/*
 * Sends one desktop event when its clip starts, choosing among the event kinds by the fields an
 * asset copied in when it built the playable. The OS-event and notification assets in this folder
 * fill different subsets of these fields and leave the rest at their defaults, so only the fields
 * matching EventType are read. Each send goes through the static Sender of the matching event
 * class.
 */
namespace Cutscene.File
{
    using Event;
    using System;
    using UnityEngine;
    using UnityEngine.Playables;

    public class SendDEEventBehavior : PlayableBehaviour
    {
        public DENotificationEventType NotificationEventType;
        public DESystemNotificationType SystemNotificationType;
        public DEOSEventType OSEventType;
        public DEBehaviorEventType EventType;
        public string NotificationTitleStringID;
        public string NotificationBodyStringID;
        public Windows.WindowSpawningType NotificationSpawningType;
        public Vector2 NotificationSpawningOffset;
        public bool isSingleInstance;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // EventType picks the event family. An unlisted value throws, so any new family needs
            // a case here.
            switch (EventType) {
                case DEBehaviorEventType.OSEvent:
                    // An OS event type not listed here falls through and sends nothing. Unlike the
                    // other branches, it does not throw.
                    switch (OSEventType) {
                        case DEOSEventType.StartCountDown:
                            DEOSEvent.Sender.SendStartCountdown();
                            break;
                        case DEOSEventType.CutsceneCompleted:
                            DEOSEvent.Sender.SendCutsceneCompleted();
                            break;
                    }

                    break;
                case DEBehaviorEventType.NotificationEvent:
                    switch (NotificationEventType) {
                        case DENotificationEventType.Warning:
                        // Warning and Notification both go through SendWarning with the same
                        // title, body, spawn placement and single-instance flag. Any other
                        // notification type throws.
                        case DENotificationEventType.Notification:
                            DENotificationEvent.Sender.SendWarning(
                                NotificationTitleStringID, 
                                NotificationBodyStringID, 
                                NotificationSpawningType, 
                                NotificationSpawningOffset,
                                isSingleInstance);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case DEBehaviorEventType.SystemNotificationEvent:
                    // System notifications use only the type and the body string ID. The title,
                    // spawning type, offset and single-instance flag are ignored on this path.
                    DESysNotificationEvent.Sender.SendSystemNotification(SystemNotificationType, NotificationBodyStringID);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
    }
}
