/*
 * Runs a fish tank interactable that opens a story file in its own app window when inspected, then
 * shows an "interacting" conversation that names that file. InteractAction chooses the opening
 * dialogue based on whether the BrokenCircuitsA puzzle is cleared. The Leave option and minimizing
 * both look up the open story window by its file path, close it, and dismiss the interaction.
 * InspectFishTank waits for the window to open before it sends the follow-up conversation.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Program.NextRooms.Roomies;
using UnityEngine;
using Windows;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Progress;
using Utils;

namespace Program.NextRooms.InteractableObjects.PetStore
{
    using Cysharp.Threading.Tasks;
    
    public class EmptyFishTankController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "EmptyFishTank_InitialDialogue";
        [SerializeField] private string lightsOffDialogueId = "EmptyFishTank_LightsOff";
        /// <summary>
        /// This single path is used both to read the file and as the key to find its open window
        /// later.
        /// </summary>
        [SerializeField] private string storyTellerFilePath = "petStore/brokenAquarium.stp";
        
        private string interactingDialogueId = "Generic_Interacting_Option";
        private string sketchyPath;

        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XPetStore_EmptyFishTank";
        
        private void Start()
        {
            BindDialogueActions();
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectFT = InteractableDialogues.GetDialogueById("InspectFishTank");
            dialogueActions.Add(inspectFT, InspectFishTank);

            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            // Leave closes the story window first, if one exists, then dismisses the interaction.
            dialogueActions.Add(leave, () =>
            {
                WindowController storyTellerAlreadyOpen = DEWindowManager.Instance.GetWindow(storyTellerFilePath);

                if (storyTellerAlreadyOpen)
                {
                    storyTellerAlreadyOpen.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                }
                
                DismissInteractable();
            });
        }
        
        public override void OnNextRoomsMinimized()
        {
            // Does nothing unless an interaction is in progress, so minimizing at other times
            // leaves any window alone.
            if (!IsInteracting) return;
            WindowController storyTellerAlreadyOpen = DEWindowManager.Instance.GetWindow(storyTellerFilePath);

            if (storyTellerAlreadyOpen)
            {
                storyTellerAlreadyOpen.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true);
            }

            DismissInteractable();
        }

        /// <summary>
        /// Reads the file, works out the app from the file type and opens it. The recipe marks the
        /// Mall as the related software and passes DismissInteractable along. The conversation is
        /// sent only after the window has opened.
        /// </summary>
        private async void InspectFishTank()
        {
            DEFile fileToOpen = await Files.FileIO.ReadFileFromFilePath(storyTellerFilePath);
            var data = fileToOpen.data;
            DESoftwareType appToUse = fileToOpen.type.GetSoftwareType();
            var filePath = fileToOpen.GetFilepath();
            await data.OpenFileAction(new WindowRecipe(appToUse, filePath, WindowSpawningType.Default, Vector2.zero, Vector2.zero, TaskbarTabType.Buffer, false, DESoftwareType.Mall, DismissInteractable, false));

            // The localized name gets ".stp" appended. For example, a localized name "aquarium" is
            // shown as "aquarium.stp".
            var fileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            
            // Each replacement pairs a dialogue id with the arguments filled into that dialogue's
            // text.
            var replacements = new List<(string, IList<object>)>
            {
                (interactingDialogueId, new object[] { fileName + ".stp" })
            };
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions, replacements);
        }
  
        public override void InteractAction()
        {
            base.InteractAction();

            // With BrokenCircuitsA cleared the initial dialogue is shown; otherwise the lights-off
            // dialogue is shown. Both share the same options.
            if (SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.BrokenCircuitsA))
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
            }
        }
    }
}
