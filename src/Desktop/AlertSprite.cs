/*
 * Three alert sprite choices: shutdown, warning and info, valued 0 to 2.
 */
namespace Desktop
{
    public enum AlertSprite
    {
        Shutdown,
        Warning,
        Info,
    }
}
