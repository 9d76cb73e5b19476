/*
 * Next-room cutscene ids; None is zero, so unset fields mean no cutscene.
 */
namespace Program.NextRooms.Cutscene
{
    public enum DENextRoomCutscene
    {
        None = 0,
        MagicStoreGlassBoxOpen = 1,
        JanitorClosetDeadBody = 2,
        MallFirstFloorLightsOn = 3,
        MallFirstFloorElevator = 4,
        TimeMazeDoor = 5,
    }
}
