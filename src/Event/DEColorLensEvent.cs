/*
 * Describes a color lens change as an event type plus a filter, both settable only inside the
 * class, and its nested Sender posts filter updates to the shared color lens observer.
 */
using Program;
using Windows;

namespace Event {
    public class DEColorLensEvent : DEEvent {
        public ColorLensEventType ColorLensEventType { get; private set; }
        public ColorLensFilter FilterColor { get; private set; }
        
        public DEColorLensEvent(ColorLensEventType colorLensEventType, ColorLensFilter filterColor) {
            ColorLensEventType = colorLensEventType;
            FilterColor = filterColor;
        }

        public static class Sender {
            /// <summary>
            /// Always tags the event UpdatedFilter, whatever filter is passed.
            /// </summary>
            public static void SendFilterUpdate(ColorLensFilter filterColor) {
                DEColorLensObserver.Instance.SendMessage(new DEColorLensEvent(ColorLensEventType.UpdatedFilter, filterColor));
            }
        }
    }
}
