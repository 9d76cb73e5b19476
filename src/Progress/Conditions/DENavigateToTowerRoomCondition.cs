/*
 * Holds once tower persistence records the configured room as visited. ForceComplete does nothing,
 * so forcing leaves the visit unrecorded and the condition unmet until the room is actually
 * visited.
 */
using System;
using Cysharp.Threading.Tasks;
using Progress.SaveData.Tower;
using Program.Tower.Navigation;
using UnityEngine;

namespace Progress.Conditions
{
    [Serializable]
    public class DENavigateToTowerRoomCondition : DECondition
    {
        [SerializeField] private DETowerRoomName towerRoom;
        public DEConditionId ConditionId => DEConditionId.NavigateToTowerRoom;

        public UniTask<bool> Completed()
        {
            return UniTask.FromResult(TowerPersistenceRepository.Instance.HasVisitedRoom(towerRoom));
        }

        public System.Collections.IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
