namespace Event.Tower
{
    public enum TowerEventType
    {
        Interaction,
        DisableNavigationButton,
        HijackNavigationButton,
        ActivateTowerRipple,
        DidEnterTransitionNode,
        HasLoadedTowerSection,
        CommandReceived,
        ChangeToTempCamera,
        ExitTempCamera,
        InteractableCommand,
    }
}
