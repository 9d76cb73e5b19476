/*
 * Holds only when a Tower window is open, the room navigation controller instance exists, and the
 * name of its current room equals towerRoom.
 */
using System;
using Cysharp.Threading.Tasks;
using Program;
using Program.Tower.Navigation;
using UnityEngine;
using Windows;

namespace Progress.Conditions
{
    [Serializable]
    public class DEIsInTowerRoomCondition : DECondition
    {
        [SerializeField] private DETowerRoomName towerRoom;
        public DEConditionId ConditionId => DEConditionId.NavigateToTowerRoom;

        public UniTask<bool> Completed()
        {
            DEWindowManager windowManager = DEWindowManager.Instance;
            
            if (!windowManager.GetWindow(DESoftwareType.Tower) || !TowerRoomNavigationController.Instance)
            {
                return UniTask.FromResult(false);
            }
            
            return UniTask.FromResult(TowerRoomNavigationController.Instance.GetCurrentRoom().RoomName == towerRoom);
        }

        /// <summary>
        /// Forcing does nothing here, so forcing this condition does not move the player to the
        /// room.
        /// </summary>
        public System.Collections.IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
