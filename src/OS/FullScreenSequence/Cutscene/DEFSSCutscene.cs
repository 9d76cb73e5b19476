/*
 * Full-screen cutscene ids with explicit values; None is zero, so unset fields mean no cutscene.
 */
namespace OS.FullScreenSequence.Cutscene
{
    public enum DEFSSCutscene
    {
        None = 0,
        MaxFountainCutscene = 1,
        BloodyCamera = 2,
        StatueCutscene = 3,
        AdminInterludeCutscene = 4,
        MaxRedactedCutscene = 5,
        PostMallIntro = 6,
        AdminInterludeIntro = 7,
    }
}
