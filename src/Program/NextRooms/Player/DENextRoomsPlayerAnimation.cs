/*
 * Player animation ids with explicit values 0–9; Interact is the default.
 */
namespace Program.NextRooms.Player
{
	public enum DENextRoomsPlayerAnimation
	{
		Interact = 0,
		PickupItem = 1,
		Wave = 2,
		Talk = 3,
		GetItem = 4,
		OpenDoor = 5,
		FinishInteract = 6,
		Listen = 7,
		FallDown = 8,
		StandUp = 9,
	}
}
