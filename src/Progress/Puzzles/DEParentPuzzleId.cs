/*
 * Names parent puzzles; the Hall of Mirrors step puzzle returns T1HallOfMirrors, and None is the
 * zero default.
 */
namespace Progress.Puzzles
{
    public enum DEParentPuzzleId
    {
        None,
        T1HallOfMirrors,
    }
}
