/*
 * A tower message sent to DETowerObserver.Instance. The public constructor takes every property by
 * position. Each Sender passes filler values for the properties its type does not use: empty
 * strings, TerminalCommandType.Unknown, a false ripple flag and DETowerDirection.North. A handler
 * therefore has to read properties according to Type, since the filler values look like real data.
 */
using Program.Tower.Navigation;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;

namespace Event.Tower
{
    public class DETowerEvent : DEEvent
    {
        public TowerEventType Type { get; private set; }
        public string InteractableID { get; private set; }
        public TerminalSO.TerminalCommandType Command { get; private set; }
        /// <summary>
        /// Every Sender passes an empty string here, so only a direct constructor call sets a
        /// camera id.
        /// </summary>
        public string TowerSceneCameraId { get; private set; }
        public bool RippleEnabled { get; private set; }
        /// <summary>
        /// Every Sender except SendDidEnterTransitionNodeEvent passes North. The direction only
        /// carries caller data on DidEnterTransitionNode events.
        /// </summary>
        public DETowerDirection TransitionNodeDirection { get; private set; }
        public string TransitionNodeId { get; private set; }

        public DETowerEvent(TowerEventType type, string interactableID,
            TerminalSO.TerminalCommandType command, string cameraId,  bool rippleEnabled, DETowerDirection transitionNodeDirection, string transitionNodeId)
        {
            Type = type;
            InteractableID = interactableID;
            Command = command;
            TowerSceneCameraId = cameraId;
            RippleEnabled = rippleEnabled;
            TransitionNodeDirection = transitionNodeDirection;
            TransitionNodeId = transitionNodeId;
        }

        public static class Sender
        {
            public static void SendInteractionRanEvent(string interactableId, TerminalSO.TerminalCommandType commandRan)
            {
                // The only Sender that passes a caller-chosen command.
                DETowerObserver.Instance.SendMessage(new DETowerEvent(TowerEventType.CommandReceived, interactableId, commandRan, "", false, DETowerDirection.North, ""));
            }

            public static void SendDisableNavigationButtonEvent(string directionDisabled)
            {
                // The disabled direction travels as a string in InteractableID, and the command is
                // fixed to Turn rather than Unknown.
                DETowerObserver.Instance.SendMessage(new DETowerEvent(TowerEventType.DisableNavigationButton, directionDisabled, TerminalSO.TerminalCommandType.Turn, "", false, DETowerDirection.North, ""));
            }

            public static void SendHijackNavigationButtonEvent()
            {
                DETowerObserver.Instance.SendMessage(new DETowerEvent(TowerEventType.HijackNavigationButton, "", TerminalSO.TerminalCommandType.Unknown, "", false, DETowerDirection.North, ""));
            }

            public static void SendActivateTowerRipple(bool IsActive)
            {
                // The flag goes into RippleEnabled. This is the only Sender that can set it to
                // true.
                DETowerObserver.Instance.SendMessage(new DETowerEvent(TowerEventType.ActivateTowerRipple, "", TerminalSO.TerminalCommandType.Unknown, "", IsActive, DETowerDirection.North, ""));
            }

            public static void SendDidEnterTransitionNodeEvent(DETowerDirection transitionNodeDir, string nodeId)
            {
                // Carries the transition node's direction and id. Every other Sender leaves
                // TransitionNodeId empty.
                DETowerObserver.Instance.SendMessage(new DETowerEvent(TowerEventType.DidEnterTransitionNode, "", TerminalSO.TerminalCommandType.Unknown, "", false, transitionNodeDir, nodeId));
            }
            
            public static void SendHasLoadedTowerSectionEvent()
            {
                DETowerObserver.Instance.SendMessage(new DETowerEvent(TowerEventType.HasLoadedTowerSection, "", TerminalSO.TerminalCommandType.Unknown, "", false, DETowerDirection.North, ""));
            }
        }
    }
}
