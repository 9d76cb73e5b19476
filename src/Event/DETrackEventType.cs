/*
 * Track event kinds: a track trigger or a parameter trigger.
 */
namespace Event
{
    public enum DETrackEventType
    {
        TrackTrigger,
        ParameterTrigger,
    }
}
