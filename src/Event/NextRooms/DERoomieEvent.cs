/*
 * A message sent to DERoomieObserver.Instance when a RoomieNPCController comes into or leaves
 * range. It pairs the event type with that controller reference.
 */
using Program.NextRooms.Roomies;


namespace Event.NextRooms
{
    public class DERoomieEvent : DEEvent
    {
        public RommieEventType RommieEventType { get; private set; }
        public RoomieNPCController RommieRef { get; private set; }
        
        public DERoomieEvent(RommieEventType rommieEventType, RoomieNPCController rommieRef)
        {
            RommieRef = rommieRef;
            RommieEventType = rommieEventType;
        }

        public static class Sender
        {
            public static void SendProximityRommieEvent(RoomieNPCController rommieRef, bool inRange)
            {
                // The inRange flag picks the type: true gives InRommieRange and false gives
                // OutOfRommieRange, for the same controller.
                DERoomieObserver.Instance.SendMessage( inRange? new DERoomieEvent(RommieEventType.InRommieRange, rommieRef) : new DERoomieEvent(RommieEventType.OutOfRommieRange, rommieRef));
            }
        }
    }
}
