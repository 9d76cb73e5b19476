/*
 * VHS movies; None is last at 6, so default zero is ClosetPop, not None.
 */
namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public enum DENextRoomVhsMovie
    {
        ClosetPop = 0,
        BassMasters = 1,
        SlasherFest = 2,
        WinterMelon = 3,
        BlueberrySummer = 4,
        AppleSpring = 5,
        None = 6
    }
}
