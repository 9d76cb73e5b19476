using System;
using UnityEngine;
using Program.Minigames.SlowSpace.Projectiles;

namespace Program.Minigames.SlowSpace.Wave
{
    [Serializable]
    public struct WormHoleWaveMetadata
    {
        public float waveDuration; //How long are the waves of this wormhole?
        public int enemyCount;
        /// <summary>
        /// Each wormhole wave holds a single projectile type, not a weighted list.
        /// </summary>
        public SSProjectileType projectileType;
    }
}
