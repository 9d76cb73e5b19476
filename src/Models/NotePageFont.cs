/*
 * Note page fonts; liberation is zero and therefore the default.
 */
namespace Models
{
    public enum NotePageFont
    {
        liberation = 0,
        electronic = 1
    }
}
