/*
 * Lists seventeen cursor kinds, numbered in declaration order from Default at 0 to BIOS at 16.
 */
namespace Desktop
{
    public enum DECursor
    {
        Default,
        Pen,
        Eraser,
        AirBrush,
        Fill,
        SquareShape,
        TriangleShape,
        TrapezoidShape,
        StarShape,
        Loading,
        CutsceneDialog,
        Disabled,
        Steps,
        Resize,
        Selection,
        StepsIdle,
        BIOS,
    }
}
