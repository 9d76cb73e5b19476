/*
 * Exposes one shared file explorer observer, created lazily when Instance is first read.
 */
namespace Event {
    public class DEFileExplorerObserver : IDEObserver<DEFileExplorerEvent>{
        public static DEFileExplorerObserver Instance => instance ?? (instance = new DEFileExplorerObserver());
        private static DEFileExplorerObserver instance;
    }
}
