/*
 * Runs the ship wheel interactable. When the wheel item file is in the inventory, choosing to use
 * it finishes this area. Start binds the dialogue options to methods, and InteractAction picks a
 * dialogue based on whether that file exists. UseWheel saves progress flags, spins the wheel model
 * through PlaySpin's four-stage DOTween sequence, completes the puzzle, unlocks an achievement and
 * then loads another scene. The wheel model's visibility comes from a persisted flag in
 * Initialize.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using OS.Daemon;
using Event;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Progress;
using Progress.Puzzles;
using Progress.SaveData.Tower;
using Program.NextRooms.Player;
using StringConstants;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Audio;
using Steam;
using Utils;

namespace Program.NextRooms.InteractableObjects.Guppy
{
    public class GuppyShipWheelController : NextRoomsInteractable
    {
        [SerializeField]
        private UnityEngine.Vector3 rotationAxis = UnityEngine.Vector3.forward;
        [SerializeField]
        private float rampUpDuration = DefaultRampUpDuration;
        [SerializeField]
        private float sustainDuration = DefaultSustainDuration;
        [SerializeField]
        private float slowDownDuration = DefaultSlowDownDuration;
        [SerializeField]
        private float totalSpinDegrees = DefaultSpinDegrees;
        [SerializeField]
        private GameObject shipWheelRef;

        [SerializeField]
        private string noWheelDialogueId = "ShipWheel_NoWheel";
        [SerializeField]
        private string wheelInInventoryDialogueId = "ShipWheel_WithWheel";
        [SerializeField]
        private string shipWheelFilePath = "inventory/shipWheel.img";

        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        /// <summary>
        /// Two full turns, 720 degrees.
        /// </summary>
        private const float DefaultSpinDegrees = 2f * 360f;
        private const float DefaultRampUpDuration = 1.2f;
        private const float DefaultSustainDuration = 2.0f;
        private const float DefaultSlowDownDuration = 3f;
        /// <summary>
        /// Extra rotation added past the slow-down stage and then undone by the settle step, so the
        /// net rotation still equals totalSpinDegrees.
        /// </summary>
        private const float OvershootDegrees = 15f;

        /// <summary>
        /// Kept so that starting a new spin can kill one that is still running.
        /// </summary>
        private DG.Tweening.Sequence wheelSequence;
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XGuppy_ShipWheel";

        public override void Initialize()
        {
            base.Initialize();
            // The wheel model shows only if it was placed in an earlier session.
            var hasPutWheelOnShipWheel = GuppyPersistenceRepository.Instance.GetHasPutWheelOnShipWheel();

            shipWheelRef.SetActive(hasPutWheelOnShipWheel);
        }

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            var useWheel = InteractableDialogues.GetDialogueById("UseWheel");
            dialogueActions.Add(useWheel, UseWheel);

            var onLeave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(onLeave, DismissInteractable);
        }

        /// <summary>
        /// Flags are saved before the animation, so progress is kept even if the scene changes
        /// mid-sequence. The scene load comes last, after the spin, message, puzzle completion,
        /// glitch and achievement.
        /// </summary>
        private async void UseWheel()
        {
            GuppyPersistenceRepository.Instance.SetHasPutShipWheel(true);
            GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(true);

            AudioController.PlayOneShot(FMODEvents.Instance.gup_evt_shipsWheel);
            await PlaySpin().ToUniTask();

            // Post Spin VFX and Steam achievement.
            DEPizarroEvent.Sender.SendSimpleMessageEvent(PizarroConstants.GUP_Placing_ShipWheel, DEPizarroAnimation.Mad, false);
            await UniTask.Delay(TimeSpan.FromSeconds(1.5f));

            // Marks the puzzle fetched here as complete.
            var mallPuzzle = ProgressController.Instance.GetPuzzle(DEPuzzleId.G_Maximus);
            ProgressController.Instance.SelfCompletePuzzle(mallPuzzle);

            PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(1f);
            
            await UniTask.Delay(TimeSpan.FromSeconds(0.8f));
            AudioController.PlayOneShot(FMODEvents.Instance.glitch3);
            
            // Unlocks the achievement only if it is not already unlocked.
            if(!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.GuppyBeaten))
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.GuppyBeaten);
            }
            
            DESceneUtils.LoadScene(OS.DEScene.GuppyPSOD);
        }

        public override async void InteractAction()
        {
            base.InteractAction();
            // Offers the use-wheel dialogue only while the wheel file is in the inventory.
            var wheelExists = await FileIO.FileExists(shipWheelFilePath);
            if (wheelExists)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(wheelInInventoryDialogueId),
                    dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(noWheelDialogueId),
                    dialogueActions);
            }
        }

        /// <summary>
        /// Starts the spin as a coroutine without waiting on it.
        /// </summary>
        public void PlaySpinButton() => StartCoroutine(PlaySpin());

        public IEnumerator PlaySpin()
        {
            shipWheelRef.SetActive(true);
            KillActiveSequence();
            // The three portions add up to 1. With the default 720 degrees, the stages turn 108,
            // 396 and 216+15=231 degrees, then settle back by -15, for a net of 720.
            float rampUpPortion = 0.15f;
            float sustainPortion = 0.55f;
            float slowDownPortion = 0.3f;
            float degreesRampUp = totalSpinDegrees * rampUpPortion;
            float degreesSustain = totalSpinDegrees * sustainPortion;
            float degreesSlowDown = totalSpinDegrees * slowDownPortion;
            // Normalizing the axis keeps its length from scaling the angles.
            Vector3 rampUpEnd = rotationAxis.normalized * degreesRampUp;
            Vector3 sustainEnd = rotationAxis.normalized * degreesSustain;
            Vector3 slowDownEnd = rotationAxis.normalized * (degreesSlowDown + OvershootDegrees);
            Vector3 settleBack = rotationAxis.normalized * -OvershootDegrees;

            wheelSequence = DOTween.Sequence();
            // LocalAxisAdd adds each rotation to the current one, so every stage carries on from
            // where the previous one stopped.
            wheelSequence.Append(shipWheelRef.transform.DOLocalRotate(rampUpEnd, rampUpDuration, RotateMode.LocalAxisAdd).SetEase(Ease.InCubic));
            wheelSequence.Append(shipWheelRef.transform.DOLocalRotate(sustainEnd, sustainDuration, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
            wheelSequence.Append(shipWheelRef.transform.DOLocalRotate(slowDownEnd, slowDownDuration, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuint));
            // A 0.4-second ease back that removes the overshoot.
            wheelSequence.Append(shipWheelRef.transform.DOLocalRotate(settleBack, 0.4f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutSine));
            // Links the sequence to the wheel object, so DOTween kills it if that object is
            // destroyed.
            wheelSequence.SetLink(shipWheelRef);
            // The coroutine ends when the sequence completes, which is what UseWheel awaits
            // through ToUniTask.
            yield return wheelSequence.WaitForCompletion();
        }

        private void KillActiveSequence()
        {
            // A finished or killed sequence is no longer active, so in that case the reference is
            // left as it is and is simply replaced.
            if (wheelSequence != null && wheelSequence.IsActive())
            {
                wheelSequence.Kill();
                wheelSequence = null;
            }
        }
    }
}
