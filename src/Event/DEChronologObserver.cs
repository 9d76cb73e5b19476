/*
 * Exposes one shared chronolog event observer, created on the first read of Instance and then
 * reused.
 */
namespace Event {
    public class DEChronologObserver : IDEObserver<Chronolog.DEChronologEvent> {
        public static DEChronologObserver Instance => instance ?? (instance = new DEChronologObserver());
        private static DEChronologObserver instance;
    }
}
