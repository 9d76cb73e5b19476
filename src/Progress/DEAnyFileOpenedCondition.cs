using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Progress
{
    /// <summary>
    /// Condition that checks if the most recently opened file explorer folder is one of the specified folders.
    /// </summary>
    [System.Serializable]
    public class DEAnyFileOpenedCondition : DECondition
    {
        public DEConditionId ConditionId => DEConditionId.FileOpened;
        
        [SerializeField] private List<string> validFilepaths;

        public UniTask<bool> Completed()
        {
            ActiveFolderTracker tracker = ActiveFolderTracker.Instance;
            // With no tracker in the scene the condition is simply not met.
            if (!tracker)
            {
                return UniTask.FromResult(false);
            }

            // Check if the active folder matches any of our valid paths
            string activeFolder = tracker.CurrentActiveFolderFilepath;
            // Null means no live explorer has been recorded. The match is an exact, case-sensitive
            // string comparison.
            bool isComplete = activeFolder != null && validFilepaths.Contains(activeFolder);
            
            return UniTask.FromResult(isComplete);
        }
        
        /// <summary>
        /// Nothing can be forced here, because the result depends only on the tracker's live state.
        /// </summary>
        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
