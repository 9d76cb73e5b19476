/*
 * Daemon effect ids, implicitly numbered 0 and 1 by order.
 */
namespace OS.Daemon
{
    public enum DEDaemonVFXId
    {
        HorizontalGlitchDistortion,
        HorizontalBlurDistortion,
    }
}
