/*
 * Shared base for mall roomie NPCs. It is a directional interactable with no interaction animation
 * and holds the serialized references that subclasses use. It reports when a collider enters or
 * leaves its trigger, and it refreshes its name-tag icon when a mall event names its roomie. It
 * subscribes to the mall observer in Initialize and unsubscribes in OnDestroy.
 * RotateTowardsQuaternionSmooth is the helper that subclasses fire to turn the body.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using UnityEngine;

namespace Program.NextRooms.Roomies
{
    public class RoomieNPCController : NextRoomsInteractable, IDESubscriber<DEMallEvent>
    {
        [Header("General References")]
        [SerializeField]
        protected DERoomie roomie;

        [SerializeField]
        protected RoomieNameTagController tagController;

        [SerializeField]
        protected Transform conversationTransform;
        [SerializeField]
        protected Transform roomieBodyTransform;

        [SerializeField]
        protected NextRoomsCharacterAnimationController animationController;

        [Header("Rendering Settings")]
        [SerializeField]
        private Renderer roomieBodyRenderer;

        [SerializeField]
        private Renderer roomieHeadRenderer;

        private MaterialPropertyBlock roomiePropertyBlock;
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");
        private static readonly int Glitch = Shader.PropertyToID("_Glitch");

        [Header("UI Settings")]
        [SerializeField]
        protected Transform npcTagTransform;

        [Header("Animation Settings")]
        [SerializeField]
        protected float rotationSpeed = 5f;
        [SerializeField]
        protected float maxRotationAngle = 60f;
        [SerializeField]
        protected bool onlyYAxis = true;

        protected override NextRoomsInteractableType InteractableType =>
            NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "MontsMovie";

        public override void Initialize()
        {
            base.Initialize();

            DEMallObserver.Instance.AddSubscriber(this, false);
        }

        private void OnDestroy()
        {
            DEMallObserver.Instance.DeleteSubscriber(this);
        }

        public override void ToggleInteractionShader(bool toggle)
        {
        }

        public Vector3 GetUITagPosition() => npcTagTransform.position;

        private void OnTriggerEnter(Collider other)
        {
            Debug.Log($"Roomie Found {roomie}");
            // Tells listeners that this roomie is in range; OnTriggerExit sends the same event
            // with false.
            DERoomieEvent.Sender.SendProximityRommieEvent(this, true);
        }

        private void OnTriggerExit(Collider other)
        {
            Debug.Log($"Roomie Is not longer in range {roomie}");
            DERoomieEvent.Sender.SendProximityRommieEvent(this, false);
        }

        public void ReceiveMessage(DEMallEvent mallEvent)
        {
            // Events for other roomies are ignored; for a match, the icon follows whether any
            // conversation is still available.
            if (mallEvent.Roomie == roomie)
            {
                var availableConversations = Progress.SaveData.NextRoomsPersistenceRepository.Instance
                    .GetAvailableConversationsByRoomie(roomie);
                tagController.SetHasCutscenesIcon(availableConversations.Any());


            }
        }

        /// <summary>
        /// Each frame it slerps the body by the fraction Time.deltaTime * speed of the remaining
        /// turn until the body is within epsilon degrees, then snaps to the target. At 60 fps with
        /// speed 5 that fraction is about 8% per frame, so a 90 degree turn takes roughly 78
        /// frames. A fraction of 1 or more reaches the target in one step, because Slerp clamps it.
        /// </summary>
        protected async UniTask RotateTowardsQuaternionSmooth(Quaternion rotation, float speed = 5f, float epsilon = 0.1f)
        {
            // A destroyed body transform compares as false, which ends the loop and skips the
            // final snap.
            while (roomieBodyTransform && Quaternion.Angle(roomieBodyTransform.rotation, rotation) > epsilon)
            {
                // Check have we been destroy as well
                if (!roomieBodyTransform)
                {
                    break;
                }
                roomieBodyTransform.rotation = Quaternion.Slerp(
                        roomieBodyTransform.rotation,
                        rotation,
                        Time.deltaTime * speed
                );
                // Waits one frame so that the turn spreads over time instead of finishing in a
                // single call.
                await UniTask.Yield();
            }

            if (roomieBodyTransform)
            {
                roomieBodyTransform.rotation = rotation;
            }
        }
    }
}
