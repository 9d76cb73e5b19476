/*
 * A photo lab door that opens once its nonogram sketch file is solved. Interacting sends an
 * opening dialogue whose options either open the sketch file in its app or leave and close that
 * window. While the door is enabled it listens for sketch events; a FinishPicross event closes the
 * puzzle window, saves the opened state, locks the player into cutscene mode for the door
 * animation, then shows an OK dialogue. Choosing OK gives control back, sets the notification flag
 * and enables the exit volume. Initialize reads the saved state so that a door opened earlier
 * starts open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Event;
using Event.NextRooms;
using Models;
using Program.Chronolog;
using Program.NextRooms.Player;
using Progress.SaveData;
using Audio;
using Files;
using Windows;
using UnityEngine;
using DG.Tweening;
using Sirenix.Utilities;
using Utils;
using Cysharp.Threading.Tasks;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.Roomies;

namespace Program.NextRooms.InteractableObjects.PhotoLab
{
    public class NonogramDoorController : NextRoomsInteractable, IDESubscriber<DESketchyEvent>
    {
        [SerializeField] string initialDialogueId = "NonogramDoor_InitialDialogue";
        [SerializeField] string interactingDialogueId = "NonogramDoor_InteractingDialogue";
        [SerializeField] string nonogramFilePath = "photolab/nonogramDoor.skt";
        [SerializeField] private string artStoreDoorUnlocked = "Notification_Nonogram_Door_Unlocked";
        
        /// <summary>
        /// Path of the chronolog entry that InteractAction checks to see whether it has been read.
        /// </summary>
        private string chronologFilePath = "inventory/05-22-1996.res";
        
        /// <summary>
        /// Filled once in Start, then passed with the initial and interacting dialogues.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        /// <summary>
        /// Active only once the door is open, set either by Initialize from saved state or by the
        /// OK action.
        /// </summary>
        [SerializeField] private GameObject photoLabExitVolume;
        
        private Animator nonogramDoorAnimator;
        /// <summary>
        /// Assigned only in ReceiveMessage; the OK action in SendOKDialogueToNextRooms depends on
        /// that having happened.
        /// </summary>
        private NextRoomWindowController nextRoomWindowController;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XPhotoLab_NonogramDoor";

        // Ok
        private string okDialogueOption = "Generic_Ok_Option";
        
        private void Start()
        {
            BindDialogueActions();
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so sketch events reach the door only while it
            // is enabled.
            DESketchyObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DESketchyObserver.Instance.DeleteSubscriber(this);
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectNonogram = InteractableDialogues.GetDialogueById("InspectNonogram");
            dialogueActions.Add(inspectNonogram, InspectNonogram);
            
            DENextRoomsDialogue leaveInteraction = InteractableDialogues.GetDialogueById("Leave");
            // Leave ends the interaction and closes the nonogram window if it is open.
            dialogueActions.Add(leaveInteraction, () =>
            {
                DismissInteractable();
                var windowController = DEWindowManager.Instance.GetWindow(nonogramFilePath);
                if (windowController)
                {
                    windowController.CloseWindow();
                }
            });
        }

        public override void OnNextRoomsMinimized()
        {
            // Minimizing only matters during an interaction; otherwise there is nothing to close.
            if (!IsInteracting)
            {
                return;
            }

            var windowController = DEWindowManager.Instance.GetWindow(nonogramFilePath);
            if (windowController)
            {
                windowController.CloseWindow();
            }

            DismissInteractable();
        }
        
        public override void Initialize()
        {
            base.Initialize();

            // TryGetComponent leaves the animator null if the door has no Animator.
            TryGetComponent(out nonogramDoorAnimator);
            // The saved state is compared with the id plus "_opened", that is
            // "XPhotoLab_NonogramDoor_opened", the same value ReceiveMessage writes.
            bool completedPhotoLabPuzzle = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_opened";
            if (completedPhotoLabPuzzle)
            {
                // A normalized time of 1 jumps to the end of "OpenDoor", so the door appears open
                // without playing the animation.
                nonogramDoorAnimator.Play("OpenDoor", 0, 1);
            }

            photoLabExitVolume.SetActive(completedPhotoLabPuzzle);
        }

        /// <summary>
        /// Reads the sketch file, opens it through its artifact data's own open action, then sends
        /// the interacting dialogue naming the file.
        /// </summary>
        private async void InspectNonogram()
        {
            DEFile fileToOpen = await FileIO.ReadFileFromFilePath(nonogramFilePath);
            var artifactDataToUse = fileToOpen.data;
            var softwareTypeToOpen = fileToOpen.type.GetSoftwareType();
            var filepathToOpen = fileToOpen.GetFilepath();

            // DismissInteractable is the window's callback, so closing the puzzle window ends the
            // interaction.
            await artifactDataToUse.OpenFileAction(new WindowRecipe(softwareTypeToOpen, filepathToOpen, WindowSpawningType.AppAlreadyOpen, Vector2.zero, Vector2.zero, TaskbarTabType.Buffer, false, DESoftwareType.Mall, DismissInteractable));
            
            // The localized file name gets ".skt" appended, for example a name "Door" becomes
            // "Door.skt" in the placeholder.
            var fileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            var placeHolderList = new List<(string, IList<object>)>
                { ("Generic_Interacting_Option", new object[] { fileName+".skt" }) };
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId),dialogueActions, placeHolderList);
        }

        public override async void InteractAction()
        {
            // The initial dialogue goes out before the chronolog read is awaited, so it does not
            // wait for file IO.
            base.InteractAction();

            // Send Initial Dialogue
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId),dialogueActions);
            
            // Retrieve the chronolog
            var chronologFileList = await FileIO.ReadChronologEntriesForUserAsync(ChronologUser.Maximus);
            // An entry counts as read only if its path matches chronologFilePath and its content
            // is not blank.
            var hasReadChronolog = chronologFileList.fileList.Any(entry => !entry.content.IsNullOrWhitespace() && entry.filepath == chronologFilePath);
            
            // Show a Pizzaroo Shout—if it hasn't shown yet—to let the player know they can come back to this door
            if (!NextRoomsPersistenceRepository.Instance.FirstTimeInteractingWithNonogramDoor() && hasReadChronolog)
            {
                // Shown only when the repository flag is false and the entry has been read;
                // setting the flag right after means it is shown once.
                DEPizarroEvent.Sender.SendBlockingMessageEvent("Max_NonogramDoor_InteractFirstTime", DEPizarroAnimation.Hearts);
                NextRoomsPersistenceRepository.Instance.SetFirstTimeInteractingWithNonogramDoor(true);
            }
        }

        /// <summary>
        /// Only FinishPicross is handled; all other sketch events are ignored.
        /// </summary>
        public async void ReceiveMessage(DESketchyEvent deEvent)
        {
            if (deEvent.EventType == DESketchyEventType.FinishPicross)
            {
                WindowController windowController = DEWindowManager.Instance.GetWindow(nonogramFilePath);
                AudioController.PlayOneShot(FMODEvents.Instance.nr_nonoGramDoorSuccess);
                if (windowController)
                {
                    windowController.CloseWindow();
                }
                
                // The animation to eject the player to Art Store
                WindowController nextRoomsWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
                // The Mall window's controller is kept in the field for the OK action used later.
                nextRoomWindowController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
                nextRoomWindowController.DisableNextRoomPlayerControls();
                nextRoomWindowController.SetNextRoomCutsceneMode(true);
                // The opened state is saved before the animation; this is the value Initialize
                // checks.
                NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_opened");

                // Setup open the door
                AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_rollingMetalDoor, this.transform);
                // Cutscene mode is left only after "OpenDoor" finishes, but movement stays
                // disabled until OK is chosen.
                await nonogramDoorAnimator.TriggerAndWaitForAnimation("OpenDoor");
                
                // Set the player back in control
                nextRoomWindowController.SetNextRoomCutsceneMode(false);
                
                // Send the player to Art Store Ok Dialogue
                SendOKDialogueToNextRooms(artStoreDoorUnlocked);
            }
        }
        
        /// <summary>
        /// Builds a two-node dialogue on the fly: a message whose single option is OK, plus the OK
        /// node that carries the action.
        /// </summary>
        private void SendOKDialogueToNextRooms(string locKey)
        {
            var artStoreUnlockedDialogue = new DENextRoomsDialogue()
            {
                dialogueId = locKey,
                dialogueLocKeys = new[] { locKey },
                options = new[] { okDialogueOption }
            };

            var okOptionDialogue = new DENextRoomsDialogue()
            {
                dialogueId = okDialogueOption,
                dialogueLocKeys = new[] { okDialogueOption },
                actionBinding = okDialogueOption
            };

            // This local map hides the field of the same name and holds only the OK action.
            var dialogueActions = new Dictionary<DENextRoomsDialogue, Action>()
            {
                {
                    okOptionDialogue, () =>
                    {
                        // Dismissing, restoring controls, flagging the notification and opening
                        // the exit volume all happen on OK, which finishes the sequence started in
                        // ReceiveMessage.
                        DismissInteractable();
                        nextRoomWindowController.EnableNextRoomPlayerControls();
                        NextRoomsPersistenceRepository.Instance.SetHasUnlockedArtStoreDoorNotification(true);
                        photoLabExitVolume.SetActive(true);
                    }
                }
            };
            
            DEMallEvent.Sender.SendConversationEvent(artStoreUnlockedDialogue, dialogueActions);
        }
    }
}
