/*
 * Serializable camera-zone effect: an effect kind plus its duration as a float.
 */
using System;
using UnityEngine;

namespace Program.NextRooms.CameraZones
{
    [Serializable]
    public struct CameraZoneEffect
    {
        public CameraZoneEffectType cameraZoneEffectType;
        public float effectDuration;
    }
}
