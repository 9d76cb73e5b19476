/*
 * Exposes one shared NextRooms roomie observer, created lazily through Instance.
 */
namespace Event {
    public class DERoomieObserver : IDEObserver<NextRooms.DERoomieEvent> {
        public static DERoomieObserver Instance => instance ?? (instance = new DERoomieObserver());
        private static DERoomieObserver instance;
    }
}
