/*
 * JSON-side counterpart of DECrossTypeData, holding its data as an untyped object.
 */
namespace Models
{
    public class DECrossTypeDataJsonModel
    {
        public string fileName;
        public DEFileType type;
        public object data;
    }
}
