/*
 * Sketchy shapes default to None at zero; tools put None at 4, so default is Pen.
 */
namespace Program.Sketchy
{
    public enum DESketchyShapeType
    {
        None = 0,
        Square = 1,
        Triangle = 2,
        Trapezoid = 3,
        Star = 4
    }
    
    public enum DESketchyTool
    {
        Pen = 0,
        Eraser = 1,
        AirBrush = 2,
        Fill = 3,
        None = 4,
        Shape = 5
    }
}
