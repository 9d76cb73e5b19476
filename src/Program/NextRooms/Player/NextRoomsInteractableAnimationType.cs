/*
 * Interaction animation kinds; Pickup is zero and therefore the default.
 */
namespace Program.NextRooms.Player
{
	public enum NextRoomsInteractableAnimationType
	{
		Pickup = 0,
		Interact = 1,
		NoAnimation = 2,
	}
}
