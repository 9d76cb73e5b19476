/*
 * Art store paintings with explicit values; Halibut is the default.
 */
using Program.NextRooms;

namespace Program.NextRooms.InteractableObjects.FirstFloor.ArtStore
{
	public enum ArtShopPainting
	{
		Halibut = 0,
		Max = 1,
		Admin = 2
	}
}
