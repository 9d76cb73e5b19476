/*
 * Elevator interactable for a full-screen sequence that walks the player into the elevator, plays
 * its door animations and sound, shows a dialogue line, then reports the interaction to
 * FullScreenSequenceManager. InteractAction switches camera, clears interaction UI and existing
 * floating text, and awaits UseElevator, which runs every step in order with fixed delays. The
 * elevator's look is driven through three shader floats on elevatorMaterial: Initialize sets it
 * dark and going down, and SetElevatorLight, SetElevatorGoingDown and AnimateElevatorLight change
 * it from outside.
 */
using System;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using OS.FullScreenSequence.Main;
using OS.FullScreenSequence.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using UnityEngine;
using Utils;

namespace OS.FullScreenSequence.Interactable
{
    public class FSSElevatorController : NextRoomsInteractable
    {
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XMaxCrashSequence_FSSElevator";
        
        [SerializeField] private Animator elevatorAnimator;
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;
        [SerializeField] private Transform outsideElevatorDestination;
        [SerializeField] private Transform insideElevatorDestination;
        [SerializeField] private Collider elevatorCollider;
        [SerializeField] private Material elevatorMaterial;
        
        private PlayerControls fullScreenSequenceControls;
        private string deDaemonHeaderId = "DEConfront_Header_DEDaemon";
        private string fullScreenElevatorDialogueId = "Conversation_DEConfront_63";
        
        /// <summary>
        /// Shader property ids are resolved once and shared by all instances, avoiding string
        /// lookups on each SetFloat.
        /// </summary>
        private static readonly int LightLevel = Shader.PropertyToID("_LightLevel");
        private static readonly int GoingDown = Shader.PropertyToID("_GoingDown");
        private static readonly int Power = Shader.PropertyToID("_Power");

        public override void Initialize()
        {
            base.Initialize();
            
            elevatorMaterial.SetFloat(LightLevel, 0f);
            elevatorMaterial.SetFloat(GoingDown, 1f);
        }
        
        public void SetElevatorLight(float lightLevel)
        {
            elevatorMaterial.SetFloat(LightLevel, lightLevel);
        }
        
        public void SetElevatorGoingDown(bool isGoingDown)
        {
            elevatorMaterial.SetFloat(GoingDown, isGoingDown ? 1f : 0f);
        }
        
        /// <summary>
        /// Ramps _LightLevel from 0 to 1 over duration seconds, one step per frame; with duration
        /// 1, a frame where elapsed reaches 0.25 sets 0.25. Power and GoingDown are forced to 1
        /// first.
        /// </summary>
        public async UniTask AnimateElevatorLight(float duration = 1f)
        {
            var elapsed = 0f;
            
            elevatorMaterial.SetFloat(Power, 1f);
            elevatorMaterial.SetFloat(LightLevel, 0f);
            elevatorMaterial.SetFloat(GoingDown, 1f);

            AudioController.PlayFSS3DOneshot(FMODEvents.Instance.nr_elevatorDoorLight, transform);
            
            // A duration of zero or less skips the loop, so the light jumps straight to 1.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;

                var currentLightLevel = Mathf.Clamp01(elapsed / duration);
                elevatorMaterial.SetFloat(LightLevel, currentLightLevel);
                
                await UniTask.Yield();
            }

            // The last frame may stop short of a full ratio, so the level is pinned to exactly 1
            // at the end.
            elevatorMaterial.SetFloat(LightLevel, 1f);
        }

        public override async void InteractAction()
        {
            CameraZoneManager.Instance.SwitchActiveCamera("Cam51");
            
            fullScreenSequenceControls = InputController.Instance.PlayerControls;
            fullScreenSequenceManager.DismissInteractionUI();
            FSSFloatingTextManager.Instance.CleanupAllFloatingText();
            
            await UseElevator();
        }

        private async UniTask UseElevator()
        {
            // Short pause before taking movement away from the player.
            await UniTask.Delay(TimeSpan.FromSeconds(0.1f));
            playerMovementController.DisablePlayerManualMovement();
            
            playerMovementController.DisablePlayerManualMovement();
            await playerMovementController.MoveToLocation(outsideElevatorDestination.position).ToUniTask();
            
            AudioController.PlayFSS3DOneshot(FMODEvents.Instance.nr_elevatorDoor, transform);
            // The door sound starts 1.2 seconds before the open animation is triggered.
            await UniTask.Delay(TimeSpan.FromSeconds(1.2f));
            
            await elevatorAnimator.TriggerAndWaitForAnimation("OpenElevator");
            
            // The collider is turned off before moving inside so the walk to the inner point is
            // not blocked.
            elevatorCollider.enabled = false;
            await playerMovementController.MoveToLocation(insideElevatorDestination.position).ToUniTask();
            await elevatorAnimator.TriggerAndWaitForAnimation("CloseElevator");
            
            await UniTask.Delay(TimeSpan.FromSeconds(.5f));
            
            var elevatorDialogueRecipe = new FSSFloatingTextRecipe(
                FloatingTextSpawningType.Centered,
                deDaemonHeaderId,
                fullScreenElevatorDialogueId,
                TMPro.TextAlignmentOptions.TopLeft,
                true,
                new Vector2(0f, 0f),
                new Vector2(),
                48,
                true, 
                false,
                new Color(),
                0,
                false,
                DEFSSSpeaker.DE_Daemon
            );
            FSSFloatingTextManager.Instance.SpawnFloatingText(elevatorDialogueRecipe);
            
            // The dialogue stays up for 2 seconds before the manager is told the interaction is
            // done.
            await UniTask.Delay(TimeSpan.FromSeconds(2f));
            
            fullScreenSequenceManager.NotifyInteraction(InteractableID);
        }
    }
}
