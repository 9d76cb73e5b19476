/*
 * System notification kinds; Default is 0, then websurfer cache and chronolog entry.
 */
namespace Event
{
    public enum DESystemNotificationType
    {
        Default,
        WebsurferCacheUpdated,
        NewChronologEntry,
    }
}
