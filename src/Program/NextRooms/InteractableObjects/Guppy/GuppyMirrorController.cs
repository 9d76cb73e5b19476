/*
 * Runs a mirror interactable that reacts when a specific pawn image file is dropped onto its
 * discoverable collider. Interacting opens one of two dialogues, depending on whether the ankh
 * pawn is already unlocked. Each dialogue's options are mapped to OpenInventory and DismissMirror
 * through dialogueActions, which Start fills once. Initialize subscribes to image-collider events,
 * so ReceiveMessage can start RunMirrorSequence when the pawn enters the mirror, with
 * mirrorCoroutineRef guarding against a second start. The sequence plays the transition and
 * file-add actions, updates the chessboard state, closes and deletes the pawn image, records the
 * unlock, raises the desktop glitch level by one step and dismisses the mirror.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Event;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.Player;
using Progress;
using UnityEngine;
using Progress.SaveData.Tower;
using Audio;
using System.Linq;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using OS.Daemon;
using Program.NextRooms;
using UnityEngine.SceneManagement;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.Guppy
{
    public class GuppyMirrorController : NextRoomsInteractable, IDESubscriber<DEImage3DColliderEvent>
    {
        #region Dialogues

        /// <summary>
        /// InteractAction chooses between the initial and after-interaction ids from the ankh pawn
        /// flag; the interacting id is also the key for the folder-name override in OpenInventory.
        /// </summary>
        private string initialDialogueId = "Mirror_InitialDialogue";
        private string interactingDialogueId = "Generic_Interacting_Option";
        private string afterPuzzleDialogueId = "Mirror_AfterInteraction";

        #endregion

        #region File Paths

        /// <summary>
        /// The same path selects the triggering collider event, the windows that get closed and the
        /// file that gets deleted at the end of the sequence.
        /// </summary>
        private string blackPawnFilePath = "inventory/blackPawn.img";

        #endregion

        #region Loc Keys

        private string inventoryFileNameLocKey = "filename_core_inventory";

        #endregion

        #region Discoverable Ids

        /// <summary>
        /// Must equal the event's DiscoverableColliderId, so the pawn only triggers the sequence
        /// when it lands on this mirror.
        /// </summary>
        private string mirrorDiscoverableId = "GuppyMirror";

        #endregion

        #region Serialize Fields
        /// <summary>
        /// RunMirrorSequence yields on each of these in turn, so the file add starts only after the
        /// image transition finishes.
        /// </summary>
        [SerializeField] private DEImageTransitionAction imageTransitionAction;
        [SerializeField] private DEFileAddAction fileAddAction;
        #endregion

        #region Private Variables

        /// <summary>
        /// Filled once in Start and passed with every conversation event sent here, so both
        /// dialogues expose the same option callbacks.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        /// <summary>
        /// Set when ReceiveMessage starts the sequence; only Initialize resets it to null, so
        /// repeated collider events cannot start overlapping runs.
        /// </summary>
        private Coroutine mirrorCoroutineRef;
        /// <summary>
        /// Written to the chessboard interactable's state once the pawn has passed through the
        /// mirror.
        /// </summary>
        private readonly string chessboardAfterPawnStateId = "int_GChessRoom_chessboard_afterPawn";

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XGuppy_Mirror";

        #endregion

        #region Init

        public override void Initialize()
        {
            base.Initialize();
            // OnDestroy removes this subscription again.
            DEImage3DColliderObserver.Instance.AddSubscriber(this);
            mirrorCoroutineRef = null;
        }

        private void Start()
        {
            BindDialogueActions();
        }

        private void OnDestroy()
        {
            DEImage3DColliderObserver.Instance.DeleteSubscriber(this);
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue openInventory = InteractableDialogues.GetDialogueById("OpenInventory");
            // Dictionary.Add throws on a duplicate key, so this binding may run only once per
            // instance, which calling it from Start ensures.
            dialogueActions.Add(openInventory, OpenInventory);

            DENextRoomsDialogue dismiss = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(dismiss, DismissMirror);
        }

        /// <summary>
        /// Serves both as the "Leave" option and as the last step of the mirror sequence, so it
        /// also closes any inventory that OpenInventory left open.
        /// </summary>
        private void DismissMirror()
        {
            DismissInteractable();
            
            NextRoomWindowController nextRoomWindowController =
                DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();

            // With no Mall window open the null-conditional chain yields null and the close is
            // skipped.
            if (nextRoomWindowController)
            {
                nextRoomWindowController.CloseInventory();
            }
        }

        #endregion

        #region On Interact

        /// <summary>
        /// async void, so the dialogue system cannot await it: it opens the inventory, ties its
        /// closing to the interaction, locks navigation, then shows the interacting dialogue.
        /// </summary>
        private async void OpenInventory()
        {
            DEWindowManager windowManager = DEWindowManager.Instance;
            var window = windowManager.GetWindow(DESoftwareType.Mall);
            var nextRoomWindowController = window?.GetComponent<NextRoomWindowController>();
            
            if (nextRoomWindowController)
            {
                // Awaited so that GetInventoryInstance below can find the inventory window that
                // was just opened.
                await nextRoomWindowController.OpenInventory(false);
            }
            
            var inventoryInstance = nextRoomWindowController?.GetInventoryInstance();
            
            // Closing the inventory window ends the whole interaction.
            inventoryInstance?.AddCloseWindowCallback(DismissInteractable);

            var inventoryExplorerController = inventoryInstance?.GetComponent<FileExplorerController>();
            // Turning off these two buttons keeps the player inside the inventory folder while at
            // the mirror.
            inventoryExplorerController?.SetGoToDocumentButtonState(false);
            inventoryExplorerController?.SetUpButtonState(false);

            DENextRoomsDialogue dialogueToDisplay = InteractableDialogues.GetDialogueById(interactingDialogueId);
            
            string inventoryFileName = await LocalizationUtils.GetLocalizedFileNamesString(inventoryFileNameLocKey, null);
            
            // Fills the interacting dialogue's placeholder with the localized name plus ".folder";
            // a localized result "Inventory" would show as "Inventory.folder".
            List<(string, IList<object>)> dialogueOverrides = new()
            {
                (interactingDialogueId, new object[]{$"{inventoryFileName}.folder"})
            };

            DEMallEvent.Sender.SendConversationEvent(dialogueToDisplay, dialogueActions, dialogueOverrides);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            if (GuppyPersistenceRepository.Instance.GetHasUnlockedAnkhPawn())
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(afterPuzzleDialogueId), dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            }
        }

        public void ReceiveMessage(DEImage3DColliderEvent colliderEvent)
        {
            // Only exit events are ignored; any other collider event type goes on to the checks
            // below.
            if (colliderEvent.ImageColliderEventType == DEImageColliderEventType.Exit)
            {
                return;
            }

            // All three must hold: the pawn image, this mirror's collider, and no sequence already
            // started.
            if (colliderEvent.ImageFilePath == blackPawnFilePath && colliderEvent.DiscoverableColliderId == mirrorDiscoverableId &&
                mirrorCoroutineRef == null)
            {
                // The coroutine runs on the shared DECoroutineRunner, not on this component.
                mirrorCoroutineRef = DECoroutineRunner.Instance.StartCoroutine(RunMirrorSequence());
            }
        }

        #endregion

        #region Minimize

        public override void OnNextRoomsMinimized()
        {
            // Minimizing while not interacting needs no cleanup.
            if (!IsInteracting)
            {
                return;
            }

            NextRoomWindowController nextRoomWindowController =
                DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();

            if (nextRoomWindowController)
            {
                nextRoomWindowController.CloseInventory();
            }
            
            DismissInteractable();
        }
        #endregion

        #region Mirror Sequence

        private IEnumerator RunMirrorSequence()
        {
            // Ends the open conversation first, so no dialogue stays on screen during the
            // sequence.
            DEMallEvent.Sender.SendEndConversationEvent(false, true);

            AudioController.PlayOneShot(FMODEvents.Instance.fileRestore);

            yield return imageTransitionAction.Execute();

            yield return fileAddAction.Execute();
            
            // Persists the chessboard change before the glitch and deletion steps.
            TowerPersistenceRepository.Instance.SetInteractableState("int_GChessRoom_chessboard", chessboardAfterPawnStateId);

            // The distortion stays on through the one-second wait, the window closing, the
            // half-second wait and the deletion, then is turned off.
            PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(true);
            yield return new WaitForSeconds(1.0f);
            // Every open window showing the pawn image is closed before the file itself is deleted
            // half a second later.
            DEWindowManager.Instance.GetAllWindowInstancesForFilepath(blackPawnFilePath).ToList().ForEach(window =>
            {
               window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
            });
            
            yield return new WaitForSeconds(0.5f);

            var deleteAction = new DEFileDeleteAction { filepathToDelete = blackPawnFilePath };
            yield return deleteAction.Execute();
            
            // From now on InteractAction picks the after-interaction dialogue.
            GuppyPersistenceRepository.Instance.SetHasUnlockedAnkhPawn(true);
            
            PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(false);
            
            // Raises the glitch one step from the persisted level, e.g. 1 becomes
            // SetGlitchLevel(2); a level of 3 or any other value leaves it unchanged, and a null
            // Current skips the call.
            int desktopGlitchLevel = GuppyPersistenceRepository.Instance.GetDesktopGlitchLevel();
            switch (desktopGlitchLevel)
            {
                case 0:
                    DesktopGlitchController.Current?.SetGlitchLevel(1);
                    break;
                case 1:
                    DesktopGlitchController.Current?.SetGlitchLevel(2);
                    break;
                case 2:
                    DesktopGlitchController.Current?.SetGlitchLevel(3);
                    break;
            }
            
            // Ends the interaction and closes the inventory once everything else is done.
            DismissMirror();
        }
        #endregion

        #region For Button

        public void RunMirrorSequenceButton()
        {
            // Skips the file and collider checks and the mirrorCoroutineRef guard, so it can run
            // alongside a sequence started by ReceiveMessage.
            DECoroutineRunner.Instance.StartCoroutine(RunMirrorSequence());
        }
        #endregion
    }
}
