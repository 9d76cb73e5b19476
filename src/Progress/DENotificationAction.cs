/*
 * Turns the configured notification type into a notification event. Info and Warning both send the
 * title and message through the warning sender, ConfirmAction sends nothing, and any other value
 * throws. In every case that does not throw, the coroutine then waits for the end of the frame.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Progress {
    [Serializable]
    public class DENotificationAction : DEAction {
        [SerializeField] private Event.DENotificationEventType notificationType;
        [SerializeField] private Color notificationColor = Color.white;
        [SerializeField] private string notificationTitle;
        [TextArea(3, 10)] [SerializeField] private string notificationMessage;
        [SerializeField] private Sprite notificationIcon;

        public Actions.DEActionId ActionId => Actions.DEActionId.ShowNotification;

        public bool IsDebugIgnorable => true;

        public IEnumerator Execute() {
            switch (notificationType) {
                case Event.DENotificationEventType.Info:
                case Event.DENotificationEventType.Warning:
                    Event.DENotificationEvent.Sender.SendWarning(notificationTitle, notificationMessage);
                    break;
                case Event.DENotificationEventType.ConfirmAction:
                    break;
                default:
                    // Reached only for enum values outside the three handled cases.
                    throw new ArgumentOutOfRangeException();
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
