namespace Event
{
    /// <summary> Callback of a notification's confirm or decline button. </summary>
    public delegate void NotificationAction();
}
