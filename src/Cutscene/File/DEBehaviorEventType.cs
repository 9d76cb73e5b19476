/*
 * Three behavior event kinds: OS, notification and system notification events.
 */
namespace Cutscene.File
{
    public enum DEBehaviorEventType
    {
        OSEvent,
        NotificationEvent,
        SystemNotificationEvent,
    }
}
