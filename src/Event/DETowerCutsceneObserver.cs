/*
 * Shares one observer for Tower cutscene events, created lazily on the first read of Instance.
 */
namespace Event {
    public class DETowerCutsceneObserver : IDEObserver<Tower.DETowerCutsceneEvent> {
        public static DETowerCutsceneObserver Instance => instance ?? (instance = new DETowerCutsceneObserver());
        private static DETowerCutsceneObserver instance;
    }
}
