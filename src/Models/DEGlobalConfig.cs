/*
 * Holds global settings; a default instance has lastUpdateVersion null.
 */
namespace Models
{
    public struct DEGlobalConfig
    {
        public string lastUpdateVersion;
    }
}
