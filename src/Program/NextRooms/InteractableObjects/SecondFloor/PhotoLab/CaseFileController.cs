/*
 * Runs the photo lab case-file pickup as a chain of three conversations, each one opened by the
 * previous one's dialogue option. InteractAction reads the persisted interactable state and opens
 * either the initial dialogue or the already-taken dialogue. The "InspectCaseFile" option hides
 * the model, plays the get-item animation and shows the new-item dialogue with the localized file
 * name. Its "Ok" option runs the action container, saves the "_taken" state and deactivates the
 * object. Options reach these methods only through the dialogueActions map, which Start fills.
 */
using UnityEngine;
using Event;
using Event.NextRooms;
using Progress;
using Progress.SaveData;
using SODefinitions.Puzzle;
using Models.NextRooms;
using Program.NextRooms.Player;
using System;
using System.Collections.Generic;
using static Program.NextRooms.Player.NextRoomsInteractableType;
using static Program.NextRooms.Player.NextRoomsInteractableAnimationType;
using static Program.NextRooms.Player.DENextRoomsPlayerAvailableItems;
using static Utils.LocalizationUtils;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public class CaseFileController : Player.NextRoomsInteractable
    {

        #region PROPERTIES

        protected override Player.NextRoomsInteractableType InteractableType { get { return Directional; } }
        protected override Player.NextRoomsInteractableAnimationType InteractableAnimationType { get { return Interact; } }
        /// <summary>
        /// Serves both as the persistence key and as the prefix of the stored value; the taken
        /// value is "XPhotoLab_CaseFile" plus "_taken", giving "XPhotoLab_CaseFile_taken".
        /// </summary>
        protected override string InteractableID { get { return "XPhotoLab_CaseFile"; } }

        #endregion PROPERTIES

        #region SERIALIZED FIELDS

        [Header("Dialogue Ids")]
        [SerializeField] private string initialDialogueId = "PhotoLabCaseFile_InitialDialogue";
        [SerializeField] private string fileTakenDialogueId = "PhotoLabCaseFile_FilesAlreadyTaken";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string interactingDialogueId = "PhotoLabCaseFile_InteractingDialogue";
        [Space(15)]
        [SerializeField] private Renderer caseFileRenderer;
        /// <summary>
        /// GetCaseFile awaits these actions before the taken state is saved and the conversation
        /// ends.
        /// </summary>
        [SerializeField] private ActionContainer caseFileContainer;

        #endregion SERIALIZED FIELDS

        #region PRIVATE FIELDS

        /// <summary>
        /// Set only by comparing the persisted state, in Initialize and InteractAction; taking the
        /// file changes the stored state, not this field.
        /// </summary>
        private bool hasTakenCaseFile = false;

        #endregion PRIVATE FIELDS

        #region PRIVATE DICTIONARIES

        /// <summary>
        /// Keys are dialogue objects looked up by option id; the whole map is passed with every
        /// conversation event so any option in the chain can call back here.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        /// <summary>
        /// Resolved in InspectCaseFile to the file name inserted into the new-item dialogue.
        /// </summary>
        private string caseFileFilePathLocKey = "filename_max_caseFile"; // localization key

        #endregion PRIVATE DICTIONARIES

        #region INITIALIZE

        public override void Initialize() {
            base.Initialize();
            string interactableState = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
            // Exact string match with the saved value; any other state, including none, counts as
            // not taken.
            hasTakenCaseFile = (interactableState == InteractableID + "_taken");
            // A taken case file is hidden on load, so it is not shown or offered again.
            gameObject.SetActive(!hasTakenCaseFile);
        }

        private void Start() {
            BindDialogueActions();
        }

        private void BindDialogueActions() {
            // Dictionary.Add throws if two of these ids resolve to the same dialogue object,
            // because each key may be added only once.
            DENextRoomsDialogue inspectDialogue = InteractableDialogues.GetDialogueById("InspectCaseFile");
            dialogueActions.Add(inspectDialogue, InspectCaseFile);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);

            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, GetCaseFile);
        }
        #endregion INITIALIZE

        #region INTERACTION METHODS

        //Second dialogue
        private async void GetCaseFile() {
            // Ends the get-item animation that InspectCaseFile started, before the container
            // actions run.
            await playerAnimationController.FinishGetItemAnimation();
            await caseFileContainer.RunActionsAsUniTask();
            // This saved value makes Initialize hide the object on later loads and makes
            // InteractAction pick the already-taken dialogue.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_taken");
            DEMallEvent.Sender.SendEndConversationEvent(true, true);
            OnInteractionDismissed();
            // Deactivated last, after the conversation has ended and the interaction has been
            // dismissed.
            gameObject.SetActive(false);
        }

        //Third dialogue
        private async void InspectCaseFile() {
            // The interactable is dismissed first, and the new-item dialogue is sent later as a
            // separate conversation.
            DismissInteractable();

            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            string localizedFileNamesString = await GetLocalizedFileNamesString(caseFileFilePathLocKey);
            // The replacement is keyed by the dialogue id. If the localized name is "caseFile",
            // the dialogue receives "caseFile.folder".
            var replacements = new List<(string, IList<object>)> { { (getItemDialogueId, new[] { localizedFileNamesString + ".folder" }) } };

            // Hides the case file model before the get-item animation with the Folder item plays.
            caseFileRenderer.enabled = false;
            await playerAnimationController.PlayGetItemAnimation(Folder, false);

            // The "Ok" option of this dialogue is mapped to GetCaseFile.
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        //First dialogue
        public override void InteractAction() {
            base.InteractAction();
            string interactableState = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
            // The state is read again on each interaction rather than reusing the value set in
            // Initialize.
            hasTakenCaseFile = (interactableState == InteractableID + "_taken");

            if (hasTakenCaseFile) {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(fileTakenDialogueId), dialogueActions);
            }
            else
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
        #endregion INTERACTION METHODS
    }
}
