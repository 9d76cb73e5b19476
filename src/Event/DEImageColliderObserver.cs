/*
 * Exposes one shared image collider observer, created on the first read of Instance.
 */
namespace Event {
    public class DEImageColliderObserver : IDEObserver<DEImageColliderEvent> {
        public static DEImageColliderObserver Instance => instance ?? (instance = new DEImageColliderObserver());
        private static DEImageColliderObserver instance;
    }
}
