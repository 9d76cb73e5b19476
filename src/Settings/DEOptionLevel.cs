/*
 * Four ordered levels, Off through High, with the values 0 to 3.
 */
namespace Settings
{
    public enum DEOptionLevel
    {
        Off,
        Low,
        Mid,
        High,
    }
}
