/*
 * Five sort keys; Default has value 0, so an unset FileSortType means Default.
 */
namespace Models
{
    public enum FileSortType
    {
        Default,
        Name,
        Type,
        Size,
        Date,
    }
}
