/*
 * Exposes one shared color lens observer, created lazily the first time Instance is read.
 */
namespace Event {
    public class DEColorLensObserver : IDEObserver<DEColorLensEvent> {
        public static DEColorLensObserver Instance => instance ?? (instance = new DEColorLensObserver());
        private static DEColorLensObserver instance;
    }
}
