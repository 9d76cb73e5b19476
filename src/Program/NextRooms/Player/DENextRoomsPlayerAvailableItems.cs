/*
 * Items the player can hold, explicitly numbered 0–7; SKT is default.
 */
namespace Program.NextRooms.Player
{
	public enum DENextRoomsPlayerAvailableItems
	{
		SKT = 0,
		IMG = 1,
		NPG = 2,
		Folder = 3,
		RES = 4,
		Installer = 5,
		FolderCreated = 6,
		SmallTickets = 7,
	}
}
