/*
 * Timeline clip that walks the player to a scene transform. The asset resolves the destination and
 * an optional speed. When the clip starts, the behaviour runs the movement coroutine on
 * DECoroutineRunner and smoothly turns the player toward the destination's rotation.
 */
namespace Cutscene.FullScreenSequence
{
    using Cysharp.Threading.Tasks;
    using Program.NextRooms.Player;
    using System;
    using UnityEngine;
    using UnityEngine.Playables;

    [Serializable]
    public class MovePlayerToLocationAsset : PlayableAsset
    {
        [SerializeField] private ExposedReference<Transform> destination;
        [SerializeField] private float customSpeed = -1;
        [SerializeField] private bool useCustomSpeed;
        
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<MovePlayerToLocationBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.Destination = destination.Resolve(graph.GetResolver());
            // When useCustomSpeed is off, CustomSpeed keeps the float default of 0, not the
            // serialized default of -1.
            if (useCustomSpeed) behaviour.CustomSpeed = customSpeed;
            return playable;
        }
    }

    public class MovePlayerToLocationBehaviour : PlayableBehaviour
    {
        public Transform Destination;
        public float CustomSpeed;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var finderObject = UnityEngine.Object.FindObjectOfType<PlayerMovementController>();
            if (finderObject && Application.isPlaying)
            {
                // The coroutine runs on DECoroutineRunner, not on a component of this clip, and
                // the call does not wait for it.
                DECoroutineRunner.Instance.StartCoroutine(finderObject.MoveToLocation(Destination.position, false, CustomSpeed));

                // Retrieving the target's rotation
                Quaternion targetRotation = Destination.rotation;

                // The rotation starts at the same time as the move, so the turn and the walk
                // overlap.
                finderObject.RotateTowardsQuaternionSmooth(targetRotation).Forget();
            }
        }
    }
}
