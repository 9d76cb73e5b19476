/*
 * Interactable facing rules; Directional is zero and therefore the default.
 */
namespace Program.NextRooms.Player
{
	public enum NextRoomsInteractableType
	{
		Directional = 0,
		Omnidirectional = 1
	}
}
