using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SODefinitions.Puzzle;
using SODefinitions.TerminalSO;
using UnityEngine;

// ==================== DATA MODELS ==================== //

namespace Program.Tower.Navigation
{
    /// <summary>
    /// Specific facing direction for a position at a node
    /// </summary>
    [Serializable]
    public class DETowerNodePosition
    {
        /// <summary>
        /// Directions are used as degree values: RotateDirection does arithmetic on the int, and
        /// the debug output prints them with °.
        /// </summary>
        [SerializeField] private DETowerDirection facingDirection;

        [SerializeField] private bool canMoveForward;
        // True if this node is the last node before the player transitions to the next section.
        [SerializeField] private bool isSectionTransitionNode;
        // Conditions that can be completed to allow you to move back/left/right, if null, then it is by default for the section.
        [SerializeField] private ConditionContainer canTransitionConditionsContainer;
        [SerializeField] private string forwardNodeId;
        [SerializeField] private DETowerDirection forwardFacingDirection;

        [SerializeField] private TerminalParameterSO forwardParameter;
        [SerializeField] private bool canTurnLeft;
        [SerializeField] private DETowerTurnType leftTurnType;

        [SerializeField] private bool canTurnRight;
        [SerializeField] private DETowerTurnType rightTurnType;

        // Actions to execute for activities at this node.
        [SerializeField] private ActionContainer nodeActions;
        
        public TerminalParameterSO ForwardParameter => forwardParameter;
        public DETowerDirection FacingDirection => facingDirection;
        public bool CanMoveForward => canMoveForward;
        public bool IsSectionTransitionNode => isSectionTransitionNode;
        public string ForwardNodeId => forwardNodeId;
        public DETowerDirection ForwardFacingDirection => forwardFacingDirection;
        public bool CanTurnLeft => canTurnLeft;
        public DETowerTurnType LeftTurnType => leftTurnType;
        public bool CanTurnRight => canTurnRight;
        public DETowerTurnType RightTurnType => rightTurnType;

        public DETowerDirection GetLeftDirection()
        {
            // Left turns are negative degrees. Facing 0 with Turn90 gives (0 - 90 + 360) % 360 =
            // 270.
            int degrees = leftTurnType == DETowerTurnType.Turn90 ? -90 : -180;
            return RotateDirection(facingDirection, degrees);
        }

        public DETowerDirection GetRightDirection()
        {
            // Facing 270 with Turn90 gives (270 + 90 + 360) % 360 = 0. A Turn180 reaches the same
            // direction either way; only the camera spin differs.
            int degrees = rightTurnType == DETowerTurnType.Turn90 ? 90 : 180;
            return RotateDirection(facingDirection, degrees);
        }

        private DETowerDirection RotateDirection(DETowerDirection current, int degrees)
        {
            // Adding 360 keeps the sum non-negative before the modulo. For example, 90 - 180 + 360
            // = 270, and 270 % 360 = 270.
            return (DETowerDirection)(((int)current + degrees + 360) % 360);
        }
        
        /// <summary>
        /// A missing container or a null list allows the transition.
        /// </summary>
        public async UniTask<bool> EvaluateCanTransitionConditions()
        {
            // If no condition is specified, allow the transition.
            if (!canTransitionConditionsContainer || canTransitionConditionsContainer.conditions == null)
                return true;

            // Wait for all conditions to complete. If any are false, transition will fail, otherwise, succeed.
            bool[] availableSections = await UniTask.WhenAll(
                canTransitionConditionsContainer.conditions.Select(condition => condition.Completed()));
            // An empty condition list also gives true, since All over no results is true. The
            // conditions run concurrently and every one must pass.
            bool isAvailable = availableSections.All(result => result);
            
            return isAvailable;
        }

        public void ExecuteNodeActions()
        {
            // A missing container or an empty list does nothing. Each action is started on
            // DECoroutineRunner and not awaited, so the actions run side by side.
            if (!nodeActions || nodeActions.actions.Count < 1)
                return;

            foreach (var nodeAction in nodeActions.actions)
            {
                DECoroutineRunner.Run(nodeAction.Execute());
            }
        }
    }

    /// <summary>
    /// One node (identified by NodeId) with 4 facing direction possibilities.
    /// </summary>
    [Serializable]
    public class DETowerNode
    {
        [SerializeField] private string nodeId;
        [SerializeField] private List<DETowerNodePosition> positions = new List<DETowerNodePosition>();

        public string NodeId => nodeId;

        public DETowerNodePosition GetPositionByDirection(DETowerDirection direction)
        {
            // Returns the first position with this direction, or null. A later duplicate for the
            // same direction is never reached.
            return positions.Find(p => p.FacingDirection == direction);
        }

        public bool HasPosition(DETowerDirection direction)
        {
            return GetPositionByDirection(direction) != null;
        }
    }

    /// <summary>
    /// Current node and facing direction of the player.
    /// </summary>
    [Serializable]
    public class DETowerNavigationState
    {
        public string currentNodeId;
        public DETowerDirection currentDirection;

        public DETowerNavigationState(string nodeId, DETowerDirection direction)
        {
            currentNodeId = nodeId;
            currentDirection = direction;
        }

        /// <summary>
        /// Callers take a copy so that turning and moving never change the stored positions, such
        /// as a room's transition positions.
        /// </summary>
        public DETowerNavigationState Clone()
        {
            return new DETowerNavigationState(currentNodeId, currentDirection);
        }
    }
}
