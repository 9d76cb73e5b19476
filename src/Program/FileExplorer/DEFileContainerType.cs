/*
 * Places that host files; Explorer is zero and therefore the default.
 */
namespace Program.FileExplorer
{
    public enum DEFileContainerType
    {
        Explorer = 0,
        Dialog = 1,
        WasteBin = 2,
        Desktop = 3,
    }
}
