/*
 * Story chapters with explicit values; NotSet is zero, the default for unset fields.
 */
using OS;

namespace Progress
{
    public enum DEChapter
    {
        NotSet = 0,
        Cave = 1,
        Temple = 2,
        Mall = 3,
        CorruptedMall = 4,
        Tower = 5,
        ShowcaseDemo = 6,
        Guppy = 7
    }
}
