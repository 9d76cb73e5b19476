/*
 * WebSurfer events: a hyperlink click, or navigation to a URL.
 */
namespace Event.WebSurfer
{
    public enum DEWebSurferEventType
    {
        DidClickOnHyperlink,
        DidNavigateToUrl,
    }
}
