/*
 * Action registered under the tower dolly path id whose Execute performs no navigation and only
 * waits one frame before completing.
 */
using System.Collections;
using Program.Tower.Navigation;
using UnityEngine;

namespace Progress.Actions.Tower
{
    public class DEPRECATED_DETowerNavigateDollyPathAction : DEAction
    {
        [SerializeField] private DETowerRoomName roomDollyTrack;

        public DEActionId ActionId => DEActionId.TowerDollyPath;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            yield return null;
        }
    }
}
