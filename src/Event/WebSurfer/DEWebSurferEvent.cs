/*
 * A web-surfer message sent to DEWebSurferObserver.Instance, holding a type and one string.
 * Navigation events put the URL in Url.
 */
namespace Event.WebSurfer
{
    public class DEWebSurferEvent : DEEvent
    {
        public readonly DEWebSurferEventType Type;
        public readonly string Url;

        private DEWebSurferEvent(DEWebSurferEventType type, string url)
        {
            Type = type;
            Url = url;
        }
        public static class Sender
        {
            public static void SendDidNavigateToUrlEvent(string url)
            {
                DEWebSurferObserver.Instance.SendMessage(new DEWebSurferEvent(DEWebSurferEventType.DidNavigateToUrl, url));
            }

            public static void SendDidClickHyperlinkEvent(string linkContent)
            {
                // A hyperlink click stores the link content in the same Url field, so Url holds
                // whatever text the caller passes.
                DEWebSurferObserver.Instance.SendMessage(new DEWebSurferEvent(DEWebSurferEventType.DidClickOnHyperlink, linkContent));
            }
        }
    }
}
