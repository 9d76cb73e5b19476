/*
 * System notification events: send one, or dismiss a persistent one.
 */
namespace Event
{
    public enum DESystemNotificationEventType
    {
        SendNotification,
        DismissPersistentNotification,
    }
}
