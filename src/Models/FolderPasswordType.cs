/*
 * Password input kinds for folders; Alphanumeric is the zero default.
 */
namespace Models
{
    public enum FolderPasswordType
    {
        Alphanumeric = 0,
        Number = 1,
    }
}
