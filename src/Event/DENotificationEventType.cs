/*
 * Six notification kinds, from plain warnings and info to blocking and confirm prompts.
 */
namespace Event
{
    public enum DENotificationEventType
    {
        Warning,
        Info,
        BlockingWarning,
        BlockingInput,
        ConfirmAction,
        Notification,
    }
}
