
/*
 * Shares one lazily created observer for cutscene events through Instance, reused after the first
 * read.
 */
namespace Event {
    public class DECutsceneObserver : IDEObserver<DECutsceneEvent> {
        public static DECutsceneObserver Instance => instance ?? (instance = new DECutsceneObserver());
        private static DECutsceneObserver instance;
    }
}
