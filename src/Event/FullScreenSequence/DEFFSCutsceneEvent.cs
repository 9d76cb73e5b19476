/*
 * Carries a cutscene event type together with the DEFSSCutscene it applies to. Both are set once
 * in the public constructor and cannot be changed from outside the class.
 */
using OS.FullScreenSequence.Cutscene;

namespace Event.FullScreenSequence
{
    public class DEFFSCutsceneEvent : DEEvent
    {
        public FFSCutsceneEventType CutsceneEventType { get; private set; }
        public DEFSSCutscene Cutscene { get; private set; }
        public DEFFSCutsceneEvent(FFSCutsceneEventType cutsceneEventType, DEFSSCutscene cutscene)
        {
            CutsceneEventType = cutsceneEventType;
            Cutscene = cutscene;
        }
    }
}
