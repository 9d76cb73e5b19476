/*
 * Timeline clip asset that sets up a TurnOnElevatorBehaviour with the elevator material, the
 * flicker cycle count and its random millisecond on and off ranges, and the length of the power-up
 * ramp that follows.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms {
    public class TurnOnElevatorAsset : PlayableAsset {
        [SerializeField] private Material elevatorMaterial;
        /// <summary>
        /// Counted in seconds, since the behaviour adds up Time.deltaTime against it, unlike the
        /// millisecond flicker fields below.
        /// </summary>
        [SerializeField] private float powerUpDuration = 200f;
        [SerializeField] private int flickerCount = 5;
        [SerializeField] private int minFlickerDurationMs = 50;
        [SerializeField] private int maxFlickerDurationMs = 150;
        [SerializeField] private int minFlickerDelayMs = 30;
        [SerializeField] private int maxFlickerDelayMs = 100;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<TurnOnElevatorBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.elevatorMaterial = elevatorMaterial;
            behaviour.powerUpDuration = powerUpDuration;
            behaviour.flickerCount = flickerCount;
            behaviour.minFlickerDurationMs = minFlickerDurationMs;
            behaviour.maxFlickerDurationMs = maxFlickerDurationMs;
            behaviour.minFlickerDelayMs = minFlickerDelayMs;
            behaviour.maxFlickerDelayMs = maxFlickerDelayMs;

            return playable;
        }
    }
}
