/*
 * Runs a safe interactable that opens with a password and yields a polaroid item. Initialize reads
 * the lights state and the persisted "opened" state, and for a safe that is already open it snaps
 * the animation to its end and hides the polaroid. "AttemptToOpen" spawns a password dialog. The
 * correct entry runs a short camera cutscene, then plays the get-item animation and a
 * conversation. That conversation's "Ok" option runs ClaimPolaroid, which persists the opened
 * state, completes the puzzle and records the first-mall-puzzle metrics. The action map is filled
 * in Start, and every conversation sent from here reuses it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Program.NextRooms.Roomies;
using UnityEngine;
using Windows;
using Audio;
using DEInput;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using OS.Daemon;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Utils;

namespace Program.NextRooms.InteractableObjects.PetStore
{
    using Cysharp.Threading.Tasks;
    
    public class PetStoreSafeController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "Safe_InitialDialogue";
        [SerializeField] private string openDialogueId = "Safe_AlreadyOpen";
        [SerializeField] private string lightsOffDialogueId = "Safe_LightsOff";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
        /// <summary>
        /// The password dialog receives this as the only accepted entry.
        /// </summary>
        [SerializeField] private string safePassword = "0321";
        /// <summary>
        /// While true, the lights-off dialogue is never shown, whatever the puzzle state.
        /// </summary>
        [SerializeField] private bool overrideLightsOff = true;
        [SerializeField] private Animator registerAnimator;
        [SerializeField] private Renderer polaroidRenderer;
        
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string polaroidLocKey = "pet_polaroid";
        
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        /// <summary>
        /// The trigger's hash is cached once so SetTrigger does not hash the string on each call.
        /// </summary>
        private static readonly int OpenSafe = Animator.StringToHash("OpenSafe");
        
        /// <summary>
        /// Holds the spawned password window so Leave and minimizing can close it if it still
        /// exists.
        /// </summary>
        private WindowController pwdInstance;
        private bool areLightsOn;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.NoAnimation;
        protected override string InteractableID => "XPetStore_Safe";
        
        public override void Initialize()
        {
            base.Initialize();
            
            // Read only here, so clearing BrokenCircuitsA later is not picked up until Initialize
            // runs again.
            areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            // The persisted state is the id plus "_opened", for example "XPetStore_Safe_opened".
            var isOpen = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_opened";
            if (isOpen)
            {
                // Playing at normalized time 1 on layer 0 jumps to the last frame, so an
                // already-opened safe appears open without replaying.
                registerAnimator.Play("OpenSafe", 0, 1f);
            }
            polaroidRenderer.enabled = !isOpen;
        }
        private void Start()
        {
            BindDialogueActions();
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue openSafe = InteractableDialogues.GetDialogueById("AttemptToOpen");
            dialogueActions.Add(openSafe, AttemptToOpenSafe);

            DENextRoomsDialogue leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, () =>
            {
                DismissInteractable();

                if (pwdInstance)
                {
                    pwdInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                }
            });
            
            // The "Ok" option is the one offered after the get-item dialogue in OnOpenSafe.
            DENextRoomsDialogue takePolaroid = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(takePolaroid, ClaimPolaroid);
        }

        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting) return;
            if (pwdInstance)
            {
                pwdInstance.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }
            DismissInteractable();
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // With lights on or the override set, the dialogue depends on the persisted opened
            // state; otherwise the lights-off dialogue is shown.
            if (areLightsOn || overrideLightsOff)
            {
                if (NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID) == InteractableID + "_opened")
                {
                    DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(openDialogueId), dialogueActions);
                }
                else
                {
                    DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
                }
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
            }
        }

        private async void AttemptToOpenSafe()
        {
            try
            {
                // Spawns a centered input dialog with an empty file path, no related software and
                // no callback.
                pwdInstance = await WindowSpawnerController.SpawnWindow(
                    new WindowRecipe(
                        DESoftwareType.InputDialog,
                        "",
                        WindowSpawningType.Centered,
                        Vector2.zero,
                        Vector2.zero,
                        TaskbarTabType.User,
                        false,
                        DESoftwareType.Unknown,
                        null,
                        false
                    )
                );
                var inputDialogController = pwdInstance.GetComponent<InputDialogController>();
                pwdInstance.SetupAndFocusWindow("", DESoftwareType.InputDialog, null, inputDialogController);
                
                string body = await LocalizationUtils.GetLocalizedOSString("OS_InputDialog_PasswordBody");
                // Only safePassword is accepted. The first callback starts the opening cutscene,
                // and the second dismisses the interaction.
                inputDialogController.InitializeAsPasswordDialog(body, new List<string> { safePassword }, _ => OnOpenSafe(), _ => DismissInteractable());

                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions);
            }
            catch (Exception)
            {
                Debug.LogError("Error while attempting to Open " + InteractableID);
            }
        }

        private async void ClaimPolaroid()
        {
            // Waits for the get-item animation to finish before ending the conversation.
            await playerAnimationController.FinishGetItemAnimation();
            DEMallEvent.Sender.SendEndConversationEvent(true, true);

            OnInteractionDismissed();
            
            // After this, Initialize and InteractAction treat the safe as open.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_opened");
            DEPuzzle puzzle = ProgressController.Instance.GetPuzzle(DEPuzzleId.M_XPetStore);
            ProgressController.Instance.SelfCompletePuzzle(puzzle);

            // Only the first mall puzzle solved is recorded. Its timestamp is UTC, formatted with
            // the invariant culture so it does not depend on the machine's locale.
            if (DaemonSystemDataController.GetData(DEDaemonMetric.FirstMallPuzzleSolved) == null)
            {
                DaemonSystemDataController.CaptureData(DEDaemonMetric.FirstMallPuzzleSolved, "SpaceName_Mall_PetStore"); 
                DaemonSystemDataController.CaptureData(DEDaemonMetric.FirstMallPuzzleTimestamp, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture)); 
            }
        }

        /// <summary>
        /// The cutscene locks input, switches to the "SafeCutscene" camera, waits 1 s, triggers the
        /// opening animation and sound, then waits 1.5 s before restoring the camera and input,
        /// about 2.5 s in all.
        /// </summary>
        private async void OnOpenSafe()
        {
            DismissInteractable(false);
            
            InputController.Instance.SetCutsceneInput(true);
            CameraZoneManager.Instance.SwitchActiveCamera("SafeCutscene");

            await UniTask.Delay(TimeSpan.FromSeconds(1));

            registerAnimator.SetTrigger(OpenSafe);
            AudioController.PlayNextRooms3DAudioEvent(FMODEvents.Instance.nr_petStoreRegister, transform);
            
            await UniTask.Delay(TimeSpan.FromSeconds(1.5));
                
            CameraZoneManager.Instance.GoToPreviousCamera(false);
            InputController.Instance.SetCutsceneInput(false);
            
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
            string polaroidFilepath = await LocalizationUtils.GetLocalizedFileNamesString(polaroidLocKey);
            var replacements = new List<(string, IList<object>)>
            {
                (getItemDialogueId, new object[] { polaroidFilepath + ".img" }),
            };

            // The polaroid is hidden before the get-item animation, so the model does not stay in
            // the safe once it is taken.
            polaroidRenderer.enabled = false;

            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, true);
                
            // This conversation offers "Ok", which runs ClaimPolaroid.
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }
    }
}
