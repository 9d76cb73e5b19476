/*
 * Two full-screen sequence text modes, bottom and top letterbox, valued 0 and 1.
 */
namespace Cutscene.FullScreenSequence
{
    public enum FSSTextMode
    {
        BottomLetterbox,
        TopLetterbox,
    }
}
