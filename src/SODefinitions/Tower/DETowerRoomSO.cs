/*
 * Describes one room of the tower: its name and section, the objects it contains, the terminal
 * commands it offers, the rooms reachable from it, the navigation state used when entering from
 * each other room, and a graph of navigation nodes with a starting node and direction. It derives
 * from Odin's SerializedScriptableObject, which makes Odin serialize the two Dictionary fields,
 * something Unity's own serializer does not do. Node lookup happens through GetNodeById and
 * HasNodeNavigation, since the node list itself has no public getter.
 */
using System.Collections.Generic;
using Models;
using OS;
using Program.Tower;
using Program.Tower.Navigation;
using SODefinitions.TerminalSO;
using Sirenix.OdinInspector;
using UnityEngine;
using Utils;

namespace SODefinitions.Tower
{
    [CreateAssetMenu(fileName = "TowerRoomSO", menuName = "Tower/TowerRoomSO", order = 1)]
    public class DETowerRoomSO : SerializedScriptableObject
    {
        [SerializeField] private DETowerRoomName roomName;
        [SerializeField] private List<TowerInteractableSO> interactables;
        [SerializeField] private List<TerminalCommandSO> availableCommands;
        /// <summary>
        /// Keys are strings and values are other room assets, so rooms can reference one another
        /// and form a graph.
        /// </summary>
        [SerializeField] private Dictionary<string, DETowerRoomSO> adjacentRooms;
        [SerializeField] private DETowerSection section;
        /// <summary>
        /// This dictionary is keyed by the room being left, and its value is the navigation state
        /// used when arriving here from that room.
        /// </summary>
        [SerializeField] private Dictionary<DETowerRoomName, DETowerNavigationState> roomTransitionPositions;
        [SerializeField] private List<DETowerNode> navigationNodes = new();
        [SerializeField] private string startingNodeId;
        [SerializeField] private DETowerDirection startingDirection;

        public DETowerRoomName RoomName => roomName;
        public List<TowerInteractableSO> Interactables => interactables;
        public List<TerminalCommandSO> AvailableCommands => availableCommands;
        public Dictionary<string, DETowerRoomSO> AdjacentRooms => adjacentRooms;
        public string StartingNodeId => startingNodeId;
        public Dictionary<DETowerRoomName, DETowerNavigationState> RoomTransitionPositions => roomTransitionPositions;
        public DETowerDirection StartingDirection => startingDirection;
        public DETowerSection Section => section;
        /// <summary>
        /// This path is built on every read from the tower directory constant, a "/", the enum
        /// member value of roomName and the stp file extension.
        /// </summary>
        public string RoomStpFilepath => StringConstants.FileSysConstants.Admin.TowerStpFilepath + "/" + roomName.GetEnumMemberValue() + DEFileType.stp.GetExtension();

        /// <summary>
        /// List.Find scans the nodes in order and returns the first match, or the default value if
        /// no NodeId matches, so later nodes with the same ID are never returned.
        /// </summary>
        public DETowerNode GetNodeById(string nodeId)
        {
            return navigationNodes.Find(n => n.NodeId == nodeId);
        }

        /// <summary>
        /// The property pattern returns false both when the list is null and when it is empty.
        /// </summary>
        public bool HasNodeNavigation()
        {
            return navigationNodes is { Count: > 0 };
        }

    }
}
