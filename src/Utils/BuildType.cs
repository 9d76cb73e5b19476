/*
 * Holds fixed build flags: neither showcase nor demo, named "Standard".
 */
namespace Utils
{
    public static class BuildType
    {
        public static readonly bool IsShowcase = false;
        public static readonly bool IsDemo = false;
        public static readonly string Name = "Standard";
    }
}
