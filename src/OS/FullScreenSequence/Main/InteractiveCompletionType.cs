/*
 * Ways an interactive step completes; Trigger is the zero default.
 */
namespace OS.FullScreenSequence.Main
{
    public enum InteractiveCompletionType
    {
        Trigger = 0,
        Interaction = 1,
        Timer = 2
    }
}
