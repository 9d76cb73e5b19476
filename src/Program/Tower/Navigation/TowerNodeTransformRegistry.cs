/*
 * Indexes the inspector-filled list of node transforms by node ID and facing direction, so callers
 * can fetch one entry per pair. The index is built in Awake, so lookups must come after it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Program.Tower.Navigation
{
    public class TowerNodeTransformRegistry : MonoBehaviour
    {
        [SerializeField] private List<TowerNodeTransform> nodeTransforms = new List<TowerNodeTransform>();
        private Dictionary<(string nodeId, DETowerDirection direction), TowerNodeTransform> nodeLookup;

        private void Awake()
        {
            // ToDictionary throws if two entries share the same node ID and direction, so each
            // pair must appear only once in the list.
            nodeLookup = nodeTransforms.ToDictionary(
                nt => (nodeId: nt.nodeId, direction: nt.nodeDirection), 
                nt => nt);
        }

        public TowerNodeTransform GetTowerNodeTransformForNode(string nodeId, DETowerDirection direction)
        {
            // Returns null when no entry matches the pair.
            return nodeLookup.GetValueOrDefault((nodeId, direction));
        }
    }
}
