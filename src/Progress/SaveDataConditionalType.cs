/*
 * Save-data conditions; None is zero, so unset means no condition.
 */
namespace Progress
{
    public enum SaveDataConditionalType
    {
        None = 0,
        HasntReadDEReadMe = 1,
    }
}
