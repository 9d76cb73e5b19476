/*
 * Pizarro event kinds: simple, blocking, debug, triggered and cutscene messages, plus debug
 * animation.
 */
namespace Event
{
    public enum DEPizarroEventType
    {
        SimpleMessage,
        BlockingMessage,
        DebugMessage,
        TriggerAvailablePizarroMessage,
        CutsceneMessage,
        DebugTriggerAnimation,
    }
}
