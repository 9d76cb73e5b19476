/*
 * Publishes music track changes through the DETrackChangeObserver instance: a new track, pause,
 * resume or stop, each tagged with a software type. All fields are readonly and the constructor is
 * private, so events are built only by the Sender methods and their fields cannot be reassigned by
 * a subscriber after dispatch.
 */
using OS.MusicManagement;
using Program;
using Audio;

namespace Event
{
    public class DETrackChangeEvent : DEEvent
    {
        public readonly DEMusicEventType EventType;
        public readonly string TrackName;
        public readonly int TrackDuration;
        public readonly DETrackId TrackId;
        public readonly MusicPlayerState PlayerState;
        public readonly DESoftwareType SoftwareType;

        private DETrackChangeEvent(DEMusicEventType type, DETrackId trackId, string trackName, int trackDuration, MusicPlayerState playerState, DESoftwareType softwareType)
        {
            TrackId = trackId;
            EventType = type;
            TrackName = trackName;
            TrackDuration = trackDuration;
            PlayerState = playerState;
            SoftwareType = softwareType;
        }

        //Sender object class - use this class to notify all subscribers about a new received signal.
        //To use, call DETrackChangeEvent.Sender.NotifyNameOfSignalReceived
        public static class Sender
        {
            /// <summary>
            /// Only the new-track event lets the caller choose the player state; it defaults to
            /// Playing, so a track can also be announced in another state.
            /// </summary>
            public static void SendPlayTrackEvent(DETrackId trackId, string trackName, int trackDuration, DESoftwareType softwareType, MusicPlayerState initialState = MusicPlayerState.Playing)
            {
                DETrackChangeObserver.Instance.SendMessage(new DETrackChangeEvent(DEMusicEventType.NewTrack, trackId, trackName, trackDuration, initialState, softwareType));
            }

            public static void SendPauseTrackEvent(DESoftwareType softwareType)
            {
                // A pause names no track: the id is DETrackId.None, the name empty and the
                // duration 0, so a subscriber that needs the paused track's details has to keep
                // them from an earlier event.
                DETrackChangeObserver.Instance.SendMessage(new DETrackChangeEvent(DEMusicEventType.PausedTrack, DETrackId.None, "", 0, MusicPlayerState.Paused, softwareType));
            }

            public static void SendResumeTrackEvent(DETrackId resumingTrackId, string trackName, DESoftwareType softwareType, int trackDuration)
            {
                // Resume reports the given track with the Playing state; note that trackDuration
                // comes last here but before the software type in SendPlayTrackEvent.
                DETrackChangeObserver.Instance.SendMessage(new DETrackChangeEvent(DEMusicEventType.ResumedTrack, resumingTrackId, trackName, trackDuration, MusicPlayerState.Playing, softwareType));
            }

            public static void SendStopTrackEvent(DESoftwareType softwareType, DETrackId stoppingTrackId)
            {
                // Stop keeps the track id but clears the name and duration.
                DETrackChangeObserver.Instance.SendMessage(new DETrackChangeEvent(DEMusicEventType.StoppedTrack, stoppingTrackId, "", 0, MusicPlayerState.Stopped, softwareType));
            }
        }
    }
}
