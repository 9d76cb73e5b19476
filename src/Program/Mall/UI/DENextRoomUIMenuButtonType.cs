/*
 * Next-room menu buttons with explicit values; Inventory is the default.
 */
namespace Program.Mall.UI
{
    public enum DENextRoomUIMenuButtonType
    {
        Inventory = 0,
        Chatlogs = 1,
        Floors = 2,
        Roomies = 3,
    }
}
