/*
 * Couples a file name and DEFileType with a DEFileData payload.
 */
namespace Models
{
    public class DECrossTypeData
    {
        public string fileName;
        public DEFileType type;
        public DEFileData data;
    }
}
