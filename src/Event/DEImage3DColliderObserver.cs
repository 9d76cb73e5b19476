/*
 * Shares one observer for 3D image collider events, created lazily when Instance is first read.
 */
namespace Event {
    public class DEImage3DColliderObserver : IDEObserver<DEImage3DColliderEvent> {
        public static DEImage3DColliderObserver Instance => instance ?? (instance = new DEImage3DColliderObserver());
        private static DEImage3DColliderObserver instance;
    }
}
