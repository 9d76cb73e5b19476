/*
 * Shares one progress event observer, created lazily on the first read of Instance.
 */
using Event.Progress;

namespace Event {
    public class DEProgressObserver : IDEObserver<DEProgressEvent> {
        public static DEProgressObserver Instance => instance ?? (instance = new DEProgressObserver());
        private static DEProgressObserver instance;
    }
}
