/*
 * Exposes one shared Tower event observer, created on the first read of Instance.
 */
namespace Event {
    public class DETowerObserver : IDEObserver<Tower.DETowerEvent> {
        public static DETowerObserver Instance => instance ?? (instance = new DETowerObserver());
        static DETowerObserver instance;
    }
}
