/*
 * Gives three room navigation directions, with no Back member; Forward is the zero default.
 */
namespace Progress.Actions.Tower.CommandActions.RoomNavigation
{
    public enum DERoomNavigationDirection
    {
        Forward,
        Left,
        Right,
    }
}
