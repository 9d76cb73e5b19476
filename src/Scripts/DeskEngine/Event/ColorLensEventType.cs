namespace Event
{
    public enum ColorLensEventType
    {
        ColorChange,
        UpdatedFilter,
        ChangeColor,
    }
}
