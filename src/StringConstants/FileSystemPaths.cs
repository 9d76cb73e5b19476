/*
 * Relative paths, with extensions, of two sketch files in the janitor closet folder.
 */
namespace StringConstants
{
    public static class FileSystemPaths
    {
        public const string CircuitsA = "janitorCloset/brokenCircuits_A.skt";
        public const string CircuitsB = "janitorCloset/brokenCircuits_B.skt";
    }
}
