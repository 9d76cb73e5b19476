/*
 * Tower cutscene events marking a cutscene's start and end.
 */
namespace Event.Tower
{
    public enum TowerCutsceneEventType
    {
        CutsceneStart,
        CutsceneEnd,
    }
}
