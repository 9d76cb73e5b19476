/*
 * Pairs a node ID and facing direction with a scene transform and a camera vertical field of view.
 */
using System;
using UnityEngine;

namespace Program.Tower.Navigation
{
    [Serializable]
    public class TowerNodeTransform
    {
        public string nodeId;
        public DETowerDirection nodeDirection;
        public Transform transform;
        public float cameraVerticalFOV = 60f;
    }
}
