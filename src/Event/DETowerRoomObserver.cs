/*
 * Exposes one shared Tower room observer, created on the first read of Instance.
 */
namespace Event {
    public class DETowerRoomObserver : IDEObserver<Tower.DETowerRoomEvent> {
        public static DETowerRoomObserver Instance => instance ?? (instance = new DETowerRoomObserver());
        static DETowerRoomObserver instance;
    }
}
