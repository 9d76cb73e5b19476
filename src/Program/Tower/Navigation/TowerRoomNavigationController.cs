/*
 * Keeps the player's room and node-level position inside the tower, and drives the camera between
 * node views. NavigateToRoom switches rooms: it closes the old room's window, and it either
 * restores the node state used when leaving toward the previous room or starts at the room's
 * starting node. It keeps a room history that is reset whenever the section changes. TurnLeft,
 * TurnRight and MoveForward each lock interaction, update currentNavigationState, and await a
 * frame-stepped camera animation taken from the room's TowerNodeTransformRegistry. They then call
 * DidChangePosition to run node actions and broadcast the change. InitializeRoomNavigation must
 * run before navigation, because it supplies the beacon and the TowerController used by later
 * calls.
 */
using System.Collections.Generic;
using Cinemachine;
using Cysharp.Threading.Tasks;
using Event;
using Event.Tower;
using Program.Terminal.Tower;
using Progress.SaveData.Tower;
using SODefinitions.Tower;
using UnityEngine;

namespace Program.Tower.Navigation
{
    /// <summary>
    /// Scene singleton that receives DETowerRoomEvent messages while enabled.
    /// </summary>
    public class TowerRoomNavigationController : MonoBehaviour, IDESubscriber<DETowerRoomEvent>
    {
        /// <summary>
        /// Set by the first instance to wake. Later duplicates destroy their own GameObject, so
        /// this reference keeps pointing at the first.
        /// </summary>
        private static TowerRoomNavigationController instance;
        public static TowerRoomNavigationController Instance => instance;

        private DETowerRoomSO currentRoom;
        private TerminalTowerBeacon terminalTowerBeacon;

        /// <summary>
        /// The node id and facing direction being viewed. Turns and forward moves assign to its
        /// fields directly rather than replacing the object.
        /// </summary>
        private DETowerNavigationState currentNavigationState;
        /// <summary>
        /// Registry of per-node, per-direction camera transforms for the current room, fetched from
        /// TowerSceneNavigationController on each room change.
        /// </summary>
        private TowerNodeTransformRegistry nodeRegistry;
        
        /// <summary>
        /// Rooms visited earlier in the current section, most recent on top. NavigateToRoom clears
        /// it when the section changes, and GoToPreviousRoom pops it.
        /// </summary>
        private Stack<DETowerRoomSO> previousRoomsStack = new();
        /// <summary>
        /// History of node states pushed by each successful turn or forward move. It is cleared
        /// when a room starts at its starting node, and here it is only counted, by
        /// DebugCurrentPosition.
        /// </summary>
        private readonly Stack<DETowerNavigationState> navigationStateStack = new();

        /// <summary>
        /// Cleared on each room navigation and on each position change. While set, CanTurnLeft and
        /// CanTurnRight report false even if the node allows the turn.
        /// </summary>
        private bool disableTurnLeft;
        private bool disableTurnRight;

        private TowerController towerController;

