/*
 * Exposes one shared terminal event observer, created on the first read of Instance.
 */
namespace Event {
    public class DETerminalObserver : IDEObserver<DETerminalEvent> {
        public static DETerminalObserver Instance => instance ?? (instance = new DETerminalObserver());
        private static DETerminalObserver instance;
    }
}
