/*
 * Exposes one shared theme event observer, created on the first read of Instance.
 */
namespace Event {
    public class DEThemeObserver : IDEObserver<DEThemeEvent> {
        public static DEThemeObserver Instance => instance ?? (instance = new DEThemeObserver());
        private static DEThemeObserver instance;
    }
}
