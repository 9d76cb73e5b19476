/*
 * Shares one observer for FullScreenSequence cutscene events, created on first access to Instance
 * and then reused.
 */
namespace Event {
    public class DEFFSCutsceneObserver : IDEObserver<FullScreenSequence.DEFFSCutsceneEvent> {
        public static DEFFSCutsceneObserver Instance => instance ?? (instance = new DEFFSCutsceneObserver());
        private static DEFFSCutsceneObserver instance;
    }
}
