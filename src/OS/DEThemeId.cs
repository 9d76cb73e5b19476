/*
 * Theme identifiers with explicit values; Halibut is zero, the default.
 */
namespace OS
{
    public enum DEThemeId
    {
        Halibut = 0,
        Maximus = 1,
        Admin = 2,
        Sea = 3,
        Jungle = 4,
        Tumblr = 5,
        Gothic = 6,
        Retro = 7,
    }
}
