/*
 * An immutable system-notification message sent to DESystemNotificationObserver.Instance, either
 * to show a notification or to dismiss a persistent one. The constructor is private, so events
 * come only from Sender. Each event gets a NotificationId computed from its type, description id
 * and arguments. SendPersistentSystemNotificationEvent returns that id, and a caller can later
 * pass it to SendDismissPersistentSystemNotificationEvent, which carries it in
 * DismissalNotificationId.
 */
using System;
using System.Collections.Generic;

namespace Event
{
    public class DESysNotificationEvent : DEAsyncEvent
    {
        public readonly DESystemNotificationEventType EventType;
        public readonly DESystemNotificationType NotificationType;
        public readonly string NotificationDescriptionStringId;
        public readonly IList<object> AlertDescriptionArguments;
        public readonly bool IsPersistent;
        public readonly bool IsAudioMuted;

        /// <summary>
        /// Holds the target id on dismissal events only. Every send event stores an empty string
        /// here.
        /// </summary>
        public readonly string DismissalNotificationId;
        public readonly string NotificationId;
        public readonly Action OnClickAction;


        private DESysNotificationEvent(DESystemNotificationEventType eventType,
            DESystemNotificationType notificationType,
            string notificationDescriptionStringId,
            IList<object> alertDescriptionArguments, bool isPersistent, string dismissalNotificationId, bool isAudioMuted = false, Action onClickAction = null)
        {
            EventType = eventType;
            NotificationDescriptionStringId = notificationDescriptionStringId;
            AlertDescriptionArguments = alertDescriptionArguments;
            IsPersistent = isPersistent;
            DismissalNotificationId = dismissalNotificationId;
            OnClickAction = onClickAction;
            NotificationType = notificationType;
            // Must run after NotificationType, the description id and the arguments are assigned,
            // because CalculateSysNotificationId reads all three. IsAudioMuted, set afterwards,
            // plays no part in the id.
            NotificationId = CalculateSysNotificationId();
            IsAudioMuted = isAudioMuted;
        }

        /// <summary>
        /// Joins the arguments with commas, appends the result to the description id and hashes
        /// that text. For example, type Default, id "X" and args [1, 2] hash "X1,2" and give
        /// "Default~" followed by the hash. The same type, text id and argument text always produce
        /// the same id.
        /// </summary>
        private string CalculateSysNotificationId()
        {
            var argsString = AlertDescriptionArguments is not null
                ? String.Join(",", AlertDescriptionArguments)
                : "";
            var hash = (NotificationDescriptionStringId + argsString).GetHashCode();
            return $"{NotificationType}{"~"}{hash}";
        }

        public static class Sender
        { 
            public static void SendSystemNotification(DESystemNotificationType notificationType, string notificationTextId, bool isPersistent = false, Action onClickAction = null)
            {
                // Sends a non-persistent-by-default event with no description arguments and audio
                // not muted.
                DESystemNotificationObserver.Instance.SendMessage(new DESysNotificationEvent(DESystemNotificationEventType.SendNotification, notificationType, notificationTextId, null, isPersistent, "", false, onClickAction));
            }
    
            public static void SendSystemNotificationWithDescriptionPlaceholderArgs(DESystemNotificationType notificationType, string notificationTextId, IList<object> descriptionArgs, bool isAudioMuted = false, Action onClickAction = null)
            {
                DESystemNotificationObserver.Instance.SendMessage(new DESysNotificationEvent(DESystemNotificationEventType.SendNotification, notificationType, notificationTextId, descriptionArgs, false, "", isAudioMuted, onClickAction));
            }

            /// <summary>
            /// Builds the event first so it can return the computed NotificationId after sending.
            /// The caller keeps this id for a later dismissal.
            /// </summary>
            public static string SendPersistentSystemNotificationEvent(DESystemNotificationType notificationType,  string notificationTextId,  Action onClickAction = null)
            {
                var notificationEvent = new DESysNotificationEvent(DESystemNotificationEventType.SendNotification, notificationType, notificationTextId, null, true, "", false, onClickAction);
                DESystemNotificationObserver.Instance.SendMessage(notificationEvent);
                return notificationEvent.NotificationId;
            }

            public static void SendDismissPersistentSystemNotificationEvent(string notificationId)
            {
                // A dismissal event has the Default type and a null description id. Its own
                // NotificationId is still computed, but the id to remove travels in
                // DismissalNotificationId.
                DESystemNotificationObserver.Instance.SendMessage(new DESysNotificationEvent(DESystemNotificationEventType.DismissPersistentNotification, DESystemNotificationType.Default, null, null, false, notificationId));
            }
        }
    }
}
