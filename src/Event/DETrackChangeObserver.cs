/*
 * Exposes one shared track change observer, created lazily the first time Instance is read.
 */
namespace Event {
    public class DETrackChangeObserver : IDEObserver<DETrackChangeEvent> {
        public static DETrackChangeObserver Instance => instance ?? (instance = new DETrackChangeObserver());
        private static DETrackChangeObserver instance;
    }
}
