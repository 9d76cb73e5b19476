/*
 * Exposes a shared static array of three string identifiers, in a fixed order.
 */
namespace Localization.Alerts
{
    public class AlertStringId
    {
        public static readonly string[] Dialogues =
        {
            "HalibutHanoiCrashAlertTitle",
            "HalibutHanoiCrashAlertBody",
            "HalibutHanoiCrashFinalAlertBody"
        };
    }
}
