/*
 * Tower event kinds covering navigation button control, ripples, transition nodes, section loads,
 * commands, temporary cameras and destination buttons.
 */
namespace Event.Tower
{
    public enum TowerEventType
    {
        DisableNavigationButton,
        HijackNavigationButton,
        ActivateTowerRipple,
        DidEnterTransitionNode,
        HasLoadedTowerSection,
        CommandReceived,
        ChangeToTempCamera,
        ExitTempCamera,
        DestinationButton,
    }
}
