namespace OS
{
    /// <summary> Called when a NextRooms conversation ends. </summary>
    public delegate void MallConversationEndCallback();
}
