namespace Event
{
    public enum DESketchyEventType
    {
        FinishBrokenCircuits,
        FinishPicross,
        DirtyWindowUpdate,
        FinishDirtyWindowSetup,
        MannequinUpdate,
        Complete,
        FileSaved,
    }
}
