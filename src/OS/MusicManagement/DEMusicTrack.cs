using Audio;

namespace OS.MusicManagement {
    
    /// <summary>
    /// Holds basic record data about a DE Music Track.
    ///
    /// Info:
    /// Has the Track name, FMOD Parameter Name, and a value to set said parameter
    /// </summary>
    public struct DEMusicTrack {

        /// <summary>
        /// TrackId stays writable, while the parameter name and value are fixed at construction.
        /// </summary>
        public DETrackId TrackId;
        public readonly string ParameterName;
        public readonly int ParameterValue;

        public DEMusicTrack(DETrackId trackId, string parameterName, int parameterValue) {
            TrackId = trackId;
            ParameterName = parameterName;
            ParameterValue = parameterValue;
        }
    }
}
