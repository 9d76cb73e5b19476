/*
 * Static lookups between game enums: section to scene, roomie to room scene, and room scene back
 * to roomie. Each switch falls back to a fixed default for unlisted values instead of throwing, so
 * callers get a usable scene or roomie.
 */
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;
using OS;

namespace Program.NextRooms.Utils
{
    public static class NextRoomsUtils
    {
        /// <summary>
        /// Any section without an arm opens the hallway scene.
        /// </summary>
        public static DEScene GetNextRoomSceneFromSection(DENextRoomSection section) =>
            section switch
            {
                DENextRoomSection.TimeMazeMallFirstFloorExit => DEScene.NextRoomTimeMazeStaircaseExit,
                DENextRoomSection.TimeMazeArtStoreExit => DEScene.NextRoomTimeMazeArtShopExit,
                DENextRoomSection.TimeMaze => DEScene.NextRoomTimeMaze,
                DENextRoomSection.GuppyMaxRoom => DEScene.GuppyMaxRoom,
                DENextRoomSection.GuppyStoreRoom => DEScene.GuppyStoreRoom,
                DENextRoomSection.Hallway => DEScene.NextRoomHallway,
                DENextRoomSection.MallFirstFloor => DEScene.NextRoomsMallFirstFloor,
                DENextRoomSection.VhsStore => DEScene.NextRoomVHSStore,
                DENextRoomSection.Elevator => DEScene.Elevator,
                DENextRoomSection.PetStore => DEScene.NextRoomPetStore,
                DENextRoomSection.ArtStore => DEScene.NextRoomArtStore,
                DENextRoomSection.MagicStore => DEScene.NextRoomMagicStore,
                DENextRoomSection.JanitorCloset => DEScene.NextRoomJanitorCloset,
                DENextRoomSection.MallSecondFloor => DEScene.NextRoomsMallSecondFloor,
                DENextRoomSection.MusicStore => DEScene.NextRoomMusicStore,
                DENextRoomSection.Arcade => DEScene.NextRoomArcade,
                DENextRoomSection.UnderConstruction => DEScene.NextRoomUnderConstruction,
                DENextRoomSection.PhotoLab => DEScene.NextRoomPhotoLab,
                _ => DEScene.NextRoomHallway
            };

        /// <summary>
        /// Kamarena maps to MontsRoom, and unlisted roomies also land in MontsRoom.
        /// </summary>
        public static DEScene GetNextRoomSceneFromRoomie(DERoomie roomie) =>
            roomie switch
            {
                DERoomie.CJ => DEScene.CJRoom,
                DERoomie.DJSwab => DEScene.DJSwabRoom,
                DERoomie.Kamarena => DEScene.MontsRoom,
                DERoomie.Hazel => DEScene.HazelRoom,
                DERoomie.Max => DEScene.MaxRoom,
                DERoomie.Femur => DEScene.FemurRoom,
                DERoomie.Strgrm => DEScene.StrgrmRoom,
                DERoomie.Yuggoth => DEScene.YuggothRoom,
                _ => DEScene.MontsRoom
            };

        /// <summary>
        /// Reverses the roomie mapping for the eight listed rooms; any other scene yields Max, so a
        /// result of Max does not show that the scene was MaxRoom.
        /// </summary>
        public static DERoomie GetRoomieFromScene(DEScene scene) =>
            scene switch
            {
                DEScene.CJRoom => DERoomie.CJ,
                DEScene.DJSwabRoom => DERoomie.DJSwab,
                DEScene.MontsRoom => DERoomie.Kamarena,
                DEScene.HazelRoom => DERoomie.Hazel,
                DEScene.MaxRoom => DERoomie.Max,
                DEScene.FemurRoom => DERoomie.Femur,
                DEScene.StrgrmRoom => DERoomie.Strgrm,
                DEScene.YuggothRoom => DERoomie.Yuggoth,
                _ => DERoomie.Max
            };
    }
} 
