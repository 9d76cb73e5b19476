/*
 * An editor-created asset that holds the list of wave definitions making up one wormhole level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Program.Minigames.SlowSpace.Wave
{
    [CreateAssetMenu(fileName = "WormHoleLevelMetadata", menuName = "MiniGames/WormHole/LevelMetadata", order = 1)]
    public class WormHoleLevelMetadata : ScriptableObject
    {
        [SerializeField] public List<WormHoleWaveMetadata> waves;
    }
}
