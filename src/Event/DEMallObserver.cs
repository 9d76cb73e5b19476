/*
 * Shares one observer for NextRooms mall events, created lazily through Instance.
 */
namespace Event {
    public class DEMallObserver : IDEObserver<NextRooms.DEMallEvent> {
        public static DEMallObserver Instance => instance ?? (instance = new DEMallObserver());
        private static DEMallObserver instance;
    }
}
