/*
 * Lists four entry orders: obtained or creation date, each ascending or descending.
 */
namespace Program.Chronolog
{
    public enum ChronologSortingMode
    {
        ObtainedDateDescending,
        CreationDateAscending,
        CreationDateDescending,
        ObtainedDateAscending,
    }
}
