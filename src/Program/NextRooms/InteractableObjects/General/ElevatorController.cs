/*
 * Drives a mall elevator: Initialize sets the display shader from save progress and the current
 * section, and InteractAction offers a dialogue whose options depend on which floor the player is
 * on. Choosing the up or down option runs UseElevator, which locks the Mall window, walks the
 * player to the door, plays the open and close animations around a walk inside, and then sends a
 * scene-load event for sceneToGo at spawnPoint. Initialize must run before InteractAction, because
 * it caches the option list that each interaction rebuilds from. Start fills dialogueActions,
 * which maps each dialogue to what happens when it is chosen.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Models.NextRooms;
using OS;
using Program.Mall;
using Program.NextRooms.Player;
using Program.NextRooms.Scene;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;

namespace Program.NextRooms.InteractableObjects.General
{
    public class ElevatorController : NextRoomsInteractable
    {
        [SerializeField]
        private string availableDialogueId = "Elevator_AvailableDialogue";
        [SerializeField]
        private string unavailableDialogueId = "Elevator_CantUseDialogue";

        /// <summary>
        /// Filled once in Start with the two use-elevator dialogues and Leave; the same map is sent
        /// with both the available and unavailable conversations.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions =
            new Dictionary<DENextRoomsDialogue, Action>();

        [SerializeField]
        private string spawnPoint = "Elevator";

        [SerializeField]
        private Transform outsideElevatorDestination;

        [SerializeField]
        private Transform insideElevatorDestination;
        [SerializeField]
        private Animator elevatorAnimator;
        [SerializeField]
        private Collider elevatorCollider;
        
        [SerializeField]
        private bool forceElevatorAvailable;

        [SerializeField] private DEScene sceneToGo;

        [SerializeField]
        private NextRoomsSceneController currentSceneController;
        
        /// <summary>
        /// Holds the available dialogue's options as loaded, so the floor-specific option can be
        /// added to a fresh copy on every interaction instead of onto the array left by the
        /// previous one.
        /// </summary>
        private string[] originalAvailableDialogueOptions;

        private static readonly int Power = Shader.PropertyToID("_Power");
        private static readonly int LightLevel = Shader.PropertyToID("_LightLevel");
        private static readonly int GoingDown = Shader.PropertyToID("_Going_Down");

        protected override NextRoomsInteractableType InteractableType =>
            NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XFirstFloor_Elevator";

        public override void Initialize()
        {
            base.Initialize();
            
            // InteractAction replaces d.options with a new array and never writes to this one, so
            // this stays the unmodified list.
            originalAvailableDialogueOptions = InteractableDialogues.GetDialogueById(availableDialogueId).options;
            
            // The display stays unpowered until the elevator cutscene has been seen, except on the
            // second floor, which is powered regardless. On that early return GoingDown is left
            // untouched.
            if (!Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenElevatorCutscene() && 
                currentSceneController.GetNextRoomSection() != DENextRoomSection.MallSecondFloor)
            {
                // sharedMaterial is used here, so these values change every renderer that shares
                // the material, not just this one.
                vmRenderer.sharedMaterial.SetFloat(Power, 0f);
                vmRenderer.sharedMaterial.SetFloat(LightLevel, 0f);
                return;
            }
            vmRenderer.sharedMaterial.SetFloat(Power, 1f);
            vmRenderer.sharedMaterial.SetFloat(LightLevel, 1f);
            // GoingDown is 0 on the first floor and 1 on the second; any other section keeps the
            // material's current value.
            if (currentSceneController.GetNextRoomSection() == DENextRoomSection.MallFirstFloor)
                vmRenderer.sharedMaterial.SetFloat(GoingDown, 0f);
            else if (currentSceneController.GetNextRoomSection() == DENextRoomSection.MallSecondFloor)
                vmRenderer.sharedMaterial.SetFloat(GoingDown, 1f);
        }

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            var dialogue = InteractableDialogues.GetDialogueById("UseElevatorGoingUp");
            dialogueActions.Add(dialogue,
                () => { UseElevator(); });

            var dialogue2 = InteractableDialogues.GetDialogueById("UseElevatorGoingDown");
            dialogueActions.Add(dialogue2,
                () => { UseElevator(); });

            var dialogue3 = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(dialogue3, DismissInteractable);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // forceElevatorAvailable only affects which dialogue opens here; the display set up in
            // Initialize does not check it.
            if (Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenElevatorCutscene() 
                || forceElevatorAvailable)
            {
                var d = InteractableDialogues.GetDialogueById(availableDialogueId);

                // On the first floor the list becomes ["UseElevatorGoingUp", ...original]; on the
                // second, ["UseElevatorGoingDown", ...original]. Any other section gets only the
                // original options.
                var options = new List<string>(originalAvailableDialogueOptions);
                if (currentSceneController.GetNextRoomSection() == DENextRoomSection.MallFirstFloor)
                    options.Insert(0, "UseElevatorGoingUp");
                else if (currentSceneController.GetNextRoomSection() == DENextRoomSection.MallSecondFloor)
                    options.Insert(0, "UseElevatorGoingDown");

                d.options = options.ToArray();

                DEMallEvent.Sender.SendConversationEvent(d, dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(unavailableDialogueId),
                    dialogueActions);
            }
        }

        /// <summary>
        /// The window, cursor and manual movement are locked at the start and not restored here;
        /// the scene-load event at the end is the last step.
        /// </summary>
        private async UniTask UseElevator()
        {
            var window = Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            window.SetCanMinimizeWindow(false);
            window.SetCanCloseWindow(false);
            DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Loading);
            // Movement is not re-enabled when the conversation ends, so the player cannot walk off
            // before the scripted moves start.
            DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: false, setNavigationButtonVisibility: true);

            // Sent after the end-conversation event, which asks for the navigation button to be
            // shown, so the button ends up hidden.
            DEMallEvent.Sender.SendSetNavigationButtonVisibilityEvent(false);

            await UniTask.Delay(TimeSpan.FromSeconds(.1f));
            
            playerMovementController.DisablePlayerManualMovement();
            playerInteractionController.DeactivateCheckForInteractions();

            await playerMovementController.MoveToLocation(outsideElevatorDestination.position);

            Audio.AudioController.PlayNextRooms3DOneshot(Audio.FMODEvents.Instance.nr_elevatorDoor, transform);

            await UniTask.Delay(TimeSpan.FromSeconds(1.2f));

            await elevatorAnimator.TriggerAndWaitForAnimation("OpenElevator");

            // Turned off once the door has opened, before the walk to the inside point.
            elevatorCollider.enabled = false;

            await playerMovementController.MoveToLocation(insideElevatorDestination.position);

            await elevatorAnimator.TriggerAndWaitForAnimation("CloseElevator");

            await UniTask.Delay(TimeSpan.FromSeconds(1f));

            DEMallEvent.Sender.SendNextRoomSceneLoadedEvent(InteractableID, sceneToGo, spawnPoint);
        }
    }
}
