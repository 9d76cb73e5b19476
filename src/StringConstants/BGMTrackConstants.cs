/*
 * Holds background track names as const strings, to be used as keys wherever the track dictionary
 * and the music player's localisation are looked up. Most of the names share the "nr_" prefix.
 */
namespace StringConstants
{
    /// <summary>
    /// Music file names of the background tracks (FMODEvents.BGMDictionary), also the FileNames loc keys the music player shows.
    /// </summary>
    public static class BGMTrackConstants
    {
        /// <summary>
        /// Matched as exact strings, so the case and spelling of each value have to stay as
        /// written.
        /// </summary>
        public const string nr_test = "nr_test";
        public const string nr_lightsOut = "nr_lightsOut";
        public const string nr_mainMenu = "nr_mainMenu";
        public const string nr_petStore = "nr_petStore";
        public const string nr_elevator = "nr_elevator";
        public const string nr_janitorClosetMusic = "nr_janitorClosetMusic";
        public const string nr_vhsStoreMusic = "nr_vhsStoreMusic";
        public const string nr_artStoreMusic = "nr_artStoreMusic";
        public const string nr_magicStoreMusic = "nr_magicStoreMusic";
        public const string nr_photoLab = "nr_photoLab";
        public const string nr_photoLabAfterDarkRoom = "nr_photoLabAfterDarkRoom";
        public const string nr_corkboard = "nr_corkboard";
        public const string nr_firstFloorMusic = "nr_firstFloorMusic";
        public const string nr_secondFloorMusic = "nr_secondFloorMusic";
        public const string nr_ArcadeMusic = "nr_ArcadeMusic";
        public const string nr_underConstruction = "nr_underConstruction";
        public const string nr_roomieRoom = "nr_roomieRoom";
        public const string nr_mazeBgm = "nr_mazeBgm";
        public const string nr_mazeReversedBgm = "nr_mazeReversedBgm";
        public const string nr_aquariumBgm = "nr_aquariumBgm";
        public const string nr_postNextRoomsFSSBMG = "nr_postNextRoomsFSSBMG";
        public const string nr_rodAndReelBgm = "nr_rodAndReelBgm";
        public const string nr_slasherFestBgm = "nr_slasherFestBgm";
        public const string nr_dreamInGaucheBgm = "nr_dreamInGaucheBgm";
        public const string nr_blueberrySummerBgm = "nr_blueberrySummerBgm";
        public const string nr_appleSpringBgm = "nr_appleSpringBgm";
        public const string nr_winterMelonBgm = "nr_winterMelonBgm";
        /// <summary>
        /// These two have no "nr_" prefix and end in "BMG". They are separate keys, and adding the
        /// prefix or correcting the ending would stop them matching.
        /// </summary>
        public const string wormHoleBMG = "wormHoleBMG";
        public const string mineSnifferBMG = "mineSnifferBMG";
        /// <summary>
        /// The tower tracks use lower snake case rather than the camel case used above.
        /// </summary>
        public const string the_tower = "the_tower";
        public const string tower_f1 = "tower_f1";
        public const string tower_f7 = "tower_f7";
    }
}
