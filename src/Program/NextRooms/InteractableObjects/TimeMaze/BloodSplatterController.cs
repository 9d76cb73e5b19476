/*
 * Runs the blood-splatter interactable in the time maze. Using it opens a conversation whose
 * InspectBlood option reads the .stp file at storyTellerFilePath, opens it in a window, and then
 * reopens the conversation with the file's localized name. Closing that window dismisses the
 * interactable through its close callback. Leave and minimizing also dismiss, and they close
 * whatever window is found for the same path. The first inspection sends a one-time Pizarro
 * message tracked in NextRoomsPersistenceRepository.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress;
using Progress.SaveData;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.TimeMaze
{
    public class BloodSplatterController : NextRoomsInteractable
    {
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XTimeMaze_BloodSplatter";

        [SerializeField]
        private string initialDialogueId = "BloodSplatter_InitialDialogue";

        [SerializeField]
        private string interactingDialogueId = "Generic_Interacting_Option";

        /// <summary>
        /// Used both to read the file and to look up its window, so this one value ties opening and
        /// closing together.
        /// </summary>
        [SerializeField]
        private string storyTellerFilePath = "timeMaze/timeless_despair.stp";

        private Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new();

        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectDialogue = InteractableDialogues.GetDialogueById("InspectBlood");
            dialogueActions.Add(inspectDialogue, InspectBlood);

            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, () =>
            {
                DismissInteractable();
                
                WindowController storyTellerWindowController =
                    DEWindowManager.Instance.GetWindow(storyTellerFilePath);
                // Unity's bool conversion is false when no window is found, so Leave works whether
                // or not the file was opened.
                if (storyTellerWindowController)
                    storyTellerWindowController.CloseWindow();
            });
        }

        public override void OnNextRoomsMinimized()
        {
            // Minimizing does nothing unless this interactable is in use.
            if (IsInteracting == false)
                return;

            WindowController storyTellerWindowController =
                DEWindowManager.Instance.GetWindow(storyTellerFilePath);
            if (storyTellerWindowController)
                storyTellerWindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true);

            DismissInteractable();
        }

        public override void InteractAction()
        {
            base.InteractAction();
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId),
                dialogueActions);
        }

        private async void InspectBlood()
        {
            var fileToOpen = await FileIO.ReadFileFromFilePath(storyTellerFilePath);

            // Awaited, so the Pizarro message and the follow-up dialogue come only after the open
            // action completes.
            await fileToOpen.data.OpenFileAction(new WindowRecipe(fileToOpen.type.GetSoftwareType(),
                filepath: fileToOpen.GetFilepath(),
                closeWindowCallback: DismissInteractable));

            if (NextRoomsPersistenceRepository.Instance.HasSeenPizarroTimeMazeStp() == false)
            {
                // The flag is set right after sending, so later inspections skip the message.
                DEPizarroEvent.Sender.SendSimpleMessageEvent("Max_TimeMazeA_OpenStp", DEPizarroAnimation.Surprised);
                NextRoomsPersistenceRepository.Instance.SetHasSeenPizarroTimeMazeStp(true);
            }

            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            var interactKeys = new List<(string, IList<object>)>
            {
                // The localized name plus ".stp" is the single argument for interactingDialogueId;
                // a name of "Notes" would be passed as "Notes.stp".
                new(interactingDialogueId, new object[] { fileName + ".stp" })
            };
            List<(string, IList<object>)> tvStackFileActions = interactKeys;
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId),
                dialogueActions, tvStackFileActions);
        }
    }
}
