/*
 * Desktop glitch effects numbered 0–4 by order; name suffix digits aren't their values.
 */
namespace OS.Daemon
{
    public enum DesktopGlitchVFX
    {
        StaticDistortion6,
        ErraticChromaticAberration7,
        HorizontalGlitchDistortion8,
        DarkChromaticHorizontalGlitch9,
        InvertedFuckedUpShit12
    }
}
