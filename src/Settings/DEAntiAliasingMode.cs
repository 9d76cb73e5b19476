/*
 * Anti-aliasing choice, numbered 0 to 3: Off, FXAA, SMAA or TAA.
 */
namespace Settings
{
    public enum DEAntiAliasingMode
    {
        Off,
        FXAA,
        SMAA,
        TAA,
    }
}
