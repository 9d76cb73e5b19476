/*
 * Shares the single OS event observer, and every DEOSEvent.Sender helper posts through it.
 */
namespace Event {
    public class DEOSObserver : IDEObserver<DEOSEvent> {
        public static DEOSObserver Instance => instance ?? (instance = new DEOSObserver());
        private static DEOSObserver instance;
    }
}
