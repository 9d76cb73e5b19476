/*
 * Two image viewer event kinds: shake image revealed and masked label changes.
 */
namespace Event
{
    public enum DEImageViewerEventType
    {
        ShakeImageRevealed,
        MaskedLabelChanges,
    }
}
