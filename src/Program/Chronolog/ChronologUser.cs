/*
 * Chronolog user identities with explicit values; Halibut is the zero default.
 */
namespace Program.Chronolog
{
    public enum ChronologUser
    {
        Halibut = 0,
        Guppy = 1,
        Maximus = 2,
        Admin = 3,
    }
}
