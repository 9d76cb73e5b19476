/*
 * One-member enum; UpdatedFilter is its only and default value.
 */
namespace Event
{
    public enum ColorLensEventType
    {
        UpdatedFilter,
    }
}
