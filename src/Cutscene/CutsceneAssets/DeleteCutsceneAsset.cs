/*
 * Single-member enum whose only member, All, has value 0.
 */
namespace Cutscene.CutsceneAssets
{
    public enum DeleteCutsceneAsset
    {
        All
    }
}
