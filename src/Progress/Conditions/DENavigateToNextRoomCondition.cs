/*
 * Holds once next-room persistence records the configured section as visited. Forcing records that
 * visit directly, without opening any window.
 */
using Cysharp.Threading.Tasks;
using Program.NextRooms.Scene;
using Progress.SaveData;
using UnityEngine;

namespace Progress.Conditions
{
    public class DENavigateToNextRoomCondition : DECondition
    {
        [SerializeField] private DENextRoomSection nextRoomSection;
        public DEConditionId ConditionId => DEConditionId.NavigateToNextRoom;

        public UniTask<bool> Completed()
        {
            // This reads stored visit records, whereas DEIsInCurrentNextRoomSectionCondition
            // inspects the open Mall window.
            return UniTask.FromResult(NextRoomsPersistenceRepository.Instance.HasVisitedSection(nextRoomSection));
        }

        public System.Collections.IEnumerator ForceComplete()
        {
            NextRoomsPersistenceRepository.Instance.AddVisitedSection(nextRoomSection);
            yield return null;
        }
    }
}
