/*
 * Shares one system notification observer, built on IDEAsyncObserver rather than IDEObserver,
 * created lazily through Instance.
 */
namespace Event {
    public class DESystemNotificationObserver : IDEAsyncObserver<DESysNotificationEvent> {
        public static DESystemNotificationObserver Instance => instance ?? (instance = new DESystemNotificationObserver());
        private static DESystemNotificationObserver instance;
    }
}
