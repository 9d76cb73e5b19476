/*
 * Drives the player character's Animator for scripted NextRooms actions and stages the sequence
 * where the player receives an item. Fire-and-forget triggers go through PlayAnimation, awaited
 * ones through PlayAnimationAndWait, and the Talk and Listen flags through SetBoolAnimation.
 * PlayGetItemAnimation turns the player toward the active camera, holds the GetItem pose and
 * spawns a copy of the item's prefab in hand. FinishGetItemAnimation must follow it, because it
 * removes that copy and turns the player back using the rotation the first call saved. Item
 * prefabs are matched to enum values once, in Awake.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Sirenix.OdinInspector;
using Audio;
using DG.Tweening;


namespace Program.NextRooms.Player
{
    public class NextRoomsCharacterAnimationController : SerializedMonoBehaviour
    {
        [SerializeField] private Animator playerAnimator;
        [SerializeField] private PlayerKeyMovementController playerKeyMovementController;
        [SerializeField] private Transform getItemTransform;

        /// <summary>
        /// Filled in Awake from playerItemsReferences; an item with no matching list entry has no
        /// key, so nothing is spawned for it.
        /// </summary>
        private Dictionary<DENextRoomsPlayerAvailableItems, GameObject> itemReferences;
        /// <summary>
        /// Position i pairs with the i-th value Enum.GetValues returns for the item enum, so
        /// reordering either side changes which prefab each item shows.
        /// </summary>
        [SerializeField] private List<GameObject> playerItemsReferences;

        [SerializeField] private Renderer playerRenderer;
        [SerializeField] private Renderer playerHeadRenderer;
        /// <summary>
        /// The copy spawned by PlayGetItemAnimation and destroyed by FinishGetItemAnimation; null
        /// while nothing is held.
        /// </summary>
        private GameObject itemRef;

        /// <summary>
        /// Property and parameter IDs are hashed once here so each Animator or material call skips
        /// the string lookup.
        /// </summary>
        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");
        private static readonly int Interact = Animator.StringToHash("Interact");
        private static readonly int FinishInteract = Animator.StringToHash("FinishInteract");
        private static readonly int Pickup = Animator.StringToHash("PickupItem");
        private static readonly int Wave = Animator.StringToHash("Wave");
        private static readonly int Talk = Animator.StringToHash("Talk");
        private static readonly int GetItem = Animator.StringToHash("GetItem");
        private static readonly int OpenDoor = Animator.StringToHash("OpenDoor");
        private static readonly int BackToIdle = Animator.StringToHash("BackToIdle");
        private static readonly int StandUp = Animator.StringToHash("StandUp");
        private static readonly int FallDown = Animator.StringToHash("FallDown");
        private static readonly int Listen = Animator.StringToHash("Listen");
        
        private void Awake()
        {
            BuildDictionariesFromLists();
        }

        private void Start()
        {
            // Both renderers are needed; if either is unassigned, _Dissolve keeps whatever value
            // the materials already have.
            if (!playerRenderer || !playerHeadRenderer) return;
            
            var propertyBlock = new MaterialPropertyBlock();
            // The block is read from the body renderer only, so the head receives a copy of the
            // body's overrides together with _Dissolve set to 0.
            playerRenderer.GetPropertyBlock(propertyBlock);
            
            propertyBlock.SetFloat(Dissolve, 0);

            playerRenderer.SetPropertyBlock(propertyBlock);
            playerHeadRenderer.SetPropertyBlock(propertyBlock);
        }

        private void BuildDictionariesFromLists()
        {
            // Enum.GetValues returns the values sorted by underlying value; with five enum values
            // and a list of three prefabs, the first three values get entries and the last two get
            // none, while extra list entries are ignored.
            var itemValues = (DENextRoomsPlayerAvailableItems[])Enum.GetValues(typeof(DENextRoomsPlayerAvailableItems));
            itemReferences = new Dictionary<DENextRoomsPlayerAvailableItems, GameObject>();
            for (int i = 0; i < itemValues.Length; i++)
            {
                var item = itemValues[i];
                if (i < playerItemsReferences.Count)
                    itemReferences[item] = playerItemsReferences[i];
            }
            
        }

        public void PlayAnimation(DENextRoomsPlayerAnimation playerAnimation)
        {
            switch (playerAnimation)
            {
                case DENextRoomsPlayerAnimation.Interact:
                    // A trigger stays set until a transition consumes it, so the opposite trigger
                    // is cleared first; otherwise a leftover FinishInteract could end the new
                    // interaction straight away, and the reverse for Interact.
                    playerAnimator.ResetTrigger(FinishInteract);
                    playerAnimator.SetTrigger(Interact);
                    break;
                case DENextRoomsPlayerAnimation.FinishInteract:
                    playerAnimator.ResetTrigger(Interact);
                    playerAnimator.SetTrigger(FinishInteract);
                    break;
                case DENextRoomsPlayerAnimation.PickupItem:
                    playerAnimator.SetTrigger(Pickup);
                    break;
                case DENextRoomsPlayerAnimation.Wave:
                    playerAnimator.SetTrigger(Wave);
                    break;
                case DENextRoomsPlayerAnimation.OpenDoor:
                    playerAnimator.SetTrigger(OpenDoor);
                    break;
                case DENextRoomsPlayerAnimation.FallDown:
                    playerAnimator.SetTrigger(FallDown);
                    break;
                case DENextRoomsPlayerAnimation.StandUp:
                    playerAnimator.SetTrigger(StandUp);
                    break;
                // Talk and Listen are bool parameters handled by SetBoolAnimation; they, like any
                // value not listed, throw here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(playerAnimation), playerAnimation, null);
            }
        }

        /// <summary>
        /// Written by PlayGetItemAnimation before it turns the player and read by
        /// FinishGetItemAnimation; a second PlayGetItemAnimation before the finish overwrites it
        /// with the already turned rotation.
        /// </summary>
        Quaternion previousPlayerRotation;

        public async UniTask PlayGetItemAnimation(DENextRoomsPlayerAvailableItems item,bool isPolaroid = false)
        {
            previousPlayerRotation = playerKeyMovementController.transform.rotation;

            // The turn completes before the sound and pose start, so the item is shown toward the
            // camera.
            await playerKeyMovementController.RotateToActiveCameraSmooth();

            if (isPolaroid)
            {
                // isPolaroid only picks the sound; the pose and item spawning are the same either
                // way.
                AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_roomieAdded, transform);
            }
            else
            {
                AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_pickupItem, transform);
            }

            // Uses the parameter name string, not the cached GetItem hash; FinishGetItemAnimation
            // clears the same bool through the hash.
            await playerAnimator.SetBoolAndWaitForAnimation("GetItem", true);

            // For an unmapped item currentItemRef stays null, and the Unity null check below then
            // skips spawning.
            itemReferences.TryGetValue(item, out var currentItemRef);
            
            if (currentItemRef)
            {
                // Parented to the character so it follows it; position and rotation come from
                // getItemTransform in world space, while its local scale is copied as a raw value.
                itemRef = Instantiate(currentItemRef, getItemTransform.position, getItemTransform.rotation, transform);
                itemRef.transform.localScale = getItemTransform.localScale;
            }
        }

        public async UniTask FinishGetItemAnimation()
        {
            if (itemRef)
            {
                // Destroy removes the object at the end of the frame, so the field is nulled now
                // to stop a later check from seeing it.
                Destroy(itemRef);
                itemRef = null;
            }

            // Clearing the bool lets the animator leave the held pose, and the Pickup trigger then
            // plays the stowing motion.
            playerAnimator.SetBool(GetItem, false);
            playerAnimator.SetTrigger(Pickup);
            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_storeInPocket, transform);
            // The returned task completes only after the player has turned back to the rotation
            // saved before the item was shown.
            await playerKeyMovementController.RotateTowardsQuaternionSmooth(previousPlayerRotation, 5f, 0.1f);
        }

        /// <summary>
        /// Unlike PlayAnimation it passes string names, has no OpenDoor case so OpenDoor throws
        /// here, and does not clear Interact and FinishInteract against each other.
        /// </summary>
        public async UniTask PlayAnimationAndWait(DENextRoomsPlayerAnimation playerAnimation)
        {
            switch (playerAnimation)
            {
                case DENextRoomsPlayerAnimation.Interact: 
                    await playerAnimator.TriggerAndWaitForAnimation("Interact");
                    break;
                case DENextRoomsPlayerAnimation.FinishInteract: 
                    await playerAnimator.TriggerAndWaitForAnimation("FinishInteract");
                    break;
                case DENextRoomsPlayerAnimation.PickupItem:
                    await playerAnimator.TriggerAndWaitForAnimation("PickupItem");
                    break;
                case DENextRoomsPlayerAnimation.Wave:
                    await playerAnimator.TriggerAndWaitForAnimation("Wave");
                    break;
                case DENextRoomsPlayerAnimation.FallDown:
                    await playerAnimator.TriggerAndWaitForAnimation("FallDown");
                    break;
                case DENextRoomsPlayerAnimation.StandUp:
                    await playerAnimator.TriggerAndWaitForAnimation("StandUp");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(playerAnimation), playerAnimation, null);
            }
        }

        /// <summary>
        /// Only Talk and Listen are bools; every other value throws, and each flag stays set until
        /// called again with false.
        /// </summary>
        public void SetBoolAnimation(DENextRoomsPlayerAnimation playerAnimation, bool value)
        {
            switch (playerAnimation)
            {
                case DENextRoomsPlayerAnimation.Talk:
                    playerAnimator.SetBool(Talk, value);
                    break;
                case DENextRoomsPlayerAnimation.Listen:
                    playerAnimator.SetBool(Listen, value);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(playerAnimation), playerAnimation, null);
            }
        }
        
        /// <summary>
        /// Fired as a plain trigger, so it only has an effect if the controller has a transition on
        /// BackToIdle from the current state.
        /// </summary>
        public void GoBackToIdle()
        {
            playerAnimator.SetTrigger(BackToIdle);
        }
    }
}
