/*
 * Zoom levels ordered out to in, 0–4, with Normal at 2.
 */
namespace Program
{
    public enum TextZoomState
    {
        MaxZoomOut = 0,
        MediumZoomOut = 1,
        Normal = 2,
        MediumZoomIn = 3,
        MaxZoomIn = 4
    }
}
