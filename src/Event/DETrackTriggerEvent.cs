namespace Event
{
    public class DETrackTriggerEvent : DEEvent
    {
        public DETrackEventType EventType;

        private DETrackTriggerEvent(DETrackEventType type)
        {
            EventType = type;
        }

        //Sender object class - use this class to notify all subscribers about a new received signal.
        //To use, call DETrackTriggerEvent.Sender.NotifyNameOfSignalReceived
        public static class Sender
        {
            public static void SendTrackTriggerEvent()
            {
                DETrackTriggerObserver.Instance.SendMessage(new DETrackTriggerEvent(DETrackEventType.TrackTrigger));
            }

            public static void SendParameterTriggerEvent()
            {
                DETrackTriggerObserver.Instance.SendMessage(new DETrackTriggerEvent(DETrackEventType.ParameterTrigger));
            }
        }
    }
}
