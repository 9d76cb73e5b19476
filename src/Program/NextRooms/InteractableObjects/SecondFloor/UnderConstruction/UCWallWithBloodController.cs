/*
 * Opens the blood wall's story-teller file in a window while a conversation runs beside it. The
 * "Inspect" option reads the file, opens it in a NextRooms window tied to the mall software, then
 * sends the interacting dialogue with the localized file name. The window's close callback is
 * DismissInteractable, so closing it ends the interaction. Choosing "Leave", or minimizing
 * NextRooms during the interaction, dismisses and closes the window if it is open.
 */
using UnityEngine;
using Event;
using Event.NextRooms;
using Models.NextRooms;
using System.Collections.Generic;
using System;
using Files;
using Progress;
using Models;
using Cysharp.Threading.Tasks;
using Windows;
using static Program.NextRooms.Player.NextRoomsInteractableType;
using static Program.NextRooms.Player.NextRoomsInteractableAnimationType;
using static Utils.LocalizationUtils;

namespace Program.NextRooms.InteractableObjects.SecondFloor.UnderConstruction
{
    public class UCWallWithBloodController : Player.NextRoomsInteractable
    {

        #region PROPERTIES

        protected override Player.NextRoomsInteractableType InteractableType { get { return Directional; } }
        protected override Player.NextRoomsInteractableAnimationType InteractableAnimationType { get { return Interact; } }
        protected override string InteractableID { get { return "XUnderConstruction_WallWithBlood"; } }

        #endregion PROPERTIES

        #region SERIALIZED FIELDS

        [Header("Dialogue Ids")]
        [SerializeField] private string initialDialogueId = "WallWithBlood_InitialDialogue";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
        [Space(15)]
        [SerializeField] private string storyTellerFilePath = "underConstruction/bloodInTheWall.stp";

        #endregion SERIALIZED FIELDS

        #region PRIVATE DICTIONARIES

        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        #endregion PRIVATE DICTIONARIES

        #region INITIALIZE

        private void Start() {
            BindDialogueActions();
        }

        #endregion INITIALIZE

        #region LISTEN TO MINIMIZE EVENT
        public override void OnNextRoomsMinimized() {
            // Minimizing does nothing unless an interaction is in progress.
            if (!IsInteracting) return;

            WindowController bloodWallStoryTeller = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            // Closes with the second argument true, where the "Leave" option passes false.
            if (bloodWallStoryTeller) bloodWallStoryTeller.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true, false);
            DismissInteractable();
        }
        #endregion LISTEN TO MINIMIZE EVENT

        #region INITIALIZE DIALOGUE ACTIONS

        private void BindDialogueActions() {
            DENextRoomsDialogue inspectDialogue = InteractableDialogues.GetDialogueById("Inspect");
            dialogueActions.Add(inspectDialogue, InspectBloodWall);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            // Dismisses first, then closes the story-teller window only if one is found.
            dialogueActions.Add(leaveDialogue, () => {
                DismissInteractable();

                WindowController bloodWallStoryTeller = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
                if (bloodWallStoryTeller) bloodWallStoryTeller.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
            });
        }

        #endregion INITIALIZE DIALOGUE ACTIONS

        #region INTERACTION METHODS

        private async void InspectBloodWall() {
            UniTask<DEFile> fileFromIDTask = FileIO.ReadFileFromFilePath(storyTellerFilePath);
            DEFile fileToOpen = await fileFromIDTask;

            DEFileData bloodWallFileData = fileToOpen.data;
            // The software type comes from the file's type and the window path from the file
            // itself, not from storyTellerFilePath.
            DESoftwareType bloodWallSoftware = fileToOpen.type.GetSoftwareType();
            string bloodWallFilepath = fileToOpen.GetFilepath();
            // ignoreExistingInstances is set; closing the window calls DismissInteractable.
            await bloodWallFileData.OpenFileAction(new WindowRecipe(bloodWallSoftware, bloodWallFilepath, WindowSpawningType.NextRooms, ignoreExistingInstances: true, dependantSoftware: DESoftwareType.Mall, closeWindowCallback: DismissInteractable));

            string localizedFileNamesString = await GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            // The file's own localization key gives the name; for example, "bloodInTheWall"
            // becomes "bloodInTheWall.stp".
            var replacements = new List<(string, IList<object>)> { { (interactingDialogueId, new[] { localizedFileNamesString + ".stp" }) } };

            // The interacting dialogue uses the same map, so its "Leave" option closes the window.
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions, replacements);
        }

        public override void InteractAction() {
            base.InteractAction();

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }

        #endregion INTERACTION METHODS
    }
}
