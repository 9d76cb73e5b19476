/*
 * Runs a billboard interactable that shows a storyteller file and hands the player a polaroid
 * photo once. InteractAction starts the first conversation, and every conversation event carries
 * dialogueActions, so picking an option calls the bound handler. The "Interact" option runs
 * InspectBillboard, which opens the storyteller window and gives it AttemptToGivePolaroid as its
 * close callback. AttemptToGivePolaroid is also the "Leave" handler. If the photo is not yet in
 * the instant photos directory, it plays the get-item animation and sends the get-item dialogue.
 * That dialogue's "Ok" option runs FinishPlayerAnimation, which adds the files, opens the folder
 * and ends the conversation. isGivingPolaroid is shared across these handlers to stop a second
 * give from starting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms;
using Program.NextRooms.Player;
using Progress;
using Progress.SaveData;
using StringConstants;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.General
{
    public class BillboardController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "Billboard_InitialDialogue";
        /// <summary>
        /// Used both to read the file in InspectBillboard and to look up its open window when
        /// closing it.
        /// </summary>
        [SerializeField] private string storyTellerFilePath = "mallFirstFloor/bloodyCamera.stp";
        /// <summary>
        /// The file added to the instant photos directory in FinishPlayerAnimation.
        /// </summary>
        [SerializeField] private string polaroidFilePath = "instantPhotos_progress/camera.img";
        [SerializeField] private string polaroidTakenFilePath = "instantPhotos/camera.img";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private GameObject polaroidOnTheFloor;
        
        private string interactingDialogueId = "Generic_Interacting_Option";
        private string polaroidFileNameLocKey = "court_polaroid";

        /// <summary>
        /// Maps each dialogue option to its handler; filled once in Start and passed with every
        /// conversation event this class sends.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions =
            new Dictionary<DENextRoomsDialogue, Action>();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XFirstFloor_Billboard";

        /// <summary>
        /// Set when a give starts and cleared only after the photo files are added, or when
        /// Initialize runs.
        /// </summary>
        private bool isGivingPolaroid;

        /// <summary>
        /// Shows or hides the floor polaroid based on the saved directory contents; the flag is
        /// reset before the directory read is awaited.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            
            isGivingPolaroid = false;
            
            var folderDir =
                await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId,
                    DEUser.NotSet);
            
            // With no directory or an empty one, the floor object keeps whatever active state the
            // scene gave it.
            if (folderDir is null || folderDir.fileList.Any() is false)
            {
                return;
            }
            
            // A file whose requiredFileId is "instantPhoto_camera" marks the photo as already
            // obtained, so the floor copy is hidden.
            var hasGottenPolaroid = folderDir.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_camera");
            polaroidOnTheFloor.SetActive(!hasGottenPolaroid);
        }
        
        void Start()
        {
            BindDialogueActions();
        }

        /// <summary>
        /// Must run once only: Dictionary.Add throws if the same dialogue is added a second time.
        /// </summary>
        private void BindDialogueActions()
        {
            var inspectPolaroid = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(inspectPolaroid, InspectBillboard);

            var leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, AttemptToGivePolaroid);

            var ok = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(ok, FinishPlayerAnimation);
        }

        private async void FinishPlayerAnimation()
        {
            // The file changes wait until the get-item animation has finished.
            await playerAnimationController.FinishGetItemAnimation();
            
            //Create the progress folder in the inventory.
            await new DEFileAddAction()
            {
                filepathToAdd = @"inventory_progress/instantPhotos.folder",
                directoryID = FileSysConstants.Maximus.InventoryFolderId,
                verifyIfFileExists = true
            }.Execute().ToUniTask();
            
            //Add to the real folder.
            await new DEFileAddAction()
            {
                filepathToAdd = polaroidFilePath,
                directoryID = FileSysConstants.Maximus.InstantPhotosDirectoryId,
                verifyIfFileExists = true,
                sendSystemNotification = true,
                markAsRecentlyAdded = true,
                markAsFileUnlocked = true,
                overrideFolderPosition = true,
                customFolderPosition = 0
            }.Execute().ToUniTask();
            
            // Opens the inventory folder so the new photo is on screen; checkForDuplicate is set
            // so a second copy of the window is not opened.
            await new DEOpenFileAction()
            {
                filepathToOpen = "inventory/instantPhotos.folder",
                checkForDuplicate = true,
                dependantSoftware = DESoftwareType.Mall
            }.Execute().ToUniTask();

            // Cleared here, after the photo is in the directory, so close and Leave calls made
            // during the give are still blocked.
            isGivingPolaroid = false;

            DEMallEvent.Sender.SendEndConversationEvent();
            OnInteractionDismissed();
            return;
        }

        /// <summary>
        /// Only acts during an interaction: it closes the storyteller window before dismissing so
        /// the window is not left open.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting)
            {
                return;
            }

            var storyTellerInstance = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            if (storyTellerInstance)
            {
                storyTellerInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true);
            }

            DismissInteractable();
            return;
        }

        /// <summary>
        /// Reached from both the Leave option and the storyteller window's close callback, so one
        /// interaction can call it twice.
        /// </summary>
        private async void AttemptToGivePolaroid()
        {
            var folderDir =
                await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId,
                    DEUser.NotSet);
            
            // A missing directory counts as not having the photo.
            var hasGottenPolaroid = folderDir is not null && folderDir.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_camera");

            // Stops a second call while a give is in progress and the photo is not yet stored.
            // Once the photo is stored, calls pass through to dismiss and close the window.
            if (isGivingPolaroid && !hasGottenPolaroid)
            {
                return;
            }

            isGivingPolaroid = true;

            // Receives whether the photo is already held.
            DismissInteractable(hasGottenPolaroid);
            
            //Close it first.
            var storyTellerInstance = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            if (storyTellerInstance)
            {
                storyTellerInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true);
            }

            // Null when the directory is missing. For example, null or false both lead to the give
            // below, while true ends the method after the window is closed.
            var exists = folderDir?.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_camera");
            if (exists is null || exists.Value is false)
            {
                var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
                // The localized photo name plus ".img" fills the get-item message.
                var gottenItem = await LocalizationUtils.GetLocalizedFileNamesString(polaroidFileNameLocKey) + ".img";

                var replacements = new List<(string conversationId, IList<object> replacementText)>
                {
                    (conversationId: getItemDialogueId, replacementText: new[] { gottenItem })
                };

                // Hidden before the animation so the floor copy disappears as the player picks it
                // up.
                polaroidOnTheFloor.SetActive(false);
                
                //Add this file to the inventory.
                await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, true);
                // The "Ok" option of this dialogue is bound to FinishPlayerAnimation, which
                // completes the give.
                DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
                return;
            }
        }

        private async void InspectBillboard()
        {
            // Reads the storyteller file whose path is serialized on this component.
            var fileToOpen = await FileIO.ReadFileFromFilePath(storyTellerFilePath);
            var fileData = fileToOpen.data;
            
            //Open a storyteller for this progression.
            await fileData.OpenFileAction(new WindowRecipe(fileToOpen.type.GetSoftwareType(), fileToOpen.GetFilepath(),
                taskbarTabType: TaskbarTabType.Buffer, dependantSoftware: DESoftwareType.Mall, closeWindowCallback: AttemptToGivePolaroid));
            
            // The localized file name plus ".stp" is placed into the "interacting" dialogue.
            var fileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            
            var interacting = InteractableDialogues.GetDialogueById(interactingDialogueId);
            var replacement = new List<(string conversationId, IList<object> replacementText)>
            {
                (interactingDialogueId, new[] { fileName + ".stp" })
            };

            // Sent after the window opens, and it uses the same action map so Leave still works.
            DEMallEvent.Sender.SendConversationEvent(interacting, dialogueActions, replacement);
        }

        /// <summary>
        /// Runs the base interaction first, then opens the initial dialogue with the bound options.
        /// </summary>
        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId),
                dialogueActions);
        }
    }
}
