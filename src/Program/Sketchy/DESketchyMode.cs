/*
 * Sketchy modes, explicitly numbered 0–6; Creative is the zero default.
 */
namespace Program.Sketchy
{
    public enum DESketchyMode
    {
        Creative = 0,
        Tangram = 1,
        BrokenCircuits = 2,
        DirtyWindow = 3,
        Nonogram = 4,
        Mannequin = 5,
        NoteOnComputer = 6,
    }
}
