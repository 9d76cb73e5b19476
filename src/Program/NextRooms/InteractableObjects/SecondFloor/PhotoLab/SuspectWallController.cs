/*
 * Lets the player view the suspect wall image file in the photo lab. Interacting shows the initial
 * conversation. Its Inspect choice opens the image in its own window linked to the Mall, then
 * shows the interacting conversation with the localized file name plus ".img". Choosing Leave, or
 * minimizing the mall view mid-interaction, closes that window and ends the interaction.
 */
using System;
using System.Collections.Generic;
using Files;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Models.NextRooms;
using Models;
using Progress;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Windows;
using Sirenix.Utilities;
using UnityEngine;
using Utils;


namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public class SuspectWallController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "SuspectWall_InitialDialogue";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
        
        /// <summary>
        /// Virtual path of the image; it is also the key for finding its open preview window.
        /// </summary>
        [SerializeField] private string suspectsImageFilePath = "photolab/suspectWall.img";
        
        /// <summary>
        /// Choice-to-callback map, filled once in Start and passed with every conversation this
        /// object sends.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XPhotoLab_SuspectWall";
        
        private void Start()
        {
            BindDialogueActions();
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectDialogue = InteractableDialogues.GetDialogueById("Inspect");
            dialogueActions.Add(inspectDialogue, OpenSuspectWall);
            
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissSuspectWall);
        }
        
        /// <summary>
        /// Does nothing outside an interaction. Otherwise it closes the preview window, with true
        /// as the second argument, before ending the interaction.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting)
                return;
            
            WindowController previewWindow = DEWindowManager.Instance.GetWindow(suspectsImageFilePath);
            if (previewWindow)
                previewWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true);

            DismissInteractable();
        }

        /// <summary>
        /// Ends the interaction first, then closes any open preview window with false as the second
        /// argument.
        /// </summary>
        private void DismissSuspectWall()
        {
            DismissInteractable();
            
            WindowController previewWindow = DEWindowManager.Instance.GetWindow(suspectsImageFilePath);
            if (previewWindow)
                previewWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
        }
        
        /// <summary>
        /// Opens the image in a window whose recipe also receives DismissInteractable. It then
        /// shows the interacting dialogue with the localized name plus ".img", keeping the
        /// Inspect/Leave choices.
        /// </summary>
        private async void OpenSuspectWall()
        {
            DEFile fileToOpen = await FileIO.ReadFileFromFilePath(suspectsImageFilePath, DEUser.NotSet);
            DEFileData data = fileToOpen.data;
            DESoftwareType softwareType = fileToOpen.type.GetSoftwareType();
            string filepath = fileToOpen.GetFilepath();

            await data.OpenFileAction(new WindowRecipe(softwareType, filepath, default(WindowSpawningType), default(Vector2), default(Vector2), TaskbarTabType.Buffer, false, DESoftwareType.Mall, DismissInteractable, false));
            string id = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            List<(string dialogueId, IList<object> replacements)> replacements = new List<(string dialogueId, IList<object> replacements)>()
            {
                (interactingDialogueId, new object[] { $"{id}.img" })
            };
            
            DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions, replacements);
        }

        /// <summary>
        /// Always opens with the initial dialogue; the chosen option then runs its callback from
        /// dialogueActions.
        /// </summary>
        public override void InteractAction()
        {
            base.InteractAction();
            
            DENextRoomsDialogue initialDialogue = InteractableDialogues.GetDialogueById(initialDialogueId); 
            DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
        }
    }
}
