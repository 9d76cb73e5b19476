/*
 * Publishes Sketchy notifications through the DESketchyObserver instance: completion of puzzles
 * tied to a file path, dirty window setup and updates, and mannequin updates. Only the dirty
 * window update fills ImageRawData and TextureDimensions; for every other sender these stay at
 * their defaults, an unallocated NativeArray and a zero size.
 */
namespace Event
{
    public class DESketchyEvent : DEEvent
    {
        public DESketchyEventType EventType;
        public string Filepath;
        /// <summary>
        /// Holds the NativeArray struct, which shares the sender's native buffer instead of copying
        /// the bytes; nothing here disposes it, so the allocator keeps ownership and must keep it
        /// alive while subscribers read it.
        /// </summary>
        public Unity.Collections.NativeArray<byte> ImageRawData;
        public UnityEngine.Vector2Int TextureDimensions;

        /// <summary>
        /// The optional parameters let type-only events such as MannequinUpdate leave the file path
        /// null as well.
        /// </summary>
        public DESketchyEvent(DESketchyEventType eventType, string filepath = default, Unity.Collections.NativeArray<byte> imageRawData = default, UnityEngine.Vector2Int textureDimensions = default)
        {
            EventType = eventType;
            Filepath = filepath;
            ImageRawData = imageRawData;
            TextureDimensions = textureDimensions;
        }

        //Sender object class - use this class to notify all subscribers about a new received signal.
        //To use, call DESketchyEvent.Sender.NotifyNameOfSignalReceived
        public static class Sender
        {
            public static void SendFinishBrokenCircuits(string filepath)
            {
                // Sends the generic Complete type rather than a broken-circuits-specific one, so
                // subscribers cannot tell it apart from other Complete events by type alone.
                DESketchyObserver.Instance.SendMessage(new DESketchyEvent(DESketchyEventType.Complete, filepath));
            }

            public static void SendFinishPicross(string filepath)
            {
                DESketchyObserver.Instance.SendMessage(new DESketchyEvent(DESketchyEventType.FinishPicross, filepath));
            }
            
            public static void SendDirtyWindowUpdate(string filepath, Unity.Collections.NativeArray<byte> imageRawData, UnityEngine.Vector2Int textureDimensions)
            {
                DESketchyObserver.Instance.SendMessage(new DESketchyEvent(DESketchyEventType.DirtyWindowUpdate, filepath, imageRawData, textureDimensions));
            }
            
            public static void SendFinishDirtyWindowSetup(string filepath)
            {
                DESketchyObserver.Instance.SendMessage(new DESketchyEvent(DESketchyEventType.FinishDirtyWindowSetup, filepath));
            }
            
            public static void SendMannequinUpdate()
            {
                DESketchyObserver.Instance.SendMessage(new DESketchyEvent(DESketchyEventType.MannequinUpdate));
            }
        }
    }
}
