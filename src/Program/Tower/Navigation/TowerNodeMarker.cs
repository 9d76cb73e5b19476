using UnityEngine;

namespace Program.Tower.Navigation
{
    /// <summary>
    /// Simple helper that holds the nodeId.
    /// </summary>
    public class TowerNodeMarker : MonoBehaviour
    {
        /// <summary>
        /// Set in the inspector; NodeId exposes it read-only.
        /// </summary>
        [SerializeField] private string nodeId;
        public string NodeId => nodeId;
    }
}
