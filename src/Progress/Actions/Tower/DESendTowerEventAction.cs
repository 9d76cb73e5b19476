/*
 * Builds one tower event from the serialized event type, interactable id, terminal command and
 * camera id, and sends it to the tower observer singleton. The action completes immediately
 * without waiting a frame.
 */
using System.Collections;

namespace Progress.Actions.Tower
{
    public class DESendTowerEventAction : DEAction
    {
        [UnityEngine.SerializeField] private Event.Tower.TowerEventType towerEventType;
        [UnityEngine.SerializeField] private string interactableId;
        [UnityEngine.SerializeField] private SODefinitions.TerminalSO.TerminalCommandType terminalCommandType;
        [UnityEngine.SerializeField] private string cameraId;

        public DEActionId ActionId => DEActionId.SendTowerEvent;
        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            // Ripple is always disabled, the direction is fixed to North and the last argument is
            // fixed, whatever the serialized settings are.
            Event.DETowerObserver.Instance.SendMessage(
                new Event.Tower.DETowerEvent(
                    type: towerEventType, 
                    interactableID: interactableId, 
                    command: terminalCommandType, 
                    cameraId:cameraId,
                    rippleEnabled: false, 
                    Program.Tower.Navigation.DETowerDirection.North, 
                    ""
                    )
            );
            yield break;
        }
    }
}
