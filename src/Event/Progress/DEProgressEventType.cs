/*
 * Progress events: puzzle started, puzzle completed, and new user.
 */
namespace Event.Progress
{
    public enum DEProgressEventType
    {
        PuzzleStarted,
        PuzzleCompleted,
        NewUser,
    }
}
