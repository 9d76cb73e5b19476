/*
 * Selectable file states; Normal at 0 is the default, then glitching and regenerating.
 */
namespace Files
{
    public enum DESelectableFileState
    {
        Normal,
        Glitching,
        Regenerating,
    }
}
