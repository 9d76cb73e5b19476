/*
 * Publishes date and time setting changes through the DETimeSettingsObserver instance, carrying
 * the target DateTime and whether, and how fast, the change is animated.
 */
namespace Event
{
    public class DETimeSettingsEvent : DEEvent
    {
        public const float DefaultAnimationSpeed = 1f;
        
        public DETimeSettingsType EventType;
        public System.DateTime dateTime;
        public bool animated;
        public float animationSpeed;

        public DETimeSettingsEvent(DETimeSettingsType eventType, System.DateTime dateTime, bool animated = false, float animationSpeed = DefaultAnimationSpeed)
        {
            EventType = eventType;
            this.dateTime = dateTime;
            this.animated = animated;
            this.animationSpeed = animationSpeed;
        }

        public static class Sender
        {
            /// <summary>
            /// The date defaults to new DateTime(), which equals DateTime.MinValue, the same value
            /// SendRestoreDefaultDateTimeEvent sends; event types that need a real date must pass
            /// one, and the speed defaults to 1.
            /// </summary>
            public static void SendTimeSettingsEvent(DETimeSettingsType eventType, System.DateTime dateTime = new System.DateTime(), bool animated = false, float animationSpeed = DefaultAnimationSpeed)
            {
                DETimeSettingsObserver.Instance.SendMessage(new DETimeSettingsEvent(eventType, dateTime, animated, animationSpeed));
            }
            
            public static void SendRestoreDefaultDateTimeEvent()
            {
                DETimeSettingsObserver.Instance.SendMessage(new DETimeSettingsEvent(DETimeSettingsType.RestoreDefaultDateTime, System.DateTime.MinValue));
            }
        }
    }
}
