/*
 * Extension methods on DENextRoomSection. One reports whether a section is one of the seven roomie
 * bedrooms, and the other maps a section to the localization key of its display name. Both
 * hard-code the roomie room set, so a new roomie room has to be added in both places.
 */
using System;

namespace Program.NextRooms.Scene
{
    public static class DENextRoomSectionExtensions
    {
        public static bool IsRoomieRoom(this DENextRoomSection nextRoomSection)
        {
            // True only for the seven roomie rooms listed; MaxRoom and every mall or hallway
            // section give false.
            return nextRoomSection == DENextRoomSection.MontsRoom ||
                   nextRoomSection == DENextRoomSection.HazelRoom ||
                   nextRoomSection == DENextRoomSection.CJRoom ||
                   nextRoomSection == DENextRoomSection.FemurRoom ||
                   nextRoomSection == DENextRoomSection.YuggothRoom ||
                   nextRoomSection == DENextRoomSection.StrgrmRoom ||
                   nextRoomSection == DENextRoomSection.DJSwabRoom;
        }

        /// <summary>
        /// Several sections share a key: the three TimeMaze sections all map to
        /// "SpaceName_TimeMaze", and all seven roomie rooms map to "SpaceName_Roomies_RoomieRoom".
        /// </summary>
        public static string GetLocKey(this DENextRoomSection nextRoomSection)
        {
            return nextRoomSection switch
            {
                DENextRoomSection.VhsStore => "SpaceName_Mall_VideoStore",
                DENextRoomSection.MagicStore => "SpaceName_Mall_MagicStore",
                DENextRoomSection.TimeMaze or DENextRoomSection.TimeMazeArtStoreExit or DENextRoomSection.TimeMazeMallFirstFloorExit => "SpaceName_TimeMaze",
                DENextRoomSection.Hallway => "SpaceName_Roomies_Hallway",
                DENextRoomSection.MallFirstFloor => "SpaceName_Mall_Court",
                DENextRoomSection.PetStore => "SpaceName_Mall_PetStore",
                DENextRoomSection.ArtStore => "SpaceName_Mall_ArtStore",
                DENextRoomSection.JanitorCloset => "SpaceName_Mall_JanitorCloset",
                DENextRoomSection.MallSecondFloor => "SpaceName_Mall_Court2",
                DENextRoomSection.Arcade => "SpaceName_Mall_Arcade",
                DENextRoomSection.UnderConstruction => "SpaceName_Mall_ComingSoon",
                DENextRoomSection.PhotoLab => "SpaceName_Mall_PhotoStudio",
                DENextRoomSection.Elevator => "SpaceName_Roomies_Elevator",
                DENextRoomSection.GuppyStoreRoom => "SpaceName_GMax_MirrorRoom",
                DENextRoomSection.GuppyMaxRoom => "SpaceName_GMax_ComputerRoom",
                DENextRoomSection.MontsRoom or DENextRoomSection.HazelRoom or DENextRoomSection.CJRoom or DENextRoomSection.DJSwabRoom or DENextRoomSection.FemurRoom or DENextRoomSection.YuggothRoom or DENextRoomSection.StrgrmRoom => "SpaceName_Roomies_RoomieRoom",
                DENextRoomSection.MaxRoom => "SpaceName_Roomies_MyRoom",
                _ => throw new ArgumentOutOfRangeException(nameof(nextRoomSection), nextRoomSection, null)
            };
        }
    }
}
