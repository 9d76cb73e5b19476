/*
 * Lets the player inspect a trash can by opening a story file in a window while a conversation
 * stays on screen. InteractAction shows the initial dialogue, and its Interact option reads the
 * file at storyTellerFilePath. The file is opened with a close callback that dismisses the
 * interaction, and then a dialogue naming the localized file is shown. Leaving, or minimizing
 * while interacting, dismisses the interaction and closes that window if it is still open.
 */
using System;
using System.Collections.Generic;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms.Player;
using StringConstants;
using UnityEngine;
using Windows;
using Utils;

namespace Program.NextRooms.InteractableObjects
{
    public class TrashCanController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "VendingMachineTrashCan_InitialDialogue";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
        [SerializeField] private string storyTellerFilePath = "vendingMachine/followingTrails.stp";
        
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XVendingMachine_trashCan";
    
        #region Initialization
        private void Start()
        {
            BindDialogueActions();
        }
        
        public override void OnNextRoomsMinimized()
        {
            // Minimizing outside an interaction does nothing; otherwise the story window is closed
            // before the interaction is dismissed.
            if (!IsInteracting)
                return;
            
            // The window is looked up by the same path used to open it; when none is found the
            // check is false and closing is skipped.
            WindowController window = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            
            if (window)
            {
                window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }

            DismissInteractable();
        }
        private void BindDialogueActions()
        {
            DENextRoomsDialogue interactDialogue = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(interactDialogue, InspectTrashCan);
            
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            // Unlike the minimize path, this dismisses before closing and passes false as the
            // second CloseWindow argument.
            dialogueActions.Add(leaveDialogue, () =>
            {
                DismissInteractable();
                
                WindowController window = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
                
                if (window)
                {
                    window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
                }
            });
        }
        #endregion

        #region Interaction
        
        private async void InspectTrashCan()
        {
            DEFile fileToOpen = await FileIO.ReadFileFromFilePath(storyTellerFilePath);

            DEFileData fileData = fileToOpen.data;
            DESoftwareType softwareType = fileToOpen.type.GetSoftwareType();
            string filepath = fileToOpen.GetFilepath();
            // DismissInteractable is registered as the window's close callback, so closing the
            // window by itself also ends the interaction.
            await fileData.OpenFileAction(new WindowRecipe(softwareType, filepath,
                closeWindowCallback: () => DismissInteractable()));

            string fileName = await global::Utils.LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            
            // The localized name gets an .stp suffix, e.g. a name Trails is shown as Trails.stp in
            // the interacting dialogue's slot.
            var replacements = new List<(string, IList<object>)>
            {
                (interactingDialogueId, new[] { $"{fileName}.stp"})
            };  
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions, replacements);
        }

        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
        }
        #endregion
    }
}
