/*
 * Drives the photo lab camera, whose light colour shows puzzle progress and whose conversation
 * leads to taking a photo. Initialize reads saved state. A cleared puzzle gives an orange light. A
 * mannequin already marked finished gives a green light and the ready dialogue. Otherwise the
 * light is red and a listener for mannequin outfit changes is added. Outfit strings are matched
 * against three serialized solutions. The manager outfit, before the hidden door is found, opens
 * the dark room door. The mannequin outfit, after the door is found, runs a cutscene that turns
 * the light green and saves the mannequin as finished. Inspecting the camera then plays a flash,
 * grants a polaroid and runs the polaroid container's actions.
 */
using System;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using Event.NextRooms;
using FMODUnity;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Windows;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Steam;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using SODefinitions.Puzzle;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public class PhotoLabCameraController : NextRoomsInteractable
    {
        [SerializeField] private string initialDialogueId = "PhotoLabCamera_InitialDialogue";
        [SerializeField] private string takenPhotoDialogueId = "PhotoLabCamera_HasTakenPhoto";
        [SerializeField] private string greenLightDialogueId = "PhotoLabCamera_ReadyToUse";
        [SerializeField] private string photoLabSolutionFound = "PhotoLabCamera_SolutionFound";
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string cleanUpDialogueId = "Generic_CleanUp_Inventory";
        [SerializeField] private string polaroidLocKey = "lab_polaroid";
        
        /// <summary>
        /// Outfit states, compared by exact string equality with the state passed to
        /// OnMannequinClothesChange.
        /// </summary>
        [SerializeField] private string mannequinSolution = "Glasses-Blue-Green";
        [SerializeField] private string managerSolution = "Hat-Green-Blue";
        [SerializeField] private string securityGuardSolution = "PoliceCap-Purple-Blue";
        
        [SerializeField] private MannequinController mannequinController;
        [SerializeField] private Renderer cameraLightRenderer;
        [SerializeField] private DarkRoomDoorController darkRoomDoorController;
        [SerializeField] private ActionContainer polaroidContainer;
        
        /// <summary>
        /// Cached shader property id; SetEmissionColor writes the light colour through it.
        /// </summary>
        private static readonly int MainColor = Shader.PropertyToID("_Color");
        
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        /// <summary>
        /// When the puzzle is not cleared, this chooses the ready-to-use dialogue instead of the
        /// initial one. It is set once the mannequin puzzle is solved.
        /// </summary>
        private bool showGreenLightDialogue;
        /// <summary>
        /// Window key of the mannequin shirt drawing, which is locked and then closed during the
        /// cutscene.
        /// </summary>
        private const string ShirtFilePath = "photolab/mannequin.skt";
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XPhotoLab_Camera";

        public override void Initialize()
        {
            base.Initialize();
            bool isLabPuzzleCompleted = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_PhotoLab);
            // Persistence keeps one string state per interactable id. CorrectMurderSequence writes
            // this exact pair, so the two must stay in step.
            bool hasMannequinBeenSolvedEarlier = NextRoomsPersistenceRepository.Instance.GetInteractableState("XPhotoLab_Mannequin") == "XPhotoLab_Mannequin_Finished";
            
            if (isLabPuzzleCompleted)
            {
                // With intensity 1, LinearToGammaSpace returns 1, so the orange is used unscaled.
                SetEmissionColor("FF7400".HexToColor(), 1.0f);
            }
            else if (hasMannequinBeenSolvedEarlier)
            {
                SetEmissionColor(Color.green);
                showGreenLightDialogue = true;
            }
            else
            {
                SetEmissionColor(Color.red);
                // Subscribes only while unsolved; OnDestroy removes the listener in every case.
                mannequinController.AddListenerToOnClothesChanged(OnMannequinClothesChange);
                showGreenLightDialogue = false;
            }
        }

        private void OnDestroy()
        {
            mannequinController.RemoveListenerFromOnClothesChanged(OnMannequinClothesChange);
        }

        /// <summary>
        /// async void, so the try/catch is what makes failures in the awaited steps get logged. The
        /// hidden-door flag splits the cases: the manager outfit counts only before the door is
        /// found, and the mannequin outfit only after it.
        /// </summary>
        private async void OnMannequinClothesChange(string mannequinState)
        {
            try
            {
                bool hasFoundHiddenDoor = NextRoomsPersistenceRepository.Instance.GetHasUnlockedPhotoLabDoor();
                
                // Security Guard Achievement
                if (mannequinState == securityGuardSolution && hasFoundHiddenDoor && !SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.SecurityGuardMannequin))
                {
                    SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.SecurityGuardMannequin);
                }
                if (mannequinState == mannequinSolution && hasFoundHiddenDoor)
                {
                    await CorrectMurderSequence();
                }
                else if (mannequinState == managerSolution && !hasFoundHiddenDoor)
                {
                    await darkRoomDoorController.OpenDarkRoomDoor();

                    // The null-conditional yields null when no Mall window is open, and then the
                    // track change is skipped.
                    NextRoomWindowController mallController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();
                    if (mallController)
                    {
                        mallController.UpdateAndPlayNewSoftwareTrack(Audio.DETrackId.NextRoomsPhotoLabAfterDarkRoom);
                    }

                    Audio.AudioController.PlayOneShot(FMODEvents.Instance.puzzleSuccessAlt);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception while checking mannequin clothes: {e.Message}");
            }
        }
        
        private void Start()
        {
            BindDialogueActions();
        }
        
        /// <summary>
        /// Five choices: InspectCamera starts the flash sequence without awaiting it, Ok takes the
        /// photo, and Leave, CleanUp_OK and Ok_Cutscene all just end the interaction.
        /// </summary>
        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectCameraDialogue = InteractableDialogues.GetDialogueById("InspectCamera");
            dialogueActions.Add(inspectCameraDialogue, () => AttemptToTakePhoto().Forget());
            
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissInteractable);
            
            DENextRoomsDialogue okDialogue = InteractableDialogues.GetDialogueById("Ok"); 
            dialogueActions.Add(okDialogue, TakePhoto);
            
            DENextRoomsDialogue retryDialogue = InteractableDialogues.GetDialogueById("CleanUp_OK");
            dialogueActions.Add(retryDialogue, DismissInteractable);
            
            DENextRoomsDialogue okCutsceneDialogue = InteractableDialogues.GetDialogueById("Ok_Cutscene");
            dialogueActions.Add(okCutsceneDialogue, DismissInteractable);
        }

        /// <summary>
        /// Runs from the get-item dialogue's Ok choice. It finishes the get-item animation and runs
        /// the polaroid container's actions, in that order, then shows the clean-up dialogue.
        /// </summary>
        private async void TakePhoto()
        {
            DismissInteractable(false);
            
            await playerAnimationController.FinishGetItemAnimation();
            await polaroidContainer.RunActionsAsUniTask();
            
            DENextRoomsDialogue cleanUpDialogue = InteractableDialogues.GetDialogueById(cleanUpDialogueId);
            DEMallEvent.Sender.SendConversationEvent(cleanUpDialogue, dialogueActions);
        }
        /// <summary>
        /// Flash timeline after the shutter sound: wait 0.49 s, show the white overlay, wait 0.1 s,
        /// fade it over 1 s, hide it and wait 0.5 s. That is about 2.09 s before the get-item
        /// animation and dialogue with the localized polaroid name plus ".img".
        /// </summary>
        private async UniTask AttemptToTakePhoto()
        {
            DismissInteractable(false);
            
            NextRoomWindowController mallController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();
            // mallController is used without a null check here, so a Mall window with a
            // NextRoomWindowController must be open.
            Image whiteBackgroundImg = mallController.GetWhiteBackgroundImage();
            
            Audio.AudioController.PlayOneShot(FMODEvents.Instance.nr_PhotoLabPhotoTaken);
            await UniTask.Delay(TimeSpan.FromSeconds(0.49f));
            
            whiteBackgroundImg.gameObject.SetActive(true);
            
            await UniTask.Delay(TimeSpan.FromSeconds(0.1f));
            
            await FadeOutAsync(whiteBackgroundImg, 1.0f);
            
            whiteBackgroundImg.gameObject.SetActive(false);
            
            await UniTask.Delay(TimeSpan.FromSeconds(0.5f));
            
            DENextRoomsDialogue getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);

            string localisedPolaroidName = await LocalizationUtils.GetLocalizedFileNamesString(polaroidLocKey);
            List<(string dialogueId, IList<object> replacements)> replacements =
            new List<(string dialogueId, IList<object> replacements)>()
            {
                (getItemDialogueId, new object[] { localisedPolaroidName + ".img" })
            };
            
            await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG, true);
            
            DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
        }

        /// <summary>
        /// Once the puzzle is cleared, the photo-taken dialogue always wins. Otherwise
        /// showGreenLightDialogue picks between the ready and initial dialogues.
        /// </summary>
        public override void InteractAction()
        {
            base.InteractAction();
            
            if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_PhotoLab))
            {
                DENextRoomsDialogue hasTakenPhotoDialogue = InteractableDialogues.GetDialogueById(takenPhotoDialogueId);
                DEMallEvent.Sender.SendConversationEvent(hasTakenPhotoDialogue, dialogueActions);
            }
            else
            {
                DENextRoomsDialogue initialDialogue = showGreenLightDialogue ? 
                    InteractableDialogues.GetDialogueById(greenLightDialogueId) :
                    InteractableDialogues.GetDialogueById(initialDialogueId);
            
                DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
            }
        }

        /// <summary>
        /// Scales the colour by LinearToGammaSpace(intensity); with the default 1 the factor is 1.
        /// Accessing Renderer.material gives this renderer its own material copy.
        /// </summary>
        private void SetEmissionColor(Color color, float intensity=1.0f)
        {
            Color hdrColor = color * Mathf.LinearToGammaSpace(intensity);
            cameraLightRenderer.material.SetColor(MainColor, hdrColor);
        }
        /// <summary>
        /// Alpha drops linearly from 1 to 0 over duration seconds of frame time while RGB stays the
        /// same. For example, with duration 1, alpha is 0.75 at 0.25 s elapsed. The last assignment
        /// forces alpha to exactly 0 after the loop, and cancelling throws while the image is still
        /// partly faded.
        /// </summary>
        public async UniTask FadeOutAsync(Image image, float duration, System.Threading.CancellationToken cancellationToken = default)
        {
            float elapsed = 0f;
            Color originalColor = image.color;

            while (elapsed < duration)
            {
                cancellationToken.ThrowIfCancellationRequested();

                elapsed += Time.deltaTime;
                float alpha = Mathf.Lerp(1f, 0f, elapsed / duration);
                image.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
                await UniTask.Yield(timing: PlayerLoopTiming.Update, cancellationToken: cancellationToken);
            }

            image.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0f);
        }
        
        /// <summary>
        /// Fire-and-forget wrapper so CorrectMurderSequence can be started by a caller that cannot
        /// await.
        /// </summary>
        public async void TstCorrectMurderSequence()
        {
            await CorrectMurderSequence();
        }
        
        /// <summary>
        /// Leaves the light red and returns if the Mall window or its NextRoomWindowController is
        /// missing. Otherwise it locks the shirt window, enters cutscene mode, switches camera,
        /// waits 0.5 s, turns the light green, waits another 0.5 s and closes the shirt window. It
        /// then restores the camera, saves the finished state, leaves cutscene mode and shows the
        /// solution dialogue.
        /// </summary>
        public async UniTask CorrectMurderSequence()
        {
            SetEmissionColor(Color.red);

            DEWindowManager windowManager = DEWindowManager.Instance;
            WindowController mallWindow = windowManager.GetWindow(DESoftwareType.Mall);
            WindowController shirtController = windowManager.GetWindow(ShirtFilePath);
            
            if (!mallWindow)
                return;
            
            NextRoomWindowController nextRoomWindowController =
                mallWindow.GetComponent<NextRoomWindowController>();
            if (!nextRoomWindowController)
                return;
            
            // Keeps the player from closing the shirt window while the cutscene runs; this step is
            // skipped when that window is not open.
            shirtController?.SetCanCloseWindow(false);
            
            mallWindow.FocusWindow(false);
            nextRoomWindowController.SetNextRoomCutsceneMode(true);

            CameraZoneManager.Instance.SwitchActiveCamera("PhotoLabCameraCutscene");
            await UniTask.Delay(TimeSpan.FromSeconds(0.5f));

            SetEmissionColor(Color.green);
            showGreenLightDialogue = true;
            
            Audio.AudioController.PlayOneShot(FMODEvents.Instance.puzzleSuccessAlt);

            await UniTask.Delay(TimeSpan.FromSeconds(0.5f));
            
            shirtController?.CloseWindow(closeAnimation: DEWindowCloseAnimation.CloseButtonAnimation);
            
            // Called twice to step back two entries in the camera history.
            CameraZoneManager.Instance.GoToPreviousCamera(false);
            CameraZoneManager.Instance.GoToPreviousCamera(false);

            NextRoomsPersistenceRepository.Instance.SetInteractableState(
                "XPhotoLab_Mannequin",
                "XPhotoLab_Mannequin_Finished"
            );
            
            nextRoomWindowController.SetNextRoomCutsceneMode(false);
            
            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.FinishInteract);
            
            DENextRoomsDialogue caseSolvedDialogue = InteractableDialogues.GetDialogueById(photoLabSolutionFound);
            DEMallEvent.Sender.SendConversationEvent(caseSolvedDialogue, dialogueActions);
        }
    }
}
