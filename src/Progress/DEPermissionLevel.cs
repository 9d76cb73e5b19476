/*
 * Permission levels; Puzzle is zero, so default reads Puzzle, not None.
 */
namespace Progress  
{
    public enum DEPermissionLevel
    {
        Puzzle = 0,
        Halibut = 1,
        Maximus = 2,
        Admin = 3,
        ShowcaseDemoUser = 4,
        DesktopExplorer = 5,
        System = 6,
        None = 7
    }
}
