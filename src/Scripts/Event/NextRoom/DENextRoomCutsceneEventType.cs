namespace Event.NextRooms
{
    public enum DENextRoomCutsceneEventType
    {
        EventTrigger,
    }
}
