using System;
using Program.Minigames.SlowSpace.Projectiles;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Purpose            : Struct used within the SubWaveMetadata struct to set the enemy projectile types on a wave by wave basis.
/// Declared Variables : List of unlockable projectile types and their unlock thresholds, weights
/// </summary>


namespace Program.Minigames.SlowSpace
{
    [Serializable]
    public struct UnlockableProjectileType
    {
        public SSProjectileType projectileType;
        /// <summary>
        /// Nothing here limits the threshold or weight ranges. Any checks must happen where these
        /// entries are read.
        /// </summary>
        public int unlockScoreThreshold;
        public float weight;
    }
}
