/*
 * Runs a trash-can interactable whose look and dialogue follow saved progress and whether a
 * fishing-lure file exists in the inventory. Initialize reads these and sets which of the trash
 * and lure objects show. InteractAction reads them again and picks one of four dialogues. Two
 * public coroutines play a burn animation: switch camera, grow particles, hold, shrink them,
 * return to the previous camera, then send a dialogue. The success one also swaps the trash for
 * the lure, clears the saved full flag and runs an action container. Every dialogue carries
 * dialogueActions, built in Start, so picking "Leave" dismisses the interactable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event.NextRooms;
using Files;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Progress.SaveData.Tower;
using SODefinitions.Puzzle;
using UnityEngine;
using Windows;

namespace Program.NextRooms.InteractableObjects.Guppy
{
    public class GuppyTrashCanController : NextRoomsInteractable
    {
        /// <summary>
        /// Run by the success animation after the full flag is cleared and before the success
        /// dialogue, which waits for it.
        /// </summary>
        [SerializeField] private ActionContainer burningFilesActionContainer;

        /// <summary>
        /// Their scene scale is read in Initialize as the scale-in target, so they must be at full
        /// size when Initialize runs.
        /// </summary>
        [SerializeField] private GameObject successfulBurnParticles;
        [SerializeField] private GameObject failedBurnParticles;

        [SerializeField] private GameObject fireSpriteRef;

        /// <summary>
        /// Shown when the can is full or shouldShowTrash is set, and during the success animation
        /// until the lure replaces it.
        /// </summary>
        [SerializeField] private GameObject trashRef;
        /// <summary>
        /// Shown once the painting is burned and until the lure is inserted or its file is in the
        /// inventory.
        /// </summary>
        [SerializeField] private GameObject fishingLureRef;

        /// <summary>
        /// Camera both animations switch to; GoToPreviousCamera brings the view back afterwards.
        /// </summary>
        [SerializeField] private string animationCameraId;

        [SerializeField] private string emptyTrashCanDialogueId = "GuppyTrashCan_EmptyTrashCan";
        [SerializeField] private string fullTrashCanDialogueId = "GuppyTrashCan_FullTrashCan";
        [SerializeField] private string itemOnTrashCanDialogueId = "GuppyTrashCan_ItemOnTrash";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string unsuccessfulBurnDialogueId = "GuppyTrashCan_UnsuccessfulBurn";
        [SerializeField] private string successfulBurnDialogueId = "GuppyTrashCan_SuccessfulBurn";

        [SerializeField] private string afterFishingLureDialogueId = "GuppyTrashCan_AfterFishingLure";

        /// <summary>
        /// Scale-in timing and ease are shared by the success and failed animations.
        /// </summary>
        [SerializeField] private float scaleInDuration = .5f;
        [SerializeField] private Ease scaleInEase = Ease.OutBack;
        /// <summary>
        /// Not serialized despite the header; Initialize fills both target scales from the particle
        /// objects.
        /// </summary>
        [Header("Scale In")] private Vector3 successTargetScale;
        private Vector3 failedTargetScale;

        /// <summary>
        /// Only the success sequence uses this hold; the failed one holds for a fixed 1 second.
        /// </summary>
        [Header("Idle")] [SerializeField] private float idleDuration = 3f;

        [Header("Scale Out")] [SerializeField] private Vector3 endScale = Vector3.zero;
        [SerializeField] private float scaleOutDuration = 1f;
        [SerializeField] private Ease scaleOutEase = Ease.InCubic;

        /// <summary>
        /// Holds the last tween started; each animation overwrites it, and SetLink kills it if its
        /// particle object is destroyed.
        /// </summary>
        private Sequence sequence;

        /// <summary>
        /// Passed with every conversation event so the dialogue system can call the bound action
        /// for a chosen line.
        /// </summary>
        private readonly Dictionary<Models.NextRooms.DENextRoomsDialogue, Action> dialogueActions = new();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XGuppy_TrashCan";

        /// <summary>
        /// Forces the trash visible whatever the saved full flag says.
        /// </summary>
        [SerializeField] private bool shouldShowTrash = false;


        /// <summary>
        /// Async void: the scale capture and visibility setup run only after the file check
        /// finishes, so nothing awaits them.
        /// </summary>
        public async override void Initialize()
        {
            base.Initialize();

            bool isTrashCanFull = GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull();
            bool hasSetPaintingOnFire = GuppyPersistenceRepository.Instance.HasSetPaintingOnFire();
            bool hasInsertedFishingLure = GuppyPersistenceRepository.Instance.HasInsertedFishingLure();
            bool fishingLureIsInInventory =
                await FileIO.FileExists("inventory/fishingLure.img", Progress.DEUser.NotSet);

            // Captured before any animation, because both animations set the scale to zero before
            // growing it back to this value.
            successTargetScale = successfulBurnParticles.gameObject.transform.localScale;
            failedTargetScale = failedBurnParticles.gameObject.transform.localScale;

            trashRef.SetActive(shouldShowTrash || isTrashCanFull);
            // Example: painting burned, lure not inserted, no lure file, so the lure shows; once
            // the file exists it stays hidden.
            fishingLureRef.SetActive(hasSetPaintingOnFire && !hasInsertedFishingLure && !fishingLureIsInInventory);
        }

        /// <summary>
        /// Binding once here matters because Dictionary.Add throws if the same dialogue key is
        /// added twice.
        /// </summary>
        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            var leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        /// <summary>
        /// Priority is lure handled, then painting burned, then full, then empty; e.g. burned and
        /// full picks the item-on-trash dialogue.
        /// </summary>
        public async override void InteractAction()
        {
            base.InteractAction();

            bool isTrashCanFull = GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull();
            bool hasSetPaintingOnFire = GuppyPersistenceRepository.Instance.HasSetPaintingOnFire();
            bool hasInsertedFishingLure = GuppyPersistenceRepository.Instance.HasInsertedFishingLure();
            bool fishingLureIsInInventory =
                await FileIO.FileExists("inventory/fishingLure.img", Progress.DEUser.NotSet);

            if (hasInsertedFishingLure || fishingLureIsInInventory)
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(afterFishingLureDialogueId),
                    dialogueActions);
            }
            else if (hasSetPaintingOnFire)
            {
                // Both the item and full branches record that the full can has been seen; the
                // other two branches do not.
                GuppyPersistenceRepository.Instance.SetHasSeenFullTrashCan(true);
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(itemOnTrashCanDialogueId), dialogueActions);
            }
            else if (isTrashCanFull)
            {
                GuppyPersistenceRepository.Instance.SetHasSeenFullTrashCan(true);
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(fullTrashCanDialogueId),
                    dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(emptyTrashCanDialogueId),
                    dialogueActions);
            }
        }

        /// <summary>
        /// Plays while the Mall window is unfocused. The trash is shown for the burn and swapped
        /// for the lure while the particles are at full size.
        /// </summary>
        public IEnumerator PlaySuccessAnimation()
        {
            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            mallWindow?.FocusWindow(false);

            trashRef.SetActive(true);
            CameraZoneManager.Instance.SwitchActiveCamera(animationCameraId);
            // Short pause after the camera switch before the particles appear.
            yield return new WaitForSeconds(.1f);

            // Zeroed before activation so the particles grow from nothing rather than flash at
            // full size.
            successfulBurnParticles.transform.localScale = Vector3.zero;
            successfulBurnParticles.SetActive(true);

            sequence = DOTween.Sequence()
                .Append(successfulBurnParticles.transform.DOScale(successTargetScale, scaleInDuration)
                    .SetEase(scaleInEase))
                .AppendInterval(idleDuration)
                .AppendCallback(() =>
                {
                    trashRef.SetActive(false);
                    fishingLureRef.SetActive(true);
                })
                .Append(successfulBurnParticles.transform.DOScale(endScale, scaleOutDuration)
                    .SetEase(scaleOutEase))
                .SetLink(successfulBurnParticles)
                .SetAutoKill(true);
            // The sequence is auto-killed after completing, so nothing else should reuse it.
            yield return sequence.WaitForCompletion();

            successfulBurnParticles.SetActive(false);
            yield return new WaitForSeconds(1f);
            CameraZoneManager.Instance.GoToPreviousCamera(false);

            // Clearing the flag means the next Initialize hides the trash unless shouldShowTrash
            // is set.
            GuppyPersistenceRepository.Instance.SetIsGuppyTrashCanFull(false);

            yield return burningFilesActionContainer.RunActionsAsCoroutine();

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(successfulBurnDialogueId),
                dialogueActions);
        }

        /// <summary>
        /// Failed version: touches neither trash, lure nor saved flags, and holds the particles for
        /// a fixed 1 second.
        /// </summary>
        public IEnumerator PlayFailedAnimation()
        {
            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            mallWindow?.FocusWindow(false);

            CameraZoneManager.Instance.SwitchActiveCamera(animationCameraId);
            failedBurnParticles.SetActive(true);

            failedBurnParticles.transform.localScale = Vector3.zero;
            failedBurnParticles.SetActive(true);

            sequence = DOTween.Sequence()
                .Append(failedBurnParticles.transform.DOScale(failedTargetScale, scaleInDuration).SetEase(scaleInEase))
                .AppendInterval(1)
                .Append(failedBurnParticles.transform.DOScale(endScale, scaleOutDuration).SetEase(scaleOutEase))
                .SetLink(failedBurnParticles)
                .SetAutoKill(true);
            yield return sequence.WaitForCompletion();

            failedBurnParticles.SetActive(false);

            yield return new WaitForSeconds(1f);
            CameraZoneManager.Instance.GoToPreviousCamera(false);

            DEMallEvent.Sender.SendConversationEvent(
                InteractableDialogues.GetDialogueById(unsuccessfulBurnDialogueId), dialogueActions);
        }

        /// <summary>
        /// Starts the matching coroutine on this component, so the animation stops if the object is
        /// disabled.
        /// </summary>
        private void ShowTrashCanAnimation(bool isSuccessAnimation)
        {
            StartCoroutine(isSuccessAnimation ? PlaySuccessAnimation() : PlayFailedAnimation());
        }
    }
}
