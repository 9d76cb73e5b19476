/*
 * Shares one observer for NextRooms cutscene events, created on the first read of Instance and
 * then reused.
 */
namespace Event {
    public class DENextRoomCutsceneObserver : IDEObserver<NextRooms.DENextRoomCutsceneEvent> {
        public static DENextRoomCutsceneObserver Instance =>instance ?? (instance = new DENextRoomCutsceneObserver());
        private static DENextRoomCutsceneObserver instance;
    }
}
