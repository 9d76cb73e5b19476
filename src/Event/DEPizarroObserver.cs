/*
 * Exposes one shared Pizarro event observer, created on the first read of Instance.
 */
namespace Event {
    public class DEPizarroObserver : IDEObserver<DEPizarroEvent> {
        public static DEPizarroObserver Instance => instance ?? (instance = new DEPizarroObserver());
        private static DEPizarroObserver instance;
    }
}