        void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
            }
        }
        private void OnEnable()
        {
            DETowerRoomObserver.Instance.AddSubscriber(this);
        }
        private void OnDisable()
        {
            DETowerRoomObserver.Instance.DeleteSubscriber(this);
        }
        /// <summary>
        /// Must run before DidFinishConfiguringRoom and the move methods, which use
        /// terminalTowerBeacon and towerController without null checks. It also replaces the room
        /// history with an empty stack.
        /// </summary>
        public void InitializeRoomNavigation(TerminalTowerBeacon beaconInstance)
        {
            terminalTowerBeacon = beaconInstance;
            previousRoomsStack = new Stack<DETowerRoomSO>();
            // The TowerController is taken from the tower software window, so that window must
            // already exist in DEWindowManager.
            Windows.WindowController towerWindow = Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Tower);
            towerController = towerWindow.GetComponent<TowerController>();
        }
        public DETowerRoomSO GetCurrentRoom()
        {
            return currentRoom;
        }
        /// <summary>
        /// Every event type falls to the default branch, so incoming room events currently cause no
        /// action.
        /// </summary>
        public void ReceiveMessage(DETowerRoomEvent deEvent)
        {
            switch (deEvent.EventType)
            {
                default:
                    return;
            }
        }
        /// <summary>
        /// Runs synchronously and returns an already completed task. For example, going from A to B
        /// in one section leaves the history as [A]. Going from B back to A then finds A in the
        /// history with B as the previous room, so the state comes from
        /// A.RoomTransitionPositions[B] and nothing is pushed.
        /// </summary>
        public UniTask NavigateToRoom(DETowerRoomSO towerRoom)
        {
            disableTurnLeft = false;
            disableTurnRight = false;
            // Closes the window opened for the room being left, looked up by that room's file
            // path.
            if (currentRoom)
            {
                Windows.WindowController currentRoomWindowController = Windows.DEWindowManager.Instance.GetWindow(currentRoom.RoomStpFilepath);
                if (currentRoomWindowController)
                {
                    currentRoomWindowController.CloseWindow();
                }
            }
            // Entering a new section, or arriving with no room, drops all history. With
            // currentRoom set to null, previousRoom below is null too, so nothing is pushed and no
            // transition position is looked up.
            if (!currentRoom || currentRoom.Section != towerRoom.Section)
            {
                previousRoomsStack.Clear();
                currentRoom = null;
            }
            DETowerRoomSO previousRoom = currentRoom;
            currentRoom = towerRoom;
            
            // Navigate to new room
            if (previousRoomsStack.Contains(currentRoom) && previousRoom)
            {
                // The dictionary indexer throws if the room has no transition position keyed by
                // the room being left.
                var previousLocation = currentRoom.RoomTransitionPositions[previousRoom.RoomName];
                currentNavigationState = previousLocation.Clone();
                nodeRegistry = TowerSceneNavigationController.Instance.GetTowerNodeRegistry(currentRoom.RoomName);
            }
            else
            {
                // A room entered for the first time starts at its configured starting node and
                // direction, and the room just left goes on the history.
                InitializeNodeNavigation(towerRoom);
                if (previousRoom)
                {
                    previousRoomsStack.Push(previousRoom);
                }
            }
            terminalTowerBeacon?.SetCurrentRoom(towerRoom);
            TowerPersistenceRepository.Instance.SetVisitedTowerRoom(towerRoom.RoomName);
            
            // The terminal commands are rebuilt only after the beacon knows the new room and the
            // visit has been saved.
            DidFinishConfiguringRoom();
            
            DETowerRoomEvent.Sender.SendRoomNavigationEvent(towerRoom);
            return UniTask.CompletedTask;
        }
        /// <summary>
        /// Returns null whenever the room, its node navigation, the state, the node or the position
        /// for the current direction is missing.
        /// </summary>
        public SODefinitions.TerminalSO.TerminalParameterSO GetCurrentPositionForwardParameter()
        {
            if (!currentRoom || !currentRoom.HasNodeNavigation() || currentNavigationState == null)
                return null;

            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            
            if (currentPosition == null)
                return null;
                
            return currentPosition.ForwardParameter;
        }
        public void DidFinishConfiguringRoom()
        {
            terminalTowerBeacon.ConfigureCurrentTowerRoomCommands();
        }

        /// <summary>
        /// Stack.Peek throws on an empty stack, so callers are expected to check
        /// IsThereAPreviousRoom first. For history [A] while in B, NavigateToRoom(A) restores A's
        /// transition state without pushing, then Pop leaves the history empty.
        /// </summary>
        public async UniTask GoToPreviousRoom()
        {
            var prevRoom = previousRoomsStack.Peek();
            if (prevRoom)
            {
                await NavigateToRoom(prevRoom);
            }
            previousRoomsStack.Pop();
        }
        public bool IsThereAPreviousRoom()
        {
            return previousRoomsStack.Count > 0;
        }
        public DETowerNavigationState GetCurrentNavigationState()
        {
            return currentNavigationState;
        }

        
        #region New Node-Based Navigation Moves
        /// <summary>
        /// Only called from NavigateToRoom after currentRoom has been set to this same room, which
        /// is why the lookup below uses currentRoom. With no node navigation configured, the state,
        /// history and registry stay as they were.
        /// </summary>
        private void InitializeNodeNavigation(DETowerRoomSO room)
        {
            if (!room.HasNodeNavigation())
            {
                Debug.LogWarning($"Room {room.RoomName} has no node navigation configured.");
                return;
            }
            
            currentNavigationState = new DETowerNavigationState(room.StartingNodeId, room.StartingDirection);
            navigationStateStack.Clear();
            nodeRegistry = TowerSceneNavigationController.Instance.GetTowerNodeRegistry(room.RoomName);

            var startingNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var position = startingNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            // Spawning directly onto a section transition position raises the same event that
            // DidChangePosition raises after a move.
            if (position != null && position.IsSectionTransitionNode)
            {
                DETowerEvent.Sender.SendDidEnterTransitionNodeEvent(position.FacingDirection, startingNode.NodeId);
            }
        }

        /// <summary>
        /// Interaction stays disabled for the whole turn animation, and each early return below
        /// re-enables it before leaving. On success, the stack records the state after the turn,
        /// whose direction was assigned just above the push.
        /// </summary>
        public async UniTask TurnLeft()
        {
            if (!currentRoom || !currentRoom.HasNodeNavigation()) return;
            
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_movement_turn, 0.1f);
            towerController.DisableInteraction();
            towerController.SetNavigating(true);
            
            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            
            if (currentPosition == null || !currentPosition.CanTurnLeft)
            {
                Debug.LogWarning("Cannot turn left from current position");
                towerController.SetNavigating(false);
                towerController.EnableInteraction();
                return;
            }
            var fromDirection = currentNavigationState.currentDirection;
            // The position's left direction is the facing direction after the turn.
            // currentNavigationState.currentDirection is updated before the animation, so the
            // state already faces the new way when this check runs.
            var toDirection  = currentPosition.GetLeftDirection();
            currentNavigationState.currentDirection = toDirection;
            var newPosition = currentNode.GetPositionByDirection(toDirection);
            if (newPosition == null)
            {
                Debug.Log("im turning to a non existent position!");
                towerController.SetNavigating(false);
                towerController.EnableInteraction();
                return;
            }
            navigationStateStack.Push(new DETowerNavigationState(currentNavigationState.currentNodeId, currentNavigationState.currentDirection));
            
            // The true flag selects a counter-clockwise spin for 180-degree turns inside
            // AnimateCameraRotation.
            await AnimateCameraRotation(currentPosition.LeftTurnType, fromDirection, toDirection, true);
            
            DidChangePosition(newPosition, currentNode.NodeId);
            
            towerController.SetNavigating(false);
            towerController.EnableInteraction();
        }

        /// <summary>
        /// Follows the same lock, validate, animate and unlock sequence as TurnLeft. Here the
        /// history entry is pushed before the direction changes, so it records the state from
        /// before the turn.
        /// </summary>
        public async UniTask TurnRight()
        {
            if (!currentRoom || !currentRoom.HasNodeNavigation()) return;
            
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_movement_turn, 0.1f);
            towerController.DisableInteraction();
            towerController.SetNavigating(true);
            
            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            
            if (currentPosition == null || !currentPosition.CanTurnRight)
            {
                Debug.LogWarning("Cannot turn right from current position");
                towerController.SetNavigating(false);
                towerController.EnableInteraction();
                return;
            }
            navigationStateStack.Push(new DETowerNavigationState(currentNavigationState.currentNodeId, currentNavigationState.currentDirection));
            var fromDirection = currentNavigationState.currentDirection;
            var toDirection = currentPosition.GetRightDirection();
            currentNavigationState.currentDirection = toDirection;
            
            await AnimateCameraRotation(currentPosition.RightTurnType, fromDirection, toDirection, false);
            
            // The position for the new direction is looked up after the animation and passed
            // straight to DidChangePosition.
            var newPosition = currentNode.GetPositionByDirection(toDirection);
            
            DidChangePosition(newPosition, currentNode.NodeId);
            
            towerController.SetNavigating(false);
            towerController.EnableInteraction();
        }

        
        /// <summary>
        /// The state is moved to the forward node and its arrival direction before the animation
        /// starts. The source node and direction are therefore saved first and passed explicitly to
        /// AnimateCameraMovement.
        /// </summary>
        public async UniTask MoveForward()
        {
            if (!currentRoom || !currentRoom.HasNodeNavigation()) return;
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.tower_movement_forward, 0.1f);
            towerController.DisableInteraction();
            towerController.SetNavigating(true);
            
            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            
            if (currentPosition == null || !currentPosition.CanMoveForward)
            {
                Debug.LogWarning("Cannot move forward from current position");
                towerController.SetNavigating(false);
                towerController.EnableInteraction();
                return;
            }
            
            // The forward target must be a node of the current room; forward moves never cross
            // rooms here.
            var targetNode = currentRoom.GetNodeById(currentPosition.ForwardNodeId);
            if (targetNode == null)
            {
                Debug.LogError($"Target node {currentPosition.ForwardNodeId} not found");
                towerController.SetNavigating(false);
                towerController.EnableInteraction();
                return;
            }
            
            navigationStateStack.Push(new DETowerNavigationState(currentNavigationState.currentNodeId, currentNavigationState.currentDirection));
            
            var sourceNodeId = currentNavigationState.currentNodeId;
            var sourceNodeDirection = currentNavigationState.currentDirection;
            
            currentNavigationState.currentNodeId = currentPosition.ForwardNodeId;
            currentNavigationState.currentDirection = currentPosition.ForwardFacingDirection;
            
            await AnimateCameraMovement(sourceNodeId, currentPosition.ForwardNodeId, sourceNodeDirection, currentPosition.ForwardFacingDirection);
            
            // The position arrived at is the target node's entry for ForwardFacingDirection, which
            // was just written into the state.
            var targetPosition = targetNode.GetPositionByDirection(currentNavigationState.currentDirection);

            DidChangePosition(targetPosition, targetNode.NodeId);
            
            towerController.SetNavigating(false);
            towerController.EnableInteraction();
        }

        /// <summary>
        /// Runs after every successful turn or move. It executes the arrived position's actions,
        /// refreshes the beacon, flags section transitions to TowerSceneController through
        /// DETowerEvent, re-enables both turn directions and broadcasts the position change.
        /// </summary>
        private void DidChangePosition(DETowerNodePosition newPosition, string nodeId)
        {
            newPosition.ExecuteNodeActions();
            
            terminalTowerBeacon.DidChangeRoomPosition();
            if (newPosition.IsSectionTransitionNode)
            {
                DETowerEvent.Sender.SendDidEnterTransitionNodeEvent(newPosition.FacingDirection, nodeId);
            }
    
            disableTurnLeft = false;
            disableTurnRight = false;
            DETowerRoomEvent.Sender.SendChangedRoomPosition();
        }
        
        /// <summary>
        /// A pure query with no side effects. It returns true only when turning is not disabled and
        /// the current node has a position for the facing direction that allows a left turn.
        /// </summary>
        public bool CanTurnLeft()
        {
            if (disableTurnLeft || !currentRoom || !currentRoom.HasNodeNavigation()) return false;
            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            return currentPosition?.CanTurnLeft == true;
        }

        public bool CanTurnRight()
        {
            if (disableTurnRight || !currentRoom || !currentRoom.HasNodeNavigation()) return false;
            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            return currentPosition?.CanTurnRight == true;
        }

        public bool CanMoveForward()
        {
            if (!currentRoom || !currentRoom.HasNodeNavigation()) return false;
            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
            return currentPosition?.CanMoveForward == true;
        }
        
        /// <summary>
        /// The transition conditions are awaited for any existing position, even when it is not a
        /// transition node. The result is true only if the position is a transition node and its
        /// conditions pass.
        /// </summary>
        public async UniTask<bool> IsInSectionTransitionNode()
        {
            if (!currentRoom || !currentRoom.HasNodeNavigation()) 
                return false;

            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            var currentPosition = currentNode?.GetPositionByDirection(currentNavigationState.currentDirection);
    
            if (currentPosition == null) 
                return false;

            var canTransition = await currentPosition.EvaluateCanTransitionConditions();
    
            return currentPosition.IsSectionTransitionNode && canTransition;
        }

        /// <summary>
        /// Turns never change the node, so both transforms come from the current node id, differing
        /// only in direction. Without a camera or registry it returns at once, and the caller's
        /// turn completes with no animation.
        /// </summary>
        private async UniTask AnimateCameraRotation(DETowerTurnType turnType, DETowerDirection fromDirection, DETowerDirection toDirection, bool turnLeft)
        {
            CinemachineVirtualCamera mainCamera = TowerSceneNavigationController.Instance.GetMainCinemachineCamera();
            if (!mainCamera || !nodeRegistry) return;
            
            var fromTransform = nodeRegistry.GetTowerNodeTransformForNode(currentNavigationState.currentNodeId, fromDirection);
            var toTransform = nodeRegistry.GetTowerNodeTransformForNode(currentNavigationState.currentNodeId, toDirection);
            
            if (!fromTransform.transform || !toTransform.transform)
            {
                Debug.LogError($"Node transform not found for {currentNavigationState.currentNodeId}");
                return;
            }
            
            // Frames run from 0 to totalFrames inclusive with a 0.08 s wait after each. A
            // 90-degree turn therefore takes 5 steps (about 0.4 s), and any other turn type takes
            // 7 steps (about 0.56 s).
            int totalFrames = turnType == DETowerTurnType.Turn90 ? 4 : 6;
            
            Vector3 startEulers = fromTransform.transform.eulerAngles;
            Vector3 targetEulers = toTransform.transform.eulerAngles;
            Quaternion targetRot = Quaternion.Euler(targetEulers);
    
            for (int frame = 0; frame <= totalFrames; frame++)
            {
                float t = (float)frame / totalFrames;
        
                // Slerp always takes the shortest arc, so it cannot choose a side for an exact
                // half turn. The yaw is instead stepped linearly. For example, a left 180-degree
                // turn from yaw 0 at frame 3 of 6 gives t = 0.5 and yaw -90.
                if (turnType == DETowerTurnType.Turn180)
                {
                    // For 180° turns, we ALWAYS want to spin the full 180° in the specified direction
                    float directionMultiplier = turnLeft ? -180f : 180f;
                    
                    // Spin directly toward the target Y rotation using the full turn
                    float interpolatedY = startEulers.y + (directionMultiplier * t);
                    float interpolatedX = Mathf.LerpAngle(startEulers.x, targetEulers.x, t);
                    float interpolatedZ = Mathf.LerpAngle(startEulers.z, targetEulers.z, t);
            
                    mainCamera.transform.rotation = Quaternion.Euler(interpolatedX, interpolatedY, interpolatedZ);
                }
                else
                {
                    // 90° turns can use standard Slerp
                    Quaternion sourceRot = Quaternion.Euler(startEulers);
                    mainCamera.transform.rotation = Quaternion.Slerp(sourceRot, targetRot, t);
                }
        
                // At the last frame t is 1, so the field of view ends exactly at the target node's
                // value.
                mainCamera.m_Lens.FieldOfView = Mathf.Lerp(fromTransform.cameraVerticalFOV, toTransform.cameraVerticalFOV, t);
                await UniTask.Delay(System.TimeSpan.FromSeconds(0.08f));
            }
    
            // Snaps to the target rotation, since the 180-degree spin can end on a yaw that is
            // equivalent to the target but written differently.
            mainCamera.transform.rotation = targetRot;
        }
        
        /// <summary>
        /// Moves and rotates the camera together from the source node's view to the target node's
        /// view. It takes 6 steps of 0.08 s, from t = 0 to t = 1 in fifths.
        /// </summary>
        private async UniTask AnimateCameraMovement(string fromNodeId, string toNodeId, DETowerDirection fromDirection, DETowerDirection toDirection)
        {
            CinemachineVirtualCamera mainCamera = TowerSceneNavigationController.Instance.GetMainCinemachineCamera();
            // With no camera or registry, the state has already moved on and only the animation is
            // skipped.
            if (!mainCamera || !nodeRegistry) return;
            
            var fromTransform = nodeRegistry.GetTowerNodeTransformForNode(fromNodeId, fromDirection);
            var toTransform = nodeRegistry.GetTowerNodeTransformForNode(toNodeId, toDirection);
            
            if (!fromTransform.transform || !toTransform.transform)
            {
                Debug.LogError($"Node transforms not found: {fromNodeId} or {toNodeId}");
                return;
            }
            
            var startPos = fromTransform.transform.position;
            var endPos = toTransform.transform.position;
            var startRot = Quaternion.Euler(fromTransform.transform.eulerAngles);
            var endRot = Quaternion.Euler(toTransform.transform.eulerAngles);
            
            int totalFrames = 5; // Standard movement frames
            
            for (int frame = 0; frame <= totalFrames; frame++)
            {
                float t = (float)frame / totalFrames;
                mainCamera.transform.position = Vector3.Lerp(startPos, endPos, t);
                mainCamera.transform.rotation = Quaternion.Slerp(startRot, endRot, t);
                mainCamera.m_Lens.FieldOfView = Mathf.Lerp(fromTransform.cameraVerticalFOV, toTransform.cameraVerticalFOV, t);
                await UniTask.Delay(System.TimeSpan.FromSeconds(0.08f));
            }
            
            // Pins the exact end pose after the loop.
            mainCamera.transform.position = endPos;
            mainCamera.transform.rotation = endRot;
        }
        
        /// <summary>
        /// ContextMenu lets this be run from the component's inspector menu. It logs the first
        /// missing piece it meets, or else a summary of the current node, direction, available
        /// moves and history depth.
        /// </summary>
        [ContextMenu("Debug Current Position")]
        public void DebugCurrentPosition()
        {
            if (!currentRoom)
            {
                Debug.Log("No current room set");
                return;
            }
            
            if (!currentRoom.HasNodeNavigation())
            {
                Debug.Log($"Room {currentRoom.RoomName} has no node navigation configured");
                return;
            }
            
            if (currentNavigationState == null)
            {
                Debug.Log("Navigation state not initialized");
                return;
            }
            
            var currentNode = currentRoom.GetNodeById(currentNavigationState.currentNodeId);
            if (currentNode == null)
            {
                Debug.LogError($"Current node '{currentNavigationState.currentNodeId}' not found!");
                return;
            }
            
            var currentPosition = currentNode.GetPositionByDirection(currentNavigationState.currentDirection);
            if (currentPosition == null)
            {
                Debug.LogError($"No position found for direction {currentNavigationState.currentDirection} in node '{currentNavigationState.currentNodeId}'");
                return;
            }
            
            Debug.Log($"=== TOWER NAVIGATION DEBUG ===\n" +
                      $"Room: {currentRoom.RoomName}\n" +
                      $"Node ID: {currentNavigationState.currentNodeId}\n" +
                      $"Facing Direction: {currentNavigationState.currentDirection} ({(int)currentNavigationState.currentDirection}°)\n" +
                      $"\n--- Available Actions ---\n" +
                      $"Can Move Forward: {currentPosition.CanMoveForward}" + 
                      (currentPosition.CanMoveForward ? $" → Node: {currentPosition.ForwardNodeId}, Face: {currentPosition.FacingDirection}" : "") + "\n" +
                      $"Can Turn Left: {currentPosition.CanTurnLeft}" + 
                      (currentPosition.CanTurnLeft ? $" ({currentPosition.LeftTurnType}, will face {currentPosition.GetLeftDirection()})" : "") + "\n" +
                      $"Can Turn Right: {currentPosition.CanTurnRight}" + 
                      (currentPosition.CanTurnRight ? $" ({currentPosition.RightTurnType}, will face {currentPosition.GetRightDirection()})" : "") +
                      $"\n\n--- History ---\n" +
                      $"Previous Positions in Stack: {navigationStateStack.Count}\n" +
                      $"==============================");
        }

        #endregion
    }
}
