/*
 * Has one member, None, which is also the zero default value.
 */
namespace Progress.Migrations
{
    public enum DEMigrationId
    {
        None,
    }
}
