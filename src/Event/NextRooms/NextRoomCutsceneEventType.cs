/*
 * Next-room cutscene events marking a cutscene's start and end.
 */
namespace Event.NextRooms
{
    public enum NextRoomCutsceneEventType
    {
        CutsceneStart,
        CutsceneEnd,
    }
}
