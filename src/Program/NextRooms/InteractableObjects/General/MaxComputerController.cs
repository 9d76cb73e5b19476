/*
 * Runs a computer the player can interact with. Interacting opens one of three dialogues, chosen
 * by the guppy-mode flag and then by the saved state. Choosing Inspect plays a printing sound and
 * a get-item animation, then shows a new-item dialogue naming a localized file. Choosing OK
 * finishes that animation, runs the configured actions, saves a printed marker and dismisses the
 * interaction. Dialogue choices reach these methods through a callback map filled in Start, so
 * Start must run before any conversation is sent.
 */
using Audio;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using Models.NextRooms;
using Program.NextRooms.Player;
using Progress.SaveData;
using SODefinitions.Puzzle;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.General
{
    public class MaxComputerController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "MaxComputer_InitialDialogue";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string hasPrintedFileDialogueId = "MaxComputer_PrintedFile";
        private string computerFileFilePath = "filename_max_computerFile";
        [SerializeField] private string guppyModeDialogueId = "MaxComputer_GuppyDialogue";
        [SerializeField] private ActionContainer interactionActionContainer;
        [SerializeField] private bool isGuppyModeActive;
        /// <summary>
        /// Maps each dialogue option to the method it triggers; every conversation event sent here
        /// passes this map so a chosen option runs its callback.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XMaxIntro_maxComputer";

        private void Start()
        {
            BindDialogueActions();
        }

        /// <summary>
        /// Dictionary.Add throws if a lookup returns null or two lookups return the same dialogue,
        /// so these ids must resolve to distinct dialogues.
        /// </summary>
        private void BindDialogueActions()
        {
            var inspect = InteractableDialogues.GetDialogueById("Inspect");
            dialogueActions.Add(inspect, InteractWithComputer);
            var leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, DismissInteractable);
            var ok = InteractableDialogues.GetDialogueById("OK");
            dialogueActions.Add(ok, GetPrintedFile);
        }

        private async void GetPrintedFile()
        {
            await playerAnimationController.FinishGetItemAnimation();
            interactionActionContainer.RunActions();
            // Saves the marker that InteractAction compares against, so later interactions open
            // the printed-file dialogue.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID,
                $"{InteractableID}_printedFile");
            DismissInteractable();
        }

        private async void InteractWithComputer()
        {
            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            var localizedFilename =
                await LocalizationUtils.GetLocalizedFileNamesString(computerFileFilePath);

            // Fills the new-item dialogue's parameter with the file name plus an extension: a
            // localized name "report" is shown as "report.npg".
            var replacements = new List<(string interactableDialogueID, IList<object> params_)>
            {
                (getItemDialogueId, new object[] { localizedFilename + ".npg" })
            };

            AudioController.PlayOneShot(FMODEvents.Instance.nr_maxRoomPrinting, 0.1f);

            // The conversation is sent only after the animation task completes.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.NPG, false);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        public override void InteractAction()
        {
            base.InteractAction();
            // Guppy mode takes priority and ignores any saved state.
            if (isGuppyModeActive)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(guppyModeDialogueId),
                    dialogueActions);
            }
            else
            {
                var persistenceState =
                    NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
                // Any state other than the exact marker, including none, selects the initial
                // dialogue.
                var dialogue = persistenceState != $"{InteractableID}_printedFile"
                    ? InteractableDialogues.GetDialogueById(initialDialogueId)
                    : InteractableDialogues.GetDialogueById(hasPrintedFileDialogueId);

                if (dialogue != null)
                {
                    DEMallEvent.Sender.SendConversationEvent(dialogue, dialogueActions);
                }
                else
                {
                    Debug.LogError($"Dialogue: [{initialDialogueId}] not found");
                }
            }
        }
    }
}
