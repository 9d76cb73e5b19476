/*
 * Sketchy event kinds: picross finish, dirty window steps, mannequin update and completion.
 */
namespace Event
{
    public enum DESketchyEventType
    {
        FinishPicross,
        DirtyWindowUpdate,
        FinishDirtyWindowSetup,
        MannequinUpdate,
        Complete,
    }
}
