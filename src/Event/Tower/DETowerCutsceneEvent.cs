/*
 * Carries a tower cutscene event type and the DETowerCutscene it applies to. Both are set in the
 * public constructor and are read-only outside the class.
 */
using Program.Tower.Cutscene;

namespace Event.Tower
{
    public class DETowerCutsceneEvent : DEEvent
    {
        public TowerCutsceneEventType TowerCutsceneEventType { get; private set; }
        public DETowerCutscene TowerCutscene { get; private set; }
        public DETowerCutsceneEvent(TowerCutsceneEventType towerCutsceneEventType, DETowerCutscene towerCutscene)
        {
            TowerCutsceneEventType = towerCutsceneEventType;
            TowerCutscene = towerCutscene;
        }
        
    }
}
