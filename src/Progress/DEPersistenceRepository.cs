/*
 * Persistence repositories with explicit values 0–4; Cave is the default.
 */
namespace Progress  
{
    public enum DEPersistenceRepository
    {
        Cave = 0,
        Mall = 1,
        DEPRECATED_Temple = 2,
        Tower = 3,
        Guppy = 4,
    }
}
