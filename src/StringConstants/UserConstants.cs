namespace StringConstants
{
    /// <summary>
    /// Per-user music track names (FMODEvents.BGMDictionary), also the FileNames loc keys the music player shows.
    /// </summary>
    public static class UserConstants
    {
        /// <summary>
        /// Despite the differing name suffixes, each value is both a track key and a loc key.
        /// </summary>
        public const string HalibutChronologTrackLocKey = "HalibutChronolog";
        public const string MaximusChronologTrackTitle = "MaximusChronolog";
        public const string AdminChronologTrackTitle = "AdminChronolog";
        public const string GuppyChronologTrackTitle = "GuppyChronolog";
        public const string GuppyDesktopTrack = "GuppyDesktopBGM";
    }
}
