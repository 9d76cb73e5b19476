/*
 * Lists six visual glitch effect kinds, plus DisableAll as a member of the same list.
 */
namespace Progress.Actions
{
    public enum VFXEffectType
    {
        ErraticChromaticAberration,
        HorizontalGlitchDistortion,
        DarkChromaticHorizontalGlitch,
        SharpenNoiseArtifact,
        DarkDistortionGlitch,
        MegaGlitch,
        DisableAll,
    }
}
