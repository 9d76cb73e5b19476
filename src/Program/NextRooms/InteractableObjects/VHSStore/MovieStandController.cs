/*
 * Runs a movie stand interactable that, once BrokenCircuitsA is cleared, offers to open a
 * story-teller file in a popup window. Otherwise it shows a lights-off dialogue. Choosing
 * "Interact" reads the file, opens it from the Mall, then sends a dialogue naming the file.
 * "Leave" dismisses the interactable and closes that window. Minimizing during an interaction does
 * the same through a different close call.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Files;
using Models;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Progress;
using Progress.Puzzles;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public class MovieStandController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "MovieStand_InitialDialogue";
        [SerializeField] private string lightsOffDialogueId = "MovieStand_LightsOff";

        /// <summary>
        /// Used both to read the file and to find its open window when closing it.
        /// </summary>
        [SerializeField] private string storyTellerFilePath = "vhsStore/movieStand.stp";

        private string interactingDialogueId = "Generic_Interacting_Option";

        /// <summary>
        /// Cached once in Initialize, so clearing the puzzle later only shows up after Initialize
        /// runs again.
        /// </summary>
        private bool areLightsOn = false;

        private readonly Dictionary<Models.NextRooms.DENextRoomsDialogue, Action> dialogueActions = new();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XVhsStore_movieStand";

        public override void Initialize()
        {
            base.Initialize();
            
            areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
        }

        /// <summary>
        /// Does nothing unless an interaction is under way, so minimizing at other times leaves the
        /// window alone.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting)
            {
                return;
            }

            var storyTellerWindow = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            if (storyTellerWindow)
            {
                storyTellerWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true, false);
            }

            DismissInteractable();
        }

        private void Start()
        {
            BindDialogueActions();
        }

        /// <summary>
        /// Both bindings use Dictionary.Add, so this must run only once; Start ensures that.
        /// </summary>
        private void BindDialogueActions()
        {
            var interactDialogue = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(interactDialogue, InspectMovieStand);

            var leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            // Dismisses first, then closes the story-teller window only if one is open.
            dialogueActions.Add(leaveDialogue, () =>
            {
                DismissInteractable();

                var storyTellerWindow = DEWindowManager.Instance.GetWindow(storyTellerFilePath);
                if (storyTellerWindow)
                {
                    storyTellerWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
                }
            });
        }

        /// <summary>
        /// Async void, so callers don't wait for it. The window opens from the Mall with
        /// DismissInteractable in its recipe. The dialogue is sent only after the window opens and
        /// the localized name is fetched.
        /// </summary>
        private async void InspectMovieStand()
        {
            var getFile = FileIO.ReadFileFromFilePath(storyTellerFilePath, Progress.DEUser.NotSet);
            var fileToOpen = await getFile;

            await fileToOpen.data.OpenFileAction(new WindowRecipe(
                fileToOpen.type.GetSoftwareType(),
                fileToOpen.GetFilepath(),
                WindowSpawningType._0_Id_Build_By_ID_In_Popup_Manager,
                default,
                default,
                TaskbarTabType.Buffer,
                false,
                DESoftwareType.Mall,
                DismissInteractable
            ));

            string targetFileName =
                await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            
            // Supplies the localized name plus ".stp" to the interacting dialogue; e.g. a
            // localized name "Stand" becomes "Stand.stp".
            List<(string, IList<object>)> contextualReplacementList = new()
            {
                (interactingDialogueId, new object[]{targetFileName + ".stp"})
            };
            
            DEMallEvent.Sender.SendConversationEvent(
                InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions, contextualReplacementList);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // Uses the value cached in Initialize, not a fresh puzzle check.
            if (areLightsOn)
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
            }
        }
    }
}
