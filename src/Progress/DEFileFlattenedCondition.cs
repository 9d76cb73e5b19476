/*
 * Reports completion once the file at the configured path exists and its data is a
 * DEFileFlattener; forcing completion does nothing.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using UnityEngine;

namespace Progress
{
    public class DEFileFlattenedCondition : DECondition
    {
        [SerializeField] private string flattenedFilepath;

        public DEConditionId ConditionId => DEConditionId.FileFlattened;

        public async UniTask<bool> Completed()
        {
            // A missing file returns false before any read is attempted.
            if (!await FileIO.FileExists(flattenedFilepath, DEUser.NotSet))
                return false;

            DEFile flattenedFileMetadata = await FileIO
                .ReadFileFromFilePath(flattenedFilepath, DEUser.NotSet);

            // The as-cast gives null for any other data type, so only a DEFileFlattener counts.
            return (flattenedFileMetadata.data as DEFileFlattener) != null;
        }
    
        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
