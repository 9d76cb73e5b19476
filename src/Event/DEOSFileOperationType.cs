/*
 * File operation kinds, with Unknown at 0 as the default; the others cover deletes, writes,
 * compression, regeneration, updates and sorting.
 */
namespace Event
{
    public enum DEOSFileOperationType
    {
        Unknown,
        FileDeleted,
        FileWritten,
        FileCompressed,
        FileExtracted,
        FileFinishRegenerating,
        FileRegenerated,
        FileUpdated,
        FilesSorted,
        FilesToggleHidden,
    }
}
