/*
 * Shares one WebSurfer event observer, created lazily on the first read of Instance.
 */
namespace Event {
    public class DEWebSurferObserver : IDEObserver<WebSurfer.DEWebSurferEvent> {
        public static DEWebSurferObserver Instance => instance ?? (instance = new DEWebSurferObserver());
        static DEWebSurferObserver instance;
    }
}
