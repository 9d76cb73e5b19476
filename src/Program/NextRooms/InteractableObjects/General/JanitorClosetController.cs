/*
 * Runs a janitor locker that opens with a password and yields an arcade card. InteractAction
 * checks the saved state and offers either the "already open" dialogue or the initial one. The
 * "AttemptToOpen" option spawns a password dialog, and a correct entry runs OnOpenJanitorLocker.
 * That method plays the opening cutscene and then sends the get-item dialogue. Its "Ok" option
 * runs ClaimArcadeCard, which hides the card, runs the configured actions and saves the "_opened"
 * state. Initialize reads the saved "_opened" state on load to snap the locker open and hide the
 * card.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Program.NextRooms;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Progress.SaveData;
using StringConstants;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Windows;
using static StringConstants.FileSysConstants;

namespace Program.NextRooms.InteractableObjects.General
{
    public class JanitorClosetController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "JanitorLocker_InitialDialogue";
        [SerializeField] private string openDialogueId = "JanitorLocker_AlreadyOpen";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
        /// <summary>
        /// The only entry the password dialog accepts.
        /// </summary>
        [SerializeField] private string janitorClosetPassword = "0321";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string arcadeCardNameLocKey = "filename_max_arcadeCard";
        /// <summary>
        /// Actions run once, when the card is claimed.
        /// </summary>
        [SerializeField] private SODefinitions.Puzzle.ActionContainer interactionActionContainer;
        [SerializeField] private GameObject arcadeCardGoRef;
        [SerializeField] private Animator janitorClosetAnimator;

        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        /// <summary>
        /// The spawned password window, kept so Leave and minimize can close it.
        /// </summary>
        private WindowController pwdInstance;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XJanitorCloset_locker";

        private static readonly int OpenCloset = Animator.StringToHash("OpenCloset");

        void Start()
        {
            BindDialogueActions();
        }

        public override void Initialize()
        {
            base.Initialize();

            var interactableId = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
            // Compares the saved state to the interactable ID plus "_opened", for example
            // "XJanitorCloset_locker_opened".
            var hasPlayerOpenedLocker = interactableId == $"{InteractableID}_opened";

            if (hasPlayerOpenedLocker)
            {
                // Normalized time 1 on layer 0 jumps straight to the last frame, so a reloaded
                // locker shows open without playing the animation.
                janitorClosetAnimator.Play("OpenJanitorCloset", 0, 1);
            }

            // The card is only present while the locker has not been opened.
            arcadeCardGoRef.SetActive(!hasPlayerOpenedLocker);
        }

        private void BindDialogueActions()
        {
            var janitorLocker = InteractableDialogues.GetDialogueById("AttemptToOpen");
            dialogueActions.Add(janitorLocker, InspectLocker);

            var leave = InteractableDialogues.GetDialogueById("Leave");
            // Leave dismisses first, then closes the password window if one was spawned and still
            // exists.
            dialogueActions.Add(leave,
                () =>
                {
                    DismissInteractable();
                    
                    if (pwdInstance)
                    {
                        pwdInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                    }
                });

            var ok = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(ok, ClaimArcadeCard);
        }

        /// <summary>
        /// Does nothing unless an interaction is active. It closes the password window so it is not
        /// left behind.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting)
            {
                return;
            }
            
            if (pwdInstance)
            {
                pwdInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }
            
            DismissInteractable();
            return;
        }

        private async void ClaimArcadeCard()
        {
            // The card is hidden only after the get-item animation finishes.
            await playerAnimationController.FinishGetItemAnimation();

            arcadeCardGoRef.SetActive(false);
            
            interactionActionContainer.RunActions();

            //Further interactions with this trigger will recognize this as its next state.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, $"{InteractableID}_opened");

            DEMallEvent.Sender.SendEndConversationEvent();

            OnInteractionDismissed();
        }

        private async void InspectLocker()
        {
            try
            {
                // Spawned with an empty path, since the dialog is not backed by a file.
                pwdInstance = await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.InputDialog, ""));
                
                var inputDialogController = pwdInstance.GetComponent<InputDialogController>();
                
                pwdInstance.SetupAndFocusWindow("", DESoftwareType.InputDialog, null, inputDialogController);
                
                var message = await LocalizationUtils.GetLocalizedOSString("OS_InputDialog_PasswordBody");

                // The first callback runs on a correct password and starts the cutscene without
                // awaiting it. The second callback dismisses the interaction.
                inputDialogController.InitializeAsPasswordDialog(message,
                    new List<string>() { janitorClosetPassword },
                    acceptedPassword =>
                    {
                        OnOpenJanitorLocker().Forget();
                    },
                    parameter =>
                    {
                        DismissInteractable();
                    });
                
                // Sent after the dialog is ready so its Leave option can close the window.
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions);
            }
            catch (Exception e)
            {
                // Any failure in spawning or setting up the dialog is logged rather than thrown.
                Debug.LogError($"Error while attempting to Open {InteractableID} EX: {e}");
            }
            
        }
        
        private async UniTask OnOpenJanitorLocker()
        {
            // Dismissed with false before the cutscene takes over.
            DismissInteractable(false);
            
            // Player input is held in cutscene mode while the camera moves and the locker
            // animates.
            DEInput.InputController.Instance.SetCutsceneInput(true);

            CameraZoneManager.Instance.SwitchActiveCamera(interactiveCameraId);
            janitorClosetAnimator.SetTrigger(OpenCloset);
            
            Audio.AudioController.PlayNextRooms3DOneshot(Audio.FMODEvents.Instance.nr_janitorClosetOpeningLocker, transform);
            
            // Waits 1.5 s of scaled frame time so the opening animation and sound can play before
            // control returns.
            await UniTask.Delay(TimeSpan.FromSeconds(1.5), DelayType.DeltaTime, PlayerLoopTiming.Update);

            DEInput.InputController.Instance.SetCutsceneInput(false);
            // Returns to the earlier camera with no blend.
            CameraZoneManager.Instance.GoToPreviousCamera(usePreviousCameraBlending: false);
            
            var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            var gottenItem = await LocalizationUtils.GetLocalizedFileNamesString(arcadeCardNameLocKey) + ".img";

            var replacements = new List<(string conversationId, IList<object> replacementText)>
            {
                (conversationId: getItemDialogueId, replacementText: new []{gottenItem})
            };

            // Unlike the billboard, no second argument is passed here.
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG);
            // The "Ok" option of this dialogue runs ClaimArcadeCard.
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        public override void InteractAction()
        {
            base.InteractAction();

            //Check for next state of the interactable.
            var persistenceRepo = NextRoomsPersistenceRepository.Instance;
            var interactableId = persistenceRepo.GetInteractableState(InteractableID);

            // An opened locker gets the "already open" dialogue instead of the password flow.
            if (interactableId == $"{InteractableID}_opened")
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(openDialogueId),
                    dialogueActions);
                return;
            }

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId),
                dialogueActions);
        }
    }
}
