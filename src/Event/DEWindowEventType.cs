/*
 * Window event kinds covering open, minimize, restore, reload, close, focus, tooltips and
 * storyteller notices; WindowClose sits at value 8.
 */
namespace Event
{
    public enum DEWindowEventType
    {
        WindowOpen,
        WindowMinimized,
        WindowOpenFromMinimized,
        StorytellerReloadWithReplacement,
        WindowReload,
        StorytellerOnTextShowed,
        ShowTooltip,
        HideTooltip,
        WindowClose,
        WindowFocus,
    }
}
