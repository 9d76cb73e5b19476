namespace Event
{
    public enum DEColorLensEventType
    {
        ColorLensUpdate,
    }
}
