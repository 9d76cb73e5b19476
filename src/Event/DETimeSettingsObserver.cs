/*
 * Exposes one shared time settings observer, created lazily the first time Instance is read.
 */
namespace Event {
    public class DETimeSettingsObserver : IDEObserver<DETimeSettingsEvent> {
        public static DETimeSettingsObserver Instance => instance ?? (instance = new DETimeSettingsObserver());
        private static DETimeSettingsObserver instance;
    }
}
