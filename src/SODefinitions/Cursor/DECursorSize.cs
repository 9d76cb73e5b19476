/*
 * Cursor size presets; DefaultSize is the zero value that an unset field takes.
 */
namespace SODefinitions.Cursor
{
    public enum DECursorSize
    {
        DefaultSize,
        Tower,
        BIOS,
        SketchyShapeLarge,
        SketchyShapeSmall,
        SketchyShapeMedium,
        StepsSize,
    }
}
