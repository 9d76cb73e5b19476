/*
 * Reads and writes the next-room persistence flag that marks the player as locked in the screen
 * saver maze. The condition holds while the flag is set, and forcing sets it to true.
 */
using Cysharp.Threading.Tasks;
using Progress.SaveData;
using UnityEngine;

namespace Progress.Conditions
{
    public class DEIsStuckOnScreenSaverMazeCondition : DECondition
    {
        public DEConditionId ConditionId => DEConditionId.StuckOnMazeScreenSaver;

        public UniTask<bool> Completed()
        {
            return UniTask.FromResult(NextRoomsPersistenceRepository.Instance.IsPlayerLockedInScreenSaverMaze());
        }

        public System.Collections.IEnumerator ForceComplete()
        {
            NextRoomsPersistenceRepository.Instance.SetPlayerLockedInScreenSaverMaze(true);
            yield break;
        }
    }
}
