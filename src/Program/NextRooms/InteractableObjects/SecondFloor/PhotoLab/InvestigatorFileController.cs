/*
 * Lets the player inspect a photo lab object through dialogue and opens the file stored at
 * investigatorFileFilePath in a desktop window. Initialize hides the object once the saved
 * interactable state marks it as taken. Start binds dialogue options to handlers in
 * dialogueActions, and every conversation event sent from here passes that map along. Choosing
 * inspect reads the file, opens its window, and then shows the interacting dialogue with the
 * localized file name. Leaving, closing the window or minimizing all end the interaction.
 */
using System.Collections.Generic;
using Event;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using Progress.SaveData;
using Program.NextRooms.Player;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public class InvestigatorFileController : NextRoomsInteractable
    {
        // Initial dialogue to interact with the InvestigatorFile
        [SerializeField] string initialDialogueId = "PhotoLabInvestigatorFile_InitialDialogue";

        // Dialogue when interacting with the file
        string interactingDialogueId = "Generic_Interacting_Option";

        // Path where the Investigator file is stored
        [SerializeField] string investigatorFileFilePath = "photolab/investigatorFile.stp";

        [SerializeField] ActionContainer investigatorFileContainer;

        bool hasTakenInvestigatorFile;
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XPhotoLab_InvestigatorFile";
        /// <summary>
        /// Maps each dialogue option to the handler that runs when it is chosen. It is filled once
        /// in Start, and Dictionary.Add throws if two lookups return the same dialogue object.
        /// </summary>
        Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new();
        public override void Initialize()
        {
            base.Initialize();

            string state = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
            // The file counts as taken only when the stored state equals the ID plus "_taken",
            // e.g. "XPhotoLab_InvestigatorFile_taken". Any other state, including an empty one,
            // leaves the object active.
            hasTakenInvestigatorFile = state == InteractableID + "_taken";
            if (hasTakenInvestigatorFile) gameObject.SetActive(false);
        }

        void Start()
        {
            BindDialogueActions();
        }

        void BindDialogueActions()
        {
            DENextRoomsDialogue inspectInvestigatorFile = InteractableDialogues.GetDialogueById("InspectInvestigatorFile");
            dialogueActions.Add(inspectInvestigatorFile, InspectInvestigatorFile);

            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, DismissInvestigatorFile);
        }
        
        public override void OnNextRoomsMinimized()
        {
            // There is nothing to clean up unless an interaction is open. The window is looked up
            // by the same file path it was opened with, so both paths must stay in step.
            if(!IsInteracting) return;
            
            WindowController existingWindow = DEWindowManager.Instance.GetWindow(investigatorFileFilePath);
            if(existingWindow)
            {
                existingWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }
            DismissInteractable();
        }

        void DismissInvestigatorFile()
        {
            DismissInteractable();
            
            // The window may already be gone when Leave is chosen after it was closed, so the
            // lookup is checked before CloseWindow.
            WindowController existingWindow = DEWindowManager.Instance.GetWindow(investigatorFileFilePath);
            if(existingWindow)
            {
                existingWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }
        }
        
        async void InspectInvestigatorFile()
        {
            DEFile fileToOpen = await Files.FileIO.ReadFileFromFilePath(investigatorFileFilePath);
            // Awaits the window opening before the dialogue is sent, so the conversation appears
            // with the window. Closing the window later ends the interaction through the
            // DismissInteractable callback.
            await fileToOpen.data.OpenFileAction(new WindowRecipe(fileToOpen.type.GetSoftwareType(), fileToOpen.GetFilepath(), closeWindowCallback:DismissInteractable));
            DENextRoomsDialogue interactingDialogue = InteractableDialogues.GetDialogueById(interactingDialogueId);
            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            // The single placeholder fills the interacting dialogue with the localized name plus
            // the extension, e.g. a localized name "Report" becomes "Report.stp".
            List<(string dialogueId, IList<object> args)> placeholderDialogueIds = new List<(string dialogueId, IList<object> args)>()
            {
                (
                    interactingDialogueId,
                    new object[]
                    {
                        $"{fileName}.stp"
                    }
                )
            };
            
            DEMallEvent.Sender.SendConversationEvent(interactingDialogue, dialogueActions, placeholderDialogueIds);
        }

        public override void InteractAction()
        {
            base.InteractAction();
            
            // Conversations start from the initial dialogue. Every later choice is routed through
            // dialogueActions, which must already be filled by Start.
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
    }
}
