/*
 * Treats the condition as met once the file at the configured path exists and its data is no
 * longer a DEFileFlattener; forcing completion does nothing.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using UnityEngine;

namespace Progress
{
    public class DEFileUnflattenedCondition : DECondition
    {
        [SerializeField] private string unflattenedFilepath;

        public DEConditionId ConditionId => DEConditionId.FileUnflattened;

        public async UniTask<bool> Completed()
        {
            // A missing file counts as not met, and the read is skipped.
            if (!await FileIO.FileExists(unflattenedFilepath, DEUser.NotSet))
                return false;

            DEFile unflattedFileMetadata = await FileIO
                .ReadFileFromFilePath(unflattenedFilepath, DEUser.NotSet);

            // The as-cast gives null for null data or any other data type, so all of those count
            // as unflattened.
            return (unflattedFileMetadata.data as DEFileFlattener) == null;
        }
        
        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
