/*
 * Exposes one shared image viewer observer, created on the first read of Instance.
 */
namespace Event {
    public class DEImageViewerObserver : IDEObserver<DEImageViewerEvent> {
        public static DEImageViewerObserver Instance => instance ?? (instance = new DEImageViewerObserver());
        private static DEImageViewerObserver instance;
    }
}
