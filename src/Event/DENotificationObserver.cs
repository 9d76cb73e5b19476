/*
 * Exposes one shared notification observer, created on the first read of Instance.
 */
namespace Event {
    public class DENotificationObserver : IDEObserver<DENotificationEvent> {
        public static DENotificationObserver Instance => instance ?? (instance = new DENotificationObserver());
        private static DENotificationObserver instance;
    }
}
