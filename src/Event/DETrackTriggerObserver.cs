/*
 * Exposes one shared track trigger observer, created lazily the first time Instance is read.
 */
namespace Event {
    public class DETrackTriggerObserver : IDEObserver<DETrackTriggerEvent> {
        public static DETrackTriggerObserver Instance => instance ?? (instance = new DETrackTriggerObserver());
        private static DETrackTriggerObserver instance;
    }
}
