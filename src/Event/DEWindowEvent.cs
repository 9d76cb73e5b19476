/*
 * Describes window lifecycle notifications (open, minimize, restore from minimized, reload, and
 * Storyteller reloads and text display) and publishes them through the DEWindowObserver instance.
 * The public constructors cover events identified by type, file path or controller, and all chain
 * to one private constructor that sets every field. Only the Sender reaches that constructor
 * directly, to pass a software type or replacement text. Most members are get-only, but
 * StorytellerReplacementString and IsReplacementLocalized are public fields a subscriber can
 * overwrite.
 */
using Windows;

namespace Event
{
    public class DEWindowEvent : DEEvent
    {
        // Public accessors for event objects
        public DEWindowEventType WindowEventType { get; }
        /// <summary>
        /// Set only by the controller constructor and SendWindowOpenEvent; every other event leaves
        /// it null.
        /// </summary>
        public WindowController WindowController { get; }
        public string Filepath { get; }
        /// <summary>
        /// Each path in this class passes a zero vector, so events built here always carry a zero
        /// mouse position.
        /// </summary>
        public UnityEngine.Vector2 MousePosition { get; }
        /// <summary>
        /// Each path in this class passes an empty string here.
        /// </summary>
        public string GameObjectInstanceId { get; }
        public string StorytellerReplacementString;
        public bool IsReplacementLocalized;
        public Program.DESoftwareType SoftwareType { get; }
        
        public DEWindowEvent(DEWindowEventType windowEventType, string filepath) : this(windowEventType, null, default, filepath, "", "", false) { }
        
        public DEWindowEvent(DEWindowEventType windowEventType, WindowController controller, string filepath) : this(windowEventType, controller, default, filepath, "", "", false) { }
        
        /// <summary>
        /// Type-only events get a null file path, while the instance id and replacement string are
        /// empty strings, not null.
        /// </summary>
        public DEWindowEvent(DEWindowEventType windowEventType) : this(windowEventType, null, default(UnityEngine.Vector2), null, "", "", false) { }
        
        /// <summary>
        /// Callers that give no software type get Unknown; only SendWindowOpenEvent passes a real
        /// one.
        /// </summary>
        private DEWindowEvent(DEWindowEventType windowEventType, WindowController window, UnityEngine.Vector2 mousePosition, string filepath, string gameObjectInstanceId, string storytellerReplacementString, bool isReplacementLocalized, Program.DESoftwareType softwareType = Program.DESoftwareType.Unknown)
        {
            WindowEventType = windowEventType;
            WindowController = window;
            MousePosition = mousePosition;
            Filepath = filepath;
            GameObjectInstanceId = gameObjectInstanceId;
            StorytellerReplacementString = storytellerReplacementString;
            IsReplacementLocalized = isReplacementLocalized;
            SoftwareType = softwareType;
        }

        // Sender object class - use this class to notify all subscribers about a new received signal.
        // To use, call DEWindowEvent.Sender.NotifyNameOfSignalReceived
        public static class Sender
        {
            public static void SendWindowOpenEvent(WindowController windowController, string filepath, Program.DESoftwareType softwareType = Program.DESoftwareType.Unknown)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowOpen, windowController, UnityEngine.Vector2.zero, filepath, "", "", false, softwareType));
            }

            public static void SendWindowMinimizedEvent(string filepath)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowMinimized, filepath));
            }
            
            public static void SendWindowOpenedFromMinimized(string filepath)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowOpenFromMinimized, filepath));
            }

            public static void SendStorytellerReloadWithReplacementEvent(string filepath, string replacement)
            {
                // Both Storyteller reload senders use the same event type and differ only in
                // IsReplacementLocalized, so that flag is the only way for subscribers to tell
                // them apart.
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.StorytellerReloadWithReplacement, null, UnityEngine.Vector2.zero, filepath, "", replacement, false, Program.DESoftwareType.Unknown));
            }

            public static void SendWindowReloadEvent(string filepath)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowReload, filepath));
            }

            public static void SendStorytellerReloadWithLocalizedReplacementEvent(string filepath, string replacement)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.StorytellerReloadWithReplacement, null, UnityEngine.Vector2.zero, filepath, "", replacement, true, Program.DESoftwareType.Unknown));
            }

            public static void SendStorytellerStorytellerOnTextShowedEvent(string filepath)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.StorytellerOnTextShowed, filepath));
            }
        }
    }
}
