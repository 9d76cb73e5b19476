/*
 * Reports a file explorer load by carrying the controller and the file path, and Sender builds the
 * event and posts it to the shared file explorer observer.
 */
using Windows;

namespace Event {
    public class DEFileExplorerEvent : DEEvent {
        public FileExplorerController FileExplorerInstance {get;}
        public string Filepath {get;}

        /// <summary>
        /// Private, so new events come only through Sender.
        /// </summary>
        private DEFileExplorerEvent(FileExplorerController fileExplorerInstance, string filepath) {
            FileExplorerInstance = fileExplorerInstance;
            Filepath = filepath;
        }

        public static class Sender {
            public static void SendFileExplorerLoadedEvent(FileExplorerController fileExplorerInstance, string filepath) {
                DEFileExplorerObserver.Instance.SendMessage(new DEFileExplorerEvent(fileExplorerInstance, filepath));
            }
        }
    }
}
