/*
 * Lets the player take a polaroid from a table into the inventory through a chain of three
 * conversations. Taking is judged by whether the instant-photos directory holds a file with
 * requiredFileId "instantPhoto_emotions". Initialize, InteractAction and TakePhotograph each read
 * that directory again. The initial dialogue's "TakePhotograph" option runs GetPolaroidFromTable,
 * which hides the model, plays the get-item animation and shows the new-item dialogue. Its "OK"
 * option runs TakePhotograph, which adds the folder and photo, opens the folder and shows the
 * clean-up dialogue. "CleanUp_OK" and "Leave" dismiss.
 */
using UnityEngine;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Progress;
using Progress.SaveData;
using StringConstants;
using System.Linq;
using System.Collections.Generic;
using System;
using Cysharp.Threading.Tasks;
using static Program.NextRooms.Player.NextRoomsInteractableType;
using static Program.NextRooms.Player.NextRoomsInteractableAnimationType;
using static Program.NextRooms.Player.DENextRoomsPlayerAvailableItems;

namespace Program.NextRooms.InteractableObjects.SecondFloor.UnderConstruction
{
    public class TableWithPolaroidController : Player.NextRoomsInteractable
    {

        #region PROPERTIES

        protected override Player.NextRoomsInteractableType InteractableType { get { return Directional; } }
        protected override Player.NextRoomsInteractableAnimationType InteractableAnimationType { get { return Interact; } }
        protected override string InteractableID { get { return "XUnderConstruction_TableWithPolaroid"; } }

        #endregion PROPERTIES

        #region SERIALIZED FIELDS

        [Header("Dialogue Ids")]
        [SerializeField] private string initialDialogueId = "TableWithPolaroid_InitialDialogue";
        [SerializeField] private string alreadyTakenDialogueId = "TableWithPolaroid_Taken";
        /// <summary>
        /// Added to the instant-photos directory by TakePhotograph; that added file is expected to
        /// carry the "instantPhoto_emotions" id the checks look for.
        /// </summary>
        [SerializeField] private string photographFilePath = "instantPhotos_progress/emotions.img";
        [SerializeField] private string getPolaroidDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string cleanUpDialogueId = "Generic_CleanUp_Inventory";
        [Space(15)]
        [SerializeField] private GameObject photographRef;

        #endregion SERIALIZED FIELDS

        #region PRIVATE DICTIONARIES

        private readonly Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();

        /// <summary>
        /// Resolved in GetPolaroidFromTable to the name shown in the new-item dialogue.
        /// </summary>
        private string photographFilePathAfterBeingAdded = "construction_polaroid"; // localization key

        #endregion PRIVATE DICTIONARIES

        #region INITIALIZE

        /// <summary>
        /// Initialize is async void, so it returns before the directory read finishes; the photo's
        /// visibility is set only once the read completes.
        /// </summary>
        public async override void Initialize() {
            base.Initialize();

            DEDirectory instantPhotosDirectory = await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId);

            // A null or empty directory means the photo has not been taken, so it stays visible.
            if (instantPhotosDirectory == null || !instantPhotosDirectory.fileList.Any()) {
                photographRef.SetActive(true);
                return;
            }

            // Any file with that id hides the photo; for example, a directory holding only other
            // photos leaves it visible.
            bool hasEmotionPhoto = instantPhotosDirectory.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_emotions");
            photographRef.SetActive(!hasEmotionPhoto);
        }

        private void Start() {
            BindDialogueActions();
        }

        private void BindDialogueActions() {
            DENextRoomsDialogue getPolaroidDialogue = InteractableDialogues.GetDialogueById("TakePhotograph");
            dialogueActions.Add(getPolaroidDialogue, GetPolaroidFromTable);

            DENextRoomsDialogue newItemDialogue = InteractableDialogues.GetDialogueById("OK");
            dialogueActions.Add(newItemDialogue, TakePhotograph);

            DENextRoomsDialogue itemAlreadyTakenDialogue = InteractableDialogues.GetDialogueById("CleanUp_OK");
            dialogueActions.Add(itemAlreadyTakenDialogue, DismissInteractable);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
        }

        #endregion INITIALIZE

        #region INTERACTION METHODS

        //First Dialogue
        public async override void InteractAction() {
            base.InteractAction();

            DEDirectory instantPhotosDirectory = await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId);

            // A null directory counts as not taken and leads to the initial dialogue.
            if (instantPhotosDirectory != null && instantPhotosDirectory.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_emotions")) {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(alreadyTakenDialogueId), dialogueActions);
            }
            else
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        //Second Dialogue
        private async void GetPolaroidFromTable() {
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getPolaroidDialogueId);
            // The localized name plus ".img" fills the new-item dialogue; for example, "polaroid"
            // becomes "polaroid.img".
            string polaroidFilePath = await global::Utils.LocalizationUtils.GetLocalizedFileNamesString(photographFilePathAfterBeingAdded) + ".img";

            var replacements = new List<(string, IList<object>)> { { (getPolaroidDialogueId, new[] { polaroidFilePath }) } };

            // Hides the table photo before the get-item animation with the IMG item plays.
            photographRef.SetActive(false);
            await playerAnimationController.PlayGetItemAnimation(IMG, true);

            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        //Third Dialogue
        private async void TakePhotograph() {
            await playerAnimationController.FinishGetItemAnimation();

            // Checked again after the animation. If the emotions photo already exists, the
            // interaction is dismissed without adding anything or saving state.
            DEDirectory instantPhotosDirectory = await FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId);
            if (instantPhotosDirectory != null &&
                instantPhotosDirectory.fileList.Any(polaroid => polaroid.requiredFileId == "instantPhoto_emotions")) {
                DismissInteractable();
                return;
            }

            // Change interactable state
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_taken");

            // Makes sure the inventory has the instantPhotos folder; verifyIfFileExists is set on
            // this and the next add.
            await new DEFileAddAction { filepathToAdd = "inventory_progress/instantPhotos.folder", directoryID = FileSysConstants.Maximus.InventoryFolderId, verifyIfFileExists = true }.Execute().ToUniTask();

            // Adds the photo at position 0 of the folder, with a system notification, marked as
            // recently added and unlocked.
            await new DEFileAddAction { filepathToAdd = photographFilePath, directoryID = FileSysConstants.Maximus.InstantPhotosDirectoryId, verifyIfFileExists = true, sendSystemNotification = true,
                markAsRecentlyAdded = true, markAsFileUnlocked = true, overrideFolderPosition = true, customFolderPosition = 0 }.Execute().ToUniTask();

            // Opens the folder only when the mall software is present, as dependsOnSoftware
            // requires, with checkForDuplicate set.
            await new DEOpenFileAction { filepathToOpen = "inventory/instantPhotos.folder", checkForDuplicate = true, dependsOnSoftware = true, dependantSoftware = DESoftwareType.Mall }.Execute().ToUniTask();
            DismissInteractable(false);
            // The clean-up dialogue's "CleanUp_OK" option dismisses, ending the chain.
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(cleanUpDialogueId), dialogueActions);
        }

        #endregion INTERACTION METHODS
    }
}
