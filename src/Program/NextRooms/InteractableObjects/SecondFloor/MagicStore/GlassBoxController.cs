/*
 * Runs the magic store glass box: a password dialog opens it, a cutscene plays, and the polaroid
 * inside is handed over. The hand-over goes through a get-item dialogue that also completes the
 * M_XMagicStore puzzle and starts an inventory cleanup. Each step is chained through
 * dialogueActions, which pairs dialogue choices with callbacks and goes out with each conversation
 * event, and through the cutscene observer, whose end event resumes the flow after OnOpenGlassBox.
 * Progress is saved as one interactable state string, "_opened" and then "_polaroidTaken", which
 * Initialize reads to restore the box pose and the polaroid's visibility.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DEInput;
using Event;
using Event.NextRooms;
using FMODUnity;
using Models;
using Models.NextRooms;
using OS.Daemon;
using Program.Mall;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Program.NextRooms.Cutscene;
using Progress;
using Progress.Actions.NextRooms;
using Progress.Puzzles;
using Progress.SaveData;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;
using Audio;
using Files;
using Windows;
using Random = UnityEngine.Random;

namespace Program.NextRooms.InteractableObjects.SecondFloor.MagicStore
{
    public class GlassBoxController : NextRoomsInteractable, IDESubscriber<DEOSEvent>, IDESubscriber<DENextRoomCutsceneEvent>
    {
        [SerializeField] private Animator glassBoxAnimator;
        [SerializeField]
        private Renderer polaroidRenderer;

        [SerializeField] private ActionContainer outOfHoleContainer;
        /// <summary>
        /// The folder window opened by InspectGlassBox. It is reused while it is alive and closed
        /// by the LeaveGlassBox choice.
        /// </summary>
        private WindowController folderWindowController;
        private bool isRunningOutOfHoleInteraction;

        /// <summary>
        /// The password input window from InteractWithGlassBox. The LeaveGlassBox choice closes it
        /// if it is still open.
        /// </summary>
        private WindowController pwdInstance;
        
        [SerializeField] private string initialDialogueId = "GlassBox_InitialDialogue";
        [SerializeField] private string lightsOffDialogueId  = "GlassBox_LightsOff";
        [SerializeField] private string hasBeenOpenedDialogueId = "GlassBox_HasBeenOpened";
        [SerializeField] private string interactingDialogueId = "GlassBox_InteractingDialogue";
        [SerializeField] private string cleanUpInventoryDialogueId = "Generic_CleanUp_Inventory";
        [SerializeField] private string glassBoxFolderFilePath = "desktopExplorer_progress/magicStore.folder";
        [SerializeField] private string glassBoxFilePath = "magicStore/glassBox.folder";
        [SerializeField] private string rabbitHatFilePath = "glassBox/Out_of_the_hole.img";

        [SerializeField] private string puzzleCompleteDialogueId = "GlassBox_PuzzleCompleted";

        /// <summary>
        /// Handed to the password dialog as the accepted entries. It holds one word in
        /// all-lowercase and all-uppercase form, so whether other casings match depends on how the
        /// dialog compares.
        /// </summary>
        private List<string> glassBoxPasswords = new List<string>
        {
            "cronos",
            "CRONOS"
        };

        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string polaroidFilePath = "polaroidFilePath";

        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XMagicStore_glassBox";
        
        public override void Initialize()
        {
            base.Initialize();

            // Subscriptions are added here and removed in OnDisable. The cutscene subscription is
            // what lets ReceiveMessage resume once the opening cutscene ends.
            DEOSObserver.Instance.AddSubscriber(this);
            DENextRoomCutsceneObserver.Instance.AddSubscriber(this);

            var persistenceRepo = NextRoomsPersistenceRepository.Instance;

            bool hasBeenOpenedBefore = persistenceRepo.GetInteractableState(InteractableID) == $"{InteractableID}_opened";
            // Both flags read the same string, so at most one of them is true. "_polaroidTaken"
            // replaces "_opened" once ClaimPolaroid runs.
            bool polaroidHasBeenTaken = persistenceRepo.GetInteractableState(InteractableID) == $"{InteractableID}_polaroidTaken";

            if (hasBeenOpenedBefore || polaroidHasBeenTaken)
            {
                // Layer 0 at normalized time 1 jumps straight to the end of the Unlocked state. A
                // reload therefore shows the open box without replaying the animation.
                glassBoxAnimator.Play("Unlocked", 0, 1);
            }

            // Only the taken state hides the polaroid, so a box that is opened but not yet emptied
            // still shows it.
            polaroidRenderer.enabled = !polaroidHasBeenTaken;
        }

        private void Start()
        {
            BindDialogueActions();
        }

        private void OnDisable()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
            DENextRoomCutsceneObserver.Instance.DeleteSubscriber(this);
        }

        private void BindDialogueActions()
        {

            var unlockGlassBoxDialogue = InteractableDialogues.GetDialogueById("UnlockGlassBox");
            dialogueActions.Add(unlockGlassBoxDialogue, InteractWithGlassBox);

            var leaveGlassBoxDialogue = InteractableDialogues.GetDialogueById("LeaveGlassBox");
            dialogueActions.Add(leaveGlassBoxDialogue, () =>
            {
                // Unity's object bool check also treats a destroyed window as absent, so closing
                // is skipped for windows the player already shut.
                if (folderWindowController)
                {
                    folderWindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
                }

                if (pwdInstance)
                {
                    pwdInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
                }

                DismissInteractable();
            });

            var acceptGlassOpenDialogue = InteractableDialogues.GetDialogueById("Accept_GlassOpen");
            dialogueActions.Add(acceptGlassOpenDialogue, InspectGlassBox);

            var okDialogue = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(okDialogue, ClaimPolaroid);

            var okCleanupDialogue = InteractableDialogues.GetDialogueById("CleanUp_OK");
            dialogueActions.Add(okCleanupDialogue, CleanUpInventory);
        }

        private async void InteractWithGlassBox()
        {
            try
            {
                // Spawns the password prompt. The same window's InputDialogController is then set
                // up, given a localized body text and switched to password mode.
                pwdInstance = await WindowSpawnerController.SpawnWindow(
                               new WindowRecipe(
                                   DESoftwareType.InputDialog,
                                   "",
                                   WindowSpawningType.Centered,
                                   default,
                                   default,
                                   TaskbarTabType.User,
                                   false));

                var inputDialogController = pwdInstance.GetComponent<InputDialogController>();

                pwdInstance.SetupAndFocusWindow("", DESoftwareType.InputDialog, filepath: null, softController: inputDialogController);

                string body = await LocalizationUtils.GetLocalizedOSString("OS_InputDialog_PasswordBody");

                // A correct entry runs OnOpenGlassBox, and the second callback dismisses the
                // interactable. The interacting dialogue below is sent right after setup, without
                // waiting for an answer.
                inputDialogController.InitializeAsPasswordDialog(body, glassBoxPasswords, _ => { OnOpenGlassBox();}, _ => DismissInteractable());

                var interactingDialogue = InteractableDialogues.GetDialogueById(interactingDialogueId);
                DEMallEvent.Sender.SendConversationEvent(interactingDialogue, dialogueActions);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error while attempting to Open {InteractableID} EX: {ex}");
            }
        }
        
        private void OnOpenGlassBox()
        {
            // The Mall window is looked up on every open, because the cutscene controller is
            // reached through its NextRoomWindowController.
            var mallWindowController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall).GetComponent<NextRoomWindowController>();
            
            // Cutscene input stays on until ReceiveMessage sees CutsceneEnd for this cutscene and
            // turns it off.
            InputController.Instance.SetCutsceneInput(true);
            mallWindowController.NextRoomsCutsceneController.PlayCutscene(DENextRoomCutscene.MagicStoreGlassBoxOpen);
            AudioController.PlayOneShot(FMODEvents.Instance.nr_magicStoreGlassBoxOpen);
            // "_opened" is saved now, so a reload before the polaroid is claimed still restores
            // the unlocked pose in Initialize.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, $"{InteractableID}_opened");
        }

        private async UniTask GetPolaroidFromGlassBox()
        {
            DismissInteractable(false);

            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            // polaroidFilePath is used here as a localization key. With a localized name N, the
            // get-item text becomes "N.img".
            string key = await LocalizationUtils.GetLocalizedFileNamesString(polaroidFilePath) + ".img";

            List<(string, IList<object>)> replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new[] { key })
            };

            // The polaroid vanishes from the box before the animation plays, but the taken state
            // is only written in ClaimPolaroid after Ok.
            polaroidRenderer.enabled = false;
            
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, true);
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        private async void InspectGlassBox()
        {
            // Refocuses the existing folder window rather than opening a second one. The bool
            // check is false once that window has been destroyed.
            if (folderWindowController)
            {
                folderWindowController.FocusWindow();
            }
            else
            {
                var file = await FileIO.ReadFileFromFilePath(glassBoxFolderFilePath, DEUser.NotSet);
                
                // Opens the folder read from glassBoxFolderFilePath with a Buffer taskbar tab,
                // passing the Mall software type and DismissInteractable into the recipe.
                folderWindowController =
                    await file.data.OpenFileAction(
                        new WindowRecipe( 
                            file.type.GetSoftwareType(),
                            file.GetFilepath(),
                            WindowSpawningType.Default,
                            default,
                            default,
                            TaskbarTabType.Buffer,
                            false,
                            DESoftwareType.Mall,
                            DismissInteractable));
                
                folderWindowController.GetComponent<FileExplorerController>().SetGoToDocumentButtonState(false);
            }
            
            var interactingDialogue = InteractableDialogues.GetDialogueById(interactingDialogueId);
            DEMallEvent.Sender.SendConversationEvent(interactingDialogue, dialogueActions);
        }

        public override void InteractAction()
        {
            base.InteractAction();
            
            bool hasCrystalBeenCleared =
                SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            
            bool hasTheHandBeenCleared =
                SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XMagicStore);

            // Branch order: if BrokenCircuitsA is not cleared, the lights-off dialogue shows. If
            // it is cleared and M_XMagicStore is too, the completion dialogue shows. If only
            // BrokenCircuitsA is cleared, the initial dialogue shows.
            if (hasCrystalBeenCleared)
            {
                if (hasTheHandBeenCleared)
                {
                    var puzzleComplete = InteractableDialogues.GetDialogueById(puzzleCompleteDialogueId);
                    DEMallEvent.Sender.SendConversationEvent(puzzleComplete, dialogueActions);
                    return;
                }

                var initialDialogue = InteractableDialogues.GetDialogueById(initialDialogueId);
                DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
            }
            else
            {
                var lightsOffDialogue = InteractableDialogues.GetDialogueById(lightsOffDialogueId);
                DEMallEvent.Sender.SendConversationEvent(lightsOffDialogue, dialogueActions);
            }
        }

        private async void ClaimPolaroid()
        {
            await playerAnimationController.FinishGetItemAnimation();

            // The state moves to "_polaroidTaken" before the puzzle is completed, so Initialize
            // hides the polaroid on any later load.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, $"{InteractableID}_polaroidTaken");

            var puzzle = ProgressController.Instance.GetPuzzle(DEPuzzleId.M_XMagicStore);
            // Completing M_XMagicStore here is what later routes InteractAction to the completion
            // dialogue.
            ProgressController.Instance.SelfCompletePuzzle(puzzle);

            // Data is captured only when no FirstMallPuzzleSolved value exists yet. Only the first
            // mall puzzle solved records its space name and a UTC timestamp formatted with the
            // invariant culture.
            if (DaemonSystemDataController.GetData(DEDaemonMetric.FirstMallPuzzleSolved) == null)
            {
                DaemonSystemDataController.CaptureData(DEDaemonMetric.FirstMallPuzzleSolved, "SpaceName_Mall_MagicStore");
                DaemonSystemDataController.CaptureData(DEDaemonMetric.FirstMallPuzzleTimestamp, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            }

            var cleanUpInventory = InteractableDialogues.GetDialogueById(cleanUpInventoryDialogueId);
            DEMallEvent.Sender.SendConversationEvent(cleanUpInventory, dialogueActions);
        }

        private async void CleanUpInventory()
        {
            // Cleanup lists these three file ids. The end-of-conversation event is sent only after
            // Execute finishes.
            var cleanup = new DECleanupInventoryAction()
            {
                requireFileIds = new List<string>
                {
                    "m_px_fortuneTicket",
                    "m_px_cardDeck",
                    "m_px_rabbit_drawing"
                }
            };

            await cleanup.Execute();

            DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: true);
            OnInteractionDismissed();
        }

        private async void OutOfHoleInteraction()
        {
            isRunningOutOfHoleInteraction = true;

            await outOfHoleContainer.RunActionsAsUniTask();
            DismissInteractable(false);
            
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, $"{InteractableID}_polaroidTaken");
            
            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            List<(string, IList<object>)> replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new[] { polaroidFilePath })
            };
            
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, true);
            
            isRunningOutOfHoleInteraction = false;
            polaroidRenderer.enabled = false;
            
            if (folderWindowController)
            {
                folderWindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }
        }

        /// <summary>
        /// Required by IDESubscriber&lt;DEOSEvent&gt;. OS events are ignored here.
        /// </summary>
        public void ReceiveMessage(DEOSEvent osEvent)
        {
        }

        public async void ReceiveMessage(DENextRoomCutsceneEvent cutsceneEvent)
        {
            // Reacts only to CutsceneEnd of MagicStoreGlassBoxOpen. It snaps the box to its
            // unlocked pose, releases cutscene input, then starts the polaroid hand-over.
            if (cutsceneEvent.Cutscene == DENextRoomCutscene.MagicStoreGlassBoxOpen &&
                cutsceneEvent.CutsceneEventType == NextRoomCutsceneEventType.CutsceneEnd)
            {
                glassBoxAnimator.Play("Unlocked", 0, 1);
                InputController.Instance.SetCutsceneInput(false);

                await GetPolaroidFromGlassBox();
            }
        }
    }
}
