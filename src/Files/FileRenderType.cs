/*
 * File render contexts: default, explorer file and dialog file; Default is 0.
 */
namespace Files
{
    public enum FileRenderType
    {
        Default,
        ExplorerFile,
        DialogFile,
    }
}
