namespace Event.WebSurfer
{
    public enum DEWebSurferEventType
    {
        DidLoadUrl,
        DidClickOnHyperlink,
        WebRequestSuccess,
        DidNavigateToUrl,
    }
}
