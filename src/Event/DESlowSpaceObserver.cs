/*
 * Shares one observer for MiniGames slow space events, created on the first read of Instance.
 */
namespace Event {
    public class DESlowSpaceObserver : IDEObserver<MiniGames.DESlowSpaceEvent> {
        public static DESlowSpaceObserver Instance => instance ?? (instance = new DESlowSpaceObserver());
        private static DESlowSpaceObserver instance;
    }
}
