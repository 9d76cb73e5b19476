namespace Event.Tower
{
    public enum DETowerEventType
    {
        Command,
        DestinationButton,
        TerminalCommand,
    }
}
