
/*
 * Announces a cutscene starting or finishing. Each Sender method wraps the cutscene in an event of
 * the matching type and posts it to the shared cutscene observer.
 */
namespace Event {
    public class DECutsceneEvent : DEEvent {
        public Cutscene.DECutscene Cutscene;
        public DECutsceneEventType EventType;

        /// <summary>
        /// Private, so only code inside this class, such as the two Sender methods, can build this
        /// event.
        /// </summary>
        private DECutsceneEvent(DECutsceneEventType eventType, Cutscene.DECutscene cutscene) {
            EventType = eventType;
            Cutscene = cutscene;
        }
        
        public static class Sender {
            public static void SendCutsceneStartedEvent(Cutscene.DECutscene cutscene) {
                DECutsceneObserver.Instance.SendMessage(new DECutsceneEvent(DECutsceneEventType.CutsceneStarted, cutscene));
            }
            
            public static void SendCutsceneFinishedEvent(Cutscene.DECutscene cutscene) {
                DECutsceneObserver.Instance.SendMessage(new DECutsceneEvent(DECutsceneEventType.CutsceneFinished, cutscene));
            }
        }
    }
}
