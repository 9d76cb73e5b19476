/*
 * Runs a photo booth that asks a chain of movie quiz questions through a password-style input
 * dialog, but only while the BrokenCircuitsA puzzle is cleared. A persisted quiz index selects the
 * current question. Each correct answer fires a timed camera flash, then either stores the next
 * index and asks again, or, after the last question, gives the player a polaroid image file.
 * Claiming that file completes the M_XVhsStore puzzle and ends with a clean-up conversation. Start
 * must bind the dialogueActions map before any conversation is sent, because every conversation
 * event carries that map so the chosen option can call back into this class.
 */
using System.Collections.Generic;

using Utils;
using Audio;
using Models;
using Models.NextRooms;
using Files;
using Program.NextRooms.Player;
using Progress;
using Progress.SaveData;
using Event.NextRooms;
using Windows;
using Progress.Puzzles;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System;
using OS.Daemon;
using System.Globalization;

namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public class PhotoBoothController : NextRoomsInteractable
    {
        /// <summary>
        /// Its _Lights float is set to 1 or 0 in Initialize, so the booth looks lit only after
        /// BrokenCircuitsA is cleared.
        /// </summary>
        [SerializeField] private Material photoBoothMaterial;

        [Header("Flash Settings")]
        [SerializeField] private GameObject flashGO;

        [SerializeField] private string initialDialogueId = "PhotoBooth_InitialDialogue";
        [SerializeField] private string lightsOffDialogueId = "PhotoBooth_LightsOff";
        [SerializeField] private string puzzleCompleteDialogueId = "PhotoBooth_PuzzleCompleted";
        /// <summary>
        /// Also used as the key of the text replacement in OnCorrectPasswordEnter, so the polaroid
        /// file name is filled into this dialogue.
        /// </summary>
        [SerializeField] private string getItemDialogueId = "Generic_NewItem_Inventory";
        [SerializeField] private string cleanUpDialogueId = "Generic_CleanUp_Inventory";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Password";
        [SerializeField] private string polaroidLocKey = "vhs_polaroid";
        
        [SerializeField] private float flashDuration = 0.15f;
        /// <summary>
        /// The flash peaks at the light's own intensity times this value; for example, an intensity
        /// of 3 with the default 2 peaks at 6.
        /// </summary>
        [SerializeField] private float flashIntensityMultiplier = 2f;

        /// <summary>
        /// Maps dialogue options to callbacks and is passed with every conversation event, so the
        /// option the player picks runs the matching method here.
        /// </summary>
        private readonly Dictionary<DENextRoomsDialogue, System.Action> dialogueActions = new Dictionary<DENextRoomsDialogue, System.Action>();
        
        private Light flashLight;

        /// <summary>
        /// The outer index is the quiz index. Each inner list holds the keys of every answer
        /// accepted for that question, and all of them are localized and handed to the dialog. It
        /// must stay the same length and order as movieQuizQuestionLocKeys. Its last index (3 of 4
        /// entries) is the question that grants the polaroid.
        /// </summary>
        private readonly List<List<string>> movieQuizAnswerLocKeys = new List<List<string>>()
        {
            new List<string>()
            {
                "PhotoBooth_Quiz_Answer_1",
                "PhotoBooth_Quiz_Answer_1_Alt_1",
                "PhotoBooth_Quiz_Answer_1_Alt_2",
                "PhotoBooth_Quiz_Answer_1_Alt_3",
                "PhotoBooth_Quiz_Answer_1_Alt_4"
            },
            new List<string>()
            {
                "PhotoBooth_Quiz_Answer_2",
                "PhotoBooth_Quiz_Answer_2_Alt_1",
                "PhotoBooth_Quiz_Answer_2_Alt_2",
                "PhotoBooth_Quiz_Answer_2_Alt_3",
                "PhotoBooth_Quiz_Answer_2_Alt_4",
                "PhotoBooth_Quiz_Answer_2_Alt_5"
            },
            new List<string>()
            {
                "PhotoBooth_Quiz_Answer_3",
                "PhotoBooth_Quiz_Answer_3_Alt_1",
                "PhotoBooth_Quiz_Answer_3_Alt_2",
            },
            new List<string>()
            {
                "PhotoBooth_Quiz_Answer_4",
                "PhotoBooth_Quiz_Answer_4_Alt_1",
                "PhotoBooth_Quiz_Answer_4_Alt_2",
                "PhotoBooth_Quiz_Answer_4_Alt_3",
                "PhotoBooth_Quiz_Answer_4_Alt_4",
                "PhotoBooth_Quiz_Answer_4_Alt_5",
                "PhotoBooth_Quiz_Answer_4_Alt_6",
                "PhotoBooth_Quiz_Answer_4_Alt_7"
            }
        };

        /// <summary>
        /// Question keys, in the same order as movieQuizAnswerLocKeys.
        /// </summary>
        private readonly List<string> movieQuizQuestionLocKeys = new List<string>()
        {
            "PhotoBooth_Quiz_Question_1",
            "PhotoBooth_Quiz_Question_2",
            "PhotoBooth_Quiz_Question_3",
            "PhotoBooth_Quiz_Question_4",
        };
        
        private static readonly int Lights = Shader.PropertyToID("_Lights");

        private bool areLightsOn;

        /// <summary>
        /// Holds the spawned input dialog so DismissPhotoBooth can close it if the player leaves or
        /// minimizes mid-quiz.
        /// </summary>
        private WindowController inputDialogWindowController;
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        
        protected override string InteractableID => "XVhsStore_PhotoBooth";

        private void Start()
        {
            BindDialogueActions();
            CacheFlashComponents();
        }

        public override void Initialize()
        {
            base.Initialize();

            // The lights depend on the BrokenCircuitsA puzzle.
            areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);

            photoBoothMaterial.SetFloat(Lights, areLightsOn ? 1f : 0f);
        }

        /// <summary>
        /// Dictionary.Add throws if two of these IDs resolve to the same dialogue object. The
        /// lambdas start the async methods without awaiting them.
        /// </summary>
        private void BindDialogueActions()
        {
            var ok = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(ok, () => InteractWithPhotoBooth());
            
            var dismiss = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(dismiss, () => DismissPhotoBooth());
            
            var discard = InteractableDialogues.GetDialogueById("CleanUp_OK");
            dialogueActions.Add(discard, () => DiscardVhsStoreItems());
            
            var claimPolaroid = InteractableDialogues.GetDialogueById("Ok");
            dialogueActions.Add(claimPolaroid, () => ClaimPolaroid());
        }

        /// <summary>
        /// Minimizing closes the quiz only while an interaction is running.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting) return;

            DismissPhotoBooth();
        }

        private void CacheFlashComponents()
        {
            if (!flashGO) return;
            
            flashLight = flashGO.GetComponentInChildren<Light>();

            if (flashLight)
                flashLight.enabled = false;
        }

        /// <summary>
        /// Unity's bool check is false for a destroyed window, so a dialog that is already closed
        /// is skipped.
        /// </summary>
        private void DismissPhotoBooth()
        {
            if (inputDialogWindowController)
            {
                inputDialogWindowController.CloseWindow();
            }
            
            DismissInteractable();
        }

        /// <summary>
        /// Reads the quiz index, localizes the question and each accepted answer in order, and
        /// spawns a centered input dialog. It wires acceptance to OnCorrectPasswordEnter and cancel
        /// to DismissInteractable, then sends the interacting conversation.
        /// </summary>
        private async UniTask InteractWithPhotoBooth()
        {
            // Read fresh on each call, so when OnCorrectPasswordEnter stores a new index and calls
            // back here, the next question is shown.
            int currentMovieQuizIndex = NextRoomsPersistenceRepository.Instance.GetMovieQuizIndex();
            
            var question = await LocalizationUtils.GetLocalizedNextRoomsString(movieQuizQuestionLocKeys[currentMovieQuizIndex]);
            var answerKeys = movieQuizAnswerLocKeys[currentMovieQuizIndex];
            var potentialAnswers = new List<string>();
            foreach (var answerKey in answerKeys)
            {
                var localizedAnswer = await LocalizationUtils.GetLocalizedNextRoomsString(answerKey);
                potentialAnswers.Add(localizedAnswer);
            }

            var inputDialogWindow = await WindowSpawnerController.SpawnWindow(new WindowRecipe(
                DESoftwareType.InputDialog,
                "",
                WindowSpawningType.Centered,
                default,
                default,
                TaskbarTabType.User,
                false,
                DESoftwareType.Unknown,
                null,
                false
            ));
            
            inputDialogWindowController = inputDialogWindow;
            var dialogController = inputDialogWindowController.GetComponent<InputDialogController>();
            
            var inputDialogTitle = await LocalizationUtils.GetLocalizedSoftwareString("Numpad_Title");
            inputDialogWindowController.SetupAndFocusWindow(inputDialogTitle, DESoftwareType.InputDialog, null, dialogController);
            
            // Matching the typed text against the answers is left to InputDialogController; this
            // class only reacts to the accept and cancel callbacks.
            dialogController.InitializeAsPasswordDialog(
                question,
                potentialAnswers,
                onAcceptedAction: password => OnCorrectPasswordEnter(),
                onCancel: guess => DismissInteractable(),
                "",
                "",
                false
            );
            
            DEMallEvent.Sender.SendConversationEvent(
                InteractableDialogues.GetDialogueById(interactingDialogueId),
                dialogueActions
            );
        }

        /// <summary>
        /// The flash always plays first. For example, at index 3 with 4 questions, 4 - 1 == 3, so
        /// the polaroid branch runs; at index 1 the value 2 is stored, the current conversation
        /// ends, and question 3 is asked.
        /// </summary>
        private async UniTask OnCorrectPasswordEnter()
        {
            await SimulateCameraFlash();

            var currentMovieQuizIndex = NextRoomsPersistenceRepository.Instance.GetMovieQuizIndex();
            if (movieQuizAnswerLocKeys.Count - 1 == currentMovieQuizIndex)
            {
                // Movement stays off while the get-item animation plays; ClaimPolaroid finishes
                // that animation.
                DismissInteractable(reEnableMovement: false);
                var getItemDialogue = InteractableDialogues.GetDialogueById(getItemDialogueId);
                var polaroidFileName = await LocalizationUtils.GetLocalizedFileNamesString(polaroidLocKey);

                // Inserts "<localized polaroid name>.img" into the get-item dialogue.
                var replacements = new List<(string, IList<object>)>
                {
                    (getItemDialogueId, new object[] { polaroidFileName + ".img" })
                };

                await playerAnimationController.PlayGetItemAnimation(DENextRoomsPlayerAvailableItems.IMG);
                
                DEMallEvent.Sender.SendConversationEvent(getItemDialogue, dialogueActions, replacements);
            }
            else
            {
                currentMovieQuizIndex++;
                NextRoomsPersistenceRepository.Instance.SetMovieQuizIndex(currentMovieQuizIndex);
                DEMallEvent.Sender.SendEndConversationEvent(false);

                await InteractWithPhotoBooth();
            }
        }

        /// <summary>
        /// Runs from the "Ok" option of the get-item dialogue. It finishes the animation, completes
        /// the M_XVhsStore puzzle, records first-mall-puzzle metrics, and shows the clean-up
        /// dialogue, whose "CleanUp_OK" option leads to DiscardVhsStoreItems.
        /// </summary>
        private async void ClaimPolaroid()
        {
            await playerAnimationController.FinishGetItemAnimation();
            
            var buildingGarageDoorPuzzle = ProgressController.Instance.GetPuzzle(DEPuzzleId.M_XVhsStore);
            ProgressController.Instance.SelfCompletePuzzle(buildingGarageDoorPuzzle);
            
            var cleanUpDialogue = InteractableDialogues.GetDialogueById(cleanUpDialogueId);
            
            // The first-solved metrics are written only when none exist yet, so later puzzles
            // leave them unchanged.
            if (DaemonSystemDataController.GetData(DEDaemonMetric.FirstMallPuzzleSolved) == null)
            {
                DaemonSystemDataController.CaptureData(DEDaemonMetric.FirstMallPuzzleSolved, "SpaceName_Mall_VideoStore");
                // Invariant culture keeps the timestamp format independent of the machine's
                // locale.
                DaemonSystemDataController.CaptureData(DEDaemonMetric.FirstMallPuzzleTimestamp, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            }
            
            DEMallEvent.Sender.SendConversationEvent(cleanUpDialogue, dialogueActions, null, null, true);
        }
        
        private void DiscardVhsStoreItems()
        {
            DismissInteractable();
        }

        /// <summary>
        /// Picks the opening conversation. Lights on and puzzle done gives the completed dialogue;
        /// lights on and not done gives the quiz prompt; lights off gives the lights-off dialogue
        /// whether or not the puzzle is done.
        /// </summary>
        public override void InteractAction()
        {
            // Interact action will always call parent init
            base.InteractAction();

            // Re-read from save data rather than the field set in Initialize, so changes made
            // since then are reflected.
            var areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            var isBuildingGaragePuzzlComplete = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XVhsStore);
            
            if (isBuildingGaragePuzzlComplete && areLightsOn)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(puzzleCompleteDialogueId), dialogueActions);
            }
            else if (!isBuildingGaragePuzzlComplete && areLightsOn)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
            }
        }
        
        /// <summary>
        /// Returns at once when no flash object or light exists, so the quiz still advances without
        /// a flash. Otherwise it ramps up over 0.1 s, holds for 0.1 s, fades over 0.8 s, and waits
        /// 0.3 s, about 1.3 s in total.
        /// </summary>
        private async UniTask SimulateCameraFlash()
        {
            if (!flashGO || !flashLight)
                return;

            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            
            // Focuses the mall window, if one is open, before the flash.
            mallWindow?.FocusWindow(false);
            
            var originalIntensity = flashLight.intensity;
            var peakIntensity = originalIntensity * flashIntensityMultiplier;
        
            flashGO.SetActive(true);
            flashLight.enabled = true;
            
            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_VhsStorePhotoBoothPhotoTaken, transform);
        
            var elapsedTime = 0f;
            // Frame-based timing: at about 0.016 s per frame the ramp takes around 7 frames.
            // Mathf.Lerp clamps t, so a last step past 1 does not overshoot.
            while (elapsedTime < 0.1f)
            {
                elapsedTime += Time.deltaTime;
                var t = elapsedTime / 0.1f;
                flashLight.intensity = Mathf.Lerp(originalIntensity, peakIntensity, t);
                await UniTask.Yield();
            }

            // Forces the exact peak even if the loop ended short of it.
            flashLight.intensity = peakIntensity;
            await UniTask.Delay(TimeSpan.FromSeconds(0.1f), false, PlayerLoopTiming.Update);
            
            elapsedTime = 0f;
            while (elapsedTime < 0.8f)
            {
                elapsedTime += Time.deltaTime;
                var t = elapsedTime / 0.8f;
                flashLight.intensity = Mathf.Lerp(peakIntensity, originalIntensity, t);
                await UniTask.Yield();
            }
        
            // Restores the original intensity so the next flash starts from the same base.
            flashLight.intensity = originalIntensity;
            flashLight.enabled = false;
            flashGO.SetActive(false);

            await UniTask.Delay(TimeSpan.FromSeconds(0.3f), false, PlayerLoopTiming.Update);
        }
    }
}
