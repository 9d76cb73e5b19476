/*
 * Three cutscene playback states; Stopped is 0 and so the default.
 */
namespace Cutscene
{
    public enum DECutsceneState
    {
        Stopped,
        Paused,
        Playing,
    }
}
