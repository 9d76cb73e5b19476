/*
 * Tower room events: navigation, command updates, interactable changes and room position.
 */
namespace Event.Tower
{
    public enum DETowerRoomEventType
    {
        Navigation,
        UpdatedRoomCommands,
        InteractableStateChanged,
        InteractableEnabledChanged,
        ChangedRoomPosition,
    }
}
