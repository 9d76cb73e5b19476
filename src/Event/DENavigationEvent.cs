/*
 * Pairs a navigation event type with the window it concerns, held in public fields that stay
 * writable after construction.
 */
using Program;
using Windows;

namespace Event {
    public class DENavigationEvent : DEEvent {
        public DENavigationEventType NavigationEventType;
        public INavigationWindow NavigationWindow;
 
        public DENavigationEvent(DENavigationEventType navigationEventType, INavigationWindow navigationWindow) {
            NavigationEventType = navigationEventType;
            NavigationWindow = navigationWindow;
        }
    }
}
