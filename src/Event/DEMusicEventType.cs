/*
 * Music event kinds for a new, paused, resumed or stopped track.
 */
namespace Event
{
    public enum DEMusicEventType
    {
        NewTrack,
        PausedTrack,
        ResumedTrack,
        StoppedTrack,
    }
}
