using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Program.Chronolog;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    public class DEUnlockedChronologEntryCondition : DECondition
    {
        [SerializeField] private string entryFilepath;
        [SerializeField] private ChronologUser user;

        public DEConditionId ConditionId => DEConditionId.UnlockedChronologEntry;

        public UniTask<bool> Completed()
        {
            IEnumerable<DEChronologEntry> fileList = FileIO.ReadChronologEntriesForUser(user).fileList;

            DEChronologEntry entry = fileList.FirstOrDefault(x => x.filepath == entryFilepath);
            if (entry != null)
            {
                return UniTask.FromResult(entry.content != null);
            }

            Debug.LogWarning("checking unlocked chronolog entry with invalid filepath " + entryFilepath);
            return UniTask.FromResult(false);
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
