/*
 * Input dialog purposes; Rename is zero and therefore the default.
 */
namespace Program
{
    public enum InputDialogueType
    {
        Rename = 0,
        Password = 1,
        Username = 2,
    }
}
