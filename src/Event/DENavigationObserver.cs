/*
 * Exposes one shared navigation observer, created on the first read of Instance.
 */
namespace Event {
    public class DENavigationObserver : IDEObserver<DENavigationEvent> {
        public static DENavigationObserver Instance => instance ?? (instance = new DENavigationObserver());
        private static DENavigationObserver instance;
    }
}
