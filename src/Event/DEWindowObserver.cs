/*
 * Exposes one shared window event observer, created on the first read of Instance.
 */
namespace Event {
    public class DEWindowObserver : IDEObserver<DEWindowEvent> {
        public static DEWindowObserver Instance => instance ?? (instance = new DEWindowObserver());
        static DEWindowObserver instance;
    }
}
