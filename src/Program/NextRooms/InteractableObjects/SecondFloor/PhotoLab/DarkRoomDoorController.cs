/*
 * Opens the photo lab dark-room door through a short cutscene and remembers that it is open.
 * Interacting only shows the initial dialogue, whose "Leave" option dismisses. OpenDarkRoomDoor is
 * public and awaitable. It keeps the shirt window from closing, puts the mall window into cutscene
 * mode on a close-up camera, and plays the door sound and trigger. It then closes the shirt
 * window, returns the cameras, disables the door collider, saves the unlock flag and hands control
 * back. Initialize reads the same flag, so a door that is already unlocked starts in its open pose
 * with the collider off.
 */
using UnityEngine;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.CameraZones;
using Program.Mall;
using Progress.SaveData;
using System;
using System.Collections.Generic;
using Windows;
using Cysharp.Threading.Tasks;
using static Program.NextRooms.Player.NextRoomsInteractableType;
using static Program.NextRooms.Player.NextRoomsInteractableAnimationType;
using Audio;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public class DarkRoomDoorController : Player.NextRoomsInteractable
    {

        #region PROPERTIES

        protected override Player.NextRoomsInteractableType InteractableType { get { return Directional; } }
        protected override Player.NextRoomsInteractableAnimationType InteractableAnimationType { get { return Interact; } }
        protected override string InteractableID { get { return "XPhotoLab_DarkRoomDoor"; } }

        #endregion PROPERTIES

        #region ANIMATOR HASHES

        /// <summary>
        /// Hashed once for the trigger set in OpenDarkRoomDoor; Initialize instead plays the
        /// "DoorOpen" state by name.
        /// </summary>
        private static readonly int DoorOpen = Animator.StringToHash("OpenDoor");

        #endregion ANIMATOR HASHES

        #region SERIALIZED FIELDS

        [Header("Dialogue Id")]
        [SerializeField] private string initialDialogueId = "PhotoLabDarkRoomDoor_InitialDialogue";
        [Space(15)]
        [SerializeField] private Collider darkRoomCollider;
        [SerializeField] private Animator darkRoomAnimator;

        #endregion SERIALIZED FIELDS

        #region PRIVATE FIELDS

        /// <summary>
        /// Window path of the mannequin shirt file. If that window is open, it cannot be closed
        /// during the cutscene and is closed when the door has opened.
        /// </summary>
        private const string ShirtFilePath = "photolab/mannequin.skt";

        #endregion PRIVATE FIELDS

        #region PRIVATE DICTIONARIES

        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        #endregion PRIVATE DICTIONARIES

        #region INITIALIZE

        private void Start() {
            BindDialogueActions();
        }

        private void BindDialogueActions() {
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        #endregion INITIALIZE

        #region INITIALIZE CYCLES
        public override void Initialize() {
            base.Initialize();
            bool hasOpenedDarkRoomDoor = NextRoomsPersistenceRepository.Instance.GetHasUnlockedPhotoLabDoor();
            darkRoomCollider.enabled = !hasOpenedDarkRoomDoor;

            // Plays layer 0 at normalized time 1, the end of the state, so a reload shows the door
            // already open without replaying the animation.
            if (hasOpenedDarkRoomDoor) { darkRoomAnimator.Play("DoorOpen", 0, 1f); }
        }
        #endregion INITIALIZE CYCLES

        #region INTERACTION METHODS

        public override void InteractAction() {
            base.InteractAction();

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        public async UniTask OpenDarkRoomDoor() {
            WindowController mallWindowController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            // May be null when the shirt file is not open; the calls below use ?. for that case.
            WindowController shirtController = DEWindowManager.Instance.GetWindow(ShirtFilePath);

            // Without the mall window or its NextRoomWindowController, the method returns before
            // changing anything.
            if (!mallWindowController) return;

            NextRoomWindowController nextRoomWindowController = mallWindowController.GetComponent<NextRoomWindowController>();
            if (!nextRoomWindowController) return;

            // Keeps the shirt window from being closed while the cutscene runs.
            shirtController?.SetCanCloseWindow(false);

            //Set Cutscene mode
            mallWindowController.FocusWindow(false);
            // Cutscene mode stays on until the door is open and the cameras are restored.
            nextRoomWindowController.SetNextRoomCutsceneMode(true);

            //Cams
            CameraZoneManager.Instance.SwitchActiveCamera("DarkRoomDoorCUEase");

            // Waits two seconds before the sound and the trigger, then two more before cleanup, so
            // the cutscene lasts about four seconds.
            await UniTask.Delay(TimeSpan.FromSeconds(2));

            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_darkRoomDoor, transform);
            darkRoomAnimator.SetTrigger(DoorOpen);

            await UniTask.Delay(TimeSpan.FromSeconds(2));

            // Closed with the close-button animation once the door has opened.
            shirtController?.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);

            //Cams
            CameraZoneManager.Instance.GoToPreviousCamera(usePreviousCameraBlending: false);
            // Called twice in a row, both times with blending off.
            CameraZoneManager.Instance.GoToPreviousCamera(usePreviousCameraBlending: false);

            darkRoomCollider.enabled = false;
            // Saving the flag lets Initialize restore the open door and disabled collider on later
            // loads.
            NextRoomsPersistenceRepository.Instance.SetHasUnlockedPhotoLabDoor(true);

            nextRoomWindowController.SetNextRoomCutsceneMode(false);
            // Control returns in this order: finish-interact animation, end of conversation with
            // movement and navigation back, then interaction checks resume.
            playerAnimationController.PlayAnimation(Player.DENextRoomsPlayerAnimation.FinishInteract);
            DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: true, setNavigationButtonVisibility: true);
            playerInteractionController?.ActivateCheckForInteractions();
        }
        #endregion INTERACTION METHODS

    }
}
