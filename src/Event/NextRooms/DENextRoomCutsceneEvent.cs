/*
 * Carries a Next Room cutscene event type and the DENextRoomCutscene it applies to. Both are set
 * in the public constructor and are read-only outside the class.
 */
using Program.NextRooms.Cutscene;

namespace Event.NextRooms
{
    public class DENextRoomCutsceneEvent : DEEvent
    {
        public NextRoomCutsceneEventType CutsceneEventType { get; private set; }
        public DENextRoomCutscene Cutscene { get; private set; }
        public DENextRoomCutsceneEvent(NextRoomCutsceneEventType cutsceneEventType, DENextRoomCutscene cutscene)
        {
            CutsceneEventType = cutsceneEventType;
            Cutscene = cutscene;
        }
    }
}
