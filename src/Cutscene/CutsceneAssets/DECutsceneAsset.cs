/*
 * Two cutscene asset kinds, text and image, valued 0 and 1.
 */
namespace Cutscene.CutsceneAssets
{
    public enum DECutsceneAsset
    {
        Text,
        Image
    }
}
