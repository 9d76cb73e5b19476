/*
 * Movie posters; None is 3, so default zero is the first poster.
 */
namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public enum DENextRoomMoviePoster
    {
        AfterTrilogy1 = 0,
        AfterTrilogy2 = 1,
        AfterTrilogy3 = 2,
        None = 3
    }
}
