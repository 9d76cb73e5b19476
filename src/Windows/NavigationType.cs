/*
 * Navigation directions whose menus ToggleNavigationMenuState enables or disables.
 */
namespace Windows
{
    public enum NavigationType
    {
        Forward,
        Back,
        Up,
    }
}
