using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using Event.NextRooms;
using FMODUnity;
using Models;
using Models.NextRooms;
using OS;
using OS.Daemon;
using OS.ScreenSaver;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Program.FileExplorer;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Program.Mall;
using StringConstants;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Program.NextRooms.InteractableObjects.General
{
    /// <summary>
    /// Cork board puzzle. Polaroids mirror the files in the Instant Photos directory, and are
    /// re-rendered when OS file events arrive. When the file order matches
    /// instantPhotosCorrectOrder, the board leads into the full-screen crash sequence.
    /// </summary>
    public class MaxCorkBoardController : NextRoomsInteractable, IDESubscriber<DEOSEvent>
    {
        #region Serialized References

        [SerializeField]
        private GameObject polaroidParentRef;

        [SerializeField]
        private List<GameObject> polaroidPrefabs;

        [SerializeField]
        private List<Transform> polaroidPositions;

        [SerializeField]
        private List<string> instantPhotosCorrectOrder;

        [SerializeField]
        private bool useTestDialogue = false;

        #endregion

        #region Dialogue IDs

        [SerializeField]
        private string initialDialogueId = "MaxCorkBoard_InitialDialogue";

        [SerializeField]
        private string correctOrderDialogueId = "MaxCorkBoard_CorrectOrder";

        [SerializeField]
        private string puzzleBeatenDialogueId = "MaxCorkBoard_PuzzleBeaten";

        [SerializeField]
        private string tutorialDialogueId = "MaxCorkBoard_TutorialDialogue";

        [SerializeField]
        private string interactingDialogueId = "Generic_Interacting_Option";

        #endregion

        #region File System Properties

        /// <summary>
        /// Localization key for the "Instant Photos" folder name.
        /// </summary>
        private string instantPhotosFolderLocKey = "filename_max_instantPhotos";

        [SerializeField]
        private Vector2 customFileExplorerSize = new Vector2(465f, 586f);

        #endregion

        #region Full-Screen Sequence Configuration

        /// <summary>
        /// Localization key for the warning window title.
        /// Used when spawning warning dialogs in the post-crash sequence.
        /// </summary>
        [SerializeField]
        private string warningTitleLocKey = "CorkboardCreepy_alert_title";

        /// <summary>
        /// Localization key for the warning window body message.
        /// Used when spawning warning dialogs in the post-crash sequence.
        /// </summary>
        [SerializeField]
        private string warningBodyLocKey = "CorkboardCreepy_alert_body";

        [SerializeField]
        private float wallPaperScale = 1.76f;

        [SerializeField]
        private Sprite killerSprite;

        [SerializeField]
        private Sprite warningSprite;

        [SerializeField]
        private int numberOfWarnings = 50;

        #endregion

        #region Test Dialogue Configuration

        [SerializeField]
        private string overrideDialogueId = "MaxCorkBoard_6";

        #endregion

        #region Private Fields

        /// <summary>
        /// Dictionary mapping dialogue keys to their corresponding UI actions.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        /// <summary>
        /// Maps required file IDs to their corresponding polaroid prefabs.
        /// </summary>
        private Dictionary<string, GameObject> fileIdToPolaroidGameObject = new Dictionary<string, GameObject>();

        /// <summary>
        /// List of controllers for all spawned polaroid instances on the cork board.
        /// </summary>
        private List<CorkBoardPolaroidController> corkBoardPolaroidControllers = new List<CorkBoardPolaroidController>();

        /// <summary>
        /// Reference to the taskbar for window management.
        /// </summary>
        private TaskbarController taskbarController;

        /// <summary>
        /// RectTransform of the WindowCanvas in the hierarchy for screen-space positioning.
        /// </summary>
        private RectTransform windowCanvasRect;

        /// <summary>
        /// Cached localized title for crash warning dialogs.
        /// Loaded once during initialization to avoid repeated async operations.
        /// </summary>
        private string crashWarningLocalizedTitle;

        /// <summary>
        /// Cached localized body message for crash warning dialogs.
        /// Loaded once during initialization to avoid repeated async operations.
        /// </summary>
        private string crashWarningLocalizedBody;

        #endregion

        #region Base Class Overrides

        /// <inheritdoc />
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        /// <inheritdoc />
        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        /// <inheritdoc />
        protected override string InteractableID => "XMaxIntro_corkBoard";

        #endregion

        #region Initialization

        /// <inheritdoc />
        public override async void Initialize()
        {
            base.Initialize();

            // GameObject.Find returns null when no active object has that name, which makes
            // GetComponent throw here.
            taskbarController = GameObject.Find("Taskbar").GetComponent<TaskbarController>();
            windowCanvasRect = GameObject.Find("WindowCanvas").GetComponent<RectTransform>();

            // Initialize the dictionary with explicit values.
            fileIdToPolaroidGameObject = new Dictionary<string, GameObject>
            {
                { "instantPhoto_aquarium", polaroidPrefabs[0] },
                { "instantPhoto_arcade", polaroidPrefabs[1] },
                { "instantPhoto_camera", polaroidPrefabs[2] },
                { "instantPhoto_candies", polaroidPrefabs[3] },
                { "instantPhoto_crime", polaroidPrefabs[4] },
                { "instantPhoto_emotions", polaroidPrefabs[5] },
                { "instantPhoto_magic", polaroidPrefabs[6] },
                { "instantPhoto_paint", polaroidPrefabs[7] },
                { "instantPhoto_video", polaroidPrefabs[8] },
            };

            // The dictionary above reads polaroidPrefabs by index 0 to 8, so that list needs at
            // least nine entries in this order. It is rebuilt as a new dictionary, so repeated
            // Initialize calls do not hit duplicate keys. Because Initialize is async void,
            // callers carry on before rendering finishes. The warning strings stay null until both
            // awaits complete.
            await RenderPolaroids();

            // Initialize warning dialog body and title
            crashWarningLocalizedTitle = await LocalizationUtils.GetLocalizedOSString(warningTitleLocKey);
            crashWarningLocalizedBody = await LocalizationUtils.GetLocalizedOSString(warningBodyLocKey);
        }

        /// <summary>
        /// Initializes dialogue action bindings.
        /// </summary>
        private void Start() => BindDialogueActions();

        #endregion
        
        #region Message Bus System

        /// <summary>
        /// Subscribe to OS events when this interactable becomes active.
        /// </summary>
        private void OnEnable() =>
            DEOSObserver.Instance.AddSubscriber(this);

        /// <summary>
        /// Unsubscribe from OS events when this interactable becomes inactive.
        /// </summary>
        private void OnDisable() => DEOSObserver.Instance.DeleteSubscriber(this);

        #endregion

        #region Bind Actions

        /// <summary>
        /// All five "P" options share the same dismissal. Dictionary.Add throws on duplicate keys,
        /// so this must run only once.
        /// </summary>
        private void BindDialogueActions()
        {
            // Opens the file explorer.
            DENextRoomsDialogue interactDialogue = InteractableDialogues.GetDialogueById("Interact");
            dialogueActions.Add(interactDialogue, InteractWithCorkBoard);

            // Plays the post-crash full-screen sequence cutscene.
            DENextRoomsDialogue lookCloserDialogue = InteractableDialogues.GetDialogueById("LookCloser");
            dialogueActions.Add(lookCloserDialogue, () =>
                DECoroutineRunner.Instance.StartCoroutine(StartPostCrashSequenceCutscene()));

            // Dismisses the interactable and closes the file explorer.
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissAndCloseFolder);

            // Dismisses the interactable and closes the file explorer.
            DENextRoomsDialogue powGoDialogue = InteractableDialogues.GetDialogueById("P1");
            dialogueActions.Add(powGoDialogue, DismissAndCloseFolder);

            DENextRoomsDialogue secondOptionDialogue = InteractableDialogues.GetDialogueById("P2");
            dialogueActions.Add(secondOptionDialogue, DismissAndCloseFolder);

            DENextRoomsDialogue thirdOptionDialogue = InteractableDialogues.GetDialogueById("P3");
            dialogueActions.Add(thirdOptionDialogue, DismissAndCloseFolder);

            DENextRoomsDialogue fourthOptionDialogue = InteractableDialogues.GetDialogueById("P4");
            dialogueActions.Add(fourthOptionDialogue, DismissAndCloseFolder);

            DENextRoomsDialogue fifthOptionDialogue = InteractableDialogues.GetDialogueById("P5");
            dialogueActions.Add(fifthOptionDialogue, DismissAndCloseFolder);
        }

        #endregion

        #region POW/Cork fix for overlay window state
        
        /// <summary>
        /// Minimizing mid-interaction closes the inventory and then ends the interaction. If the
        /// Mall window is absent, nothing is dismissed.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting)
                return;

            WindowController windowController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);

            if (!windowController)
                return;

            NextRoomWindowController nextRoomWindowController = windowController.GetComponent<NextRoomWindowController>();
            if (nextRoomWindowController)
                nextRoomWindowController.CloseInventory();

            DismissInteractable();
        }
        
        private void DismissAndCloseFolder()
        {
            DismissInteractable();
            NextRoomWindowController nextRoomWindowController =
                DEWindowManager.Instance.GetWindow(DESoftwareType.Mall)?.GetComponent<NextRoomWindowController>();
            if (nextRoomWindowController)
                nextRoomWindowController.CloseInventory();
        }
        
        #endregion

        #region Interact Action

        public override async void InteractAction()
        {
            base.InteractAction();

            // The seen state and IsInteracting are set before any await, so they hold even in test
            // mode.
            NextRoomsPersistenceRepository.Instance.SetInteractableState(InteractableID, InteractableID + "_seen");

            IsInteracting = true;
            
            DEDirectory instantPhotosFolder =
                await Files.FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId);
            // An empty folder selects the tutorial dialogue below instead of the initial one.
            var hasPolaroids = instantPhotosFolder.fileList.Any();

            // Debug mode for testing
            if (useTestDialogue)
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(overrideDialogueId),
                    dialogueActions);
                return;
            }

            var hasFinishedPuzzle = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_MaxCorkBoard);
            
            var hasFinishedFullScreenSequence = NextRoomsPersistenceRepository.Instance.GetHasFullScreenSequenceFinish();
            
            // This is the state where full-screen sequence is played out
            if (await ArePolaroidsInCorrectOrder() && !hasFinishedFullScreenSequence)
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(correctOrderDialogueId),
                    dialogueActions);
            }
            
            // Will never trigger first because the puzzle has not been completed yet, only at the end of the full-screen sequence
            // This is the final state once the full-screen sequence has been completed
            else if (hasFinishedPuzzle && hasFinishedFullScreenSequence)
            {
                DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(puzzleBeatenDialogueId),
                    dialogueActions);
            }
            else
            {
                DENextRoomsDialogue dialogue = hasPolaroids
                    ? InteractableDialogues.GetDialogueById(initialDialogueId)
                    : InteractableDialogues.GetDialogueById(tutorialDialogueId);
                if (dialogue != null)
                {
                    DEMallEvent.Sender.SendConversationEvent(
                        dialogue,
                        dialogueActions);
                }
                else
                {
                    Debug.LogError($"Dialogue: [{initialDialogueId}] not found");
                }
            }
        }

        #endregion

        #region File System Operations

        /// <summary>
        /// Opens the inventory at customFileExplorerSize (465 by 586 by default) and hides the
        /// go-to-document and up buttons. It registers DismissInteractable for when the explorer
        /// closes, then shows the interacting dialogue.
        /// </summary>
        private async void InteractWithCorkBoard()
        {
            WindowController windowController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            NextRoomWindowController nextRoomWindowController =
                windowController?.GetComponent<NextRoomWindowController>();

            // Open the File Explorer
            if (nextRoomWindowController)
            {
                await nextRoomWindowController.OpenInventory();

                WindowController fileExplorer = nextRoomWindowController.GetInventoryInstance();
                fileExplorer?.AddCloseWindowCallback(DismissInteractable);

                var fileExplorerRT = fileExplorer?.GetComponent<RectTransform>();
                if (fileExplorerRT)
                {
                    fileExplorerRT.sizeDelta = customFileExplorerSize;
                }

                // Hide navigation buttons
                fileExplorer?.GetComponent<FileExplorerController>()
                    ?.SetGoToDocumentButtonState(false);
                fileExplorer?.GetComponent<FileExplorerController>()
                    ?.SetUpButtonState(false);
            }

            // Set dialogue to interacting version
            DENextRoomsDialogue interactDialogue = InteractableDialogues.GetDialogueById(interactingDialogueId);

            // Get the localized "Instant Photos" folder name and construct its path
            string localizedInstantPhotosFolder =
                await LocalizationUtils.GetLocalizedFileNamesString(instantPhotosFolderLocKey);

            // The localized folder name gets ".folder" appended, for example "F" becomes
            // "F.folder".
            var extraVariables = new List<(string, IList<object>)>
            {
                (interactingDialogueId, new object[] { localizedInstantPhotosFolder + ".folder" })
            };

            DEMallEvent.Sender.SendConversationEvent(
                interactDialogue,
                dialogueActions,
                extraVariables);
        }

        #endregion

        #region Polaroids Operations

        /// <summary>
        /// Deletes all instantiated polaroids to prepare for a full refresh.
        /// </summary>
        private void DeletePolaroidsRef()
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same during
            // this loop. The old objects remain until then, alongside any new ones instantiated in
            // the same frame.
            for (var i = polaroidParentRef.transform.childCount - 1; i >= 0; i--)
                Destroy(polaroidParentRef.transform.GetChild(i).gameObject);

            corkBoardPolaroidControllers.Clear();
        }

        /// <summary>
        /// Renders polaroids on the cork board based on the current Instant Photos folder.
        /// Reads the folder, instantiates the appropriate polaroid prefabs, and positions them.
        /// </summary>
        private async UniTask RenderPolaroids()
        {
            DeletePolaroidsRef();

            DEDirectory instantPhotosFolder =
                await Files.FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId);
            // The folder's own sort type is applied so board order matches the explorer view. The
            // default comparer leaves the stored order.
            IComparer<DEFile> comparer = DesktopExplorerUtils.GetFileComparer(instantPhotosFolder.fileSortType);

            // Only sort if we're not using the default sort
            if (comparer is not DefaultSortComparer)
            {
                instantPhotosFolder.fileList.Sort(comparer);
            }

            var localIndex = 0;
            // Files without a requiredFileId, or with an unknown one, are skipped and do not use
            // up a position. localIndex advances only when a polaroid is created.
            foreach (var polaroidFile in instantPhotosFolder.fileList.Where(polaroidFile =>
                         polaroidFile.requiredFileId != null))
            {
                if (!fileIdToPolaroidGameObject.TryGetValue(polaroidFile.requiredFileId,
                        out GameObject polaroidGameObjectPrefab) || !polaroidGameObjectPrefab)
                {
                    Debug.LogError(
                        $"[MaxCorkBoardController] Missing or null prefab for file ID: '{polaroidFile.requiredFileId}'. " +
                        "Check the fileIdToPolaroidGameObject dictionary in the Inspector.");
                    continue;
                }

                // Polaroids beyond polaroidPositions.Count are not shown. The logged count is the
                // first one that did not fit.
                if (localIndex >= polaroidPositions.Count)
                {
                    Debug.LogWarning(
                        $"[MaxCorkBoardController] More polaroids ({localIndex + 1}) than available positions ({polaroidPositions.Count}). " +
                        "Extra polaroids skipped.");
                    break;
                }

                var polaroid = Instantiate(polaroidGameObjectPrefab, polaroidPositions[localIndex].position,
                    Quaternion.identity, polaroidParentRef.transform);
                corkBoardPolaroidControllers.Add(polaroid.GetComponent<CorkBoardPolaroidController>());

                localIndex++;
            }
        }

        /// <summary>
        /// Checks whether the polaroids in the Instant Photos folder are in the correct order.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the number of polaroids matches the required order and each polaroid's ID
        /// matches the expected sequence; otherwise, <c>false</c>.
        /// </returns>
        private async UniTask<bool> ArePolaroidsInCorrectOrder()
        {
            // The count must match exactly, including files without a requiredFileId. For example,
            // ten files against nine expected ids returns false even if the first nine match.
            // Sorting mirrors RenderPolaroids so board and check agree.
            DEDirectory instantPhotosFolder =
                await Files.FileIO.ReadDirectoryFromIDAsync(FileSysConstants.Maximus.InstantPhotosDirectoryId);
            var sortType = instantPhotosFolder.fileSortType;
            if (instantPhotosFolder.fileList.Count != instantPhotosCorrectOrder.Count)
            {
                return false;
            }

            // Only sort if we're not using the default sort
            IComparer<DEFile> comparer = DesktopExplorerUtils.GetFileComparer(sortType);
            if (comparer is not DefaultSortComparer)
            {
                instantPhotosFolder.fileList.Sort(comparer);
            }

            var polaroidOrderCorrect = true;
            for (var i = 0; i < instantPhotosFolder.fileList.Count; i++)
            {
                var instantPhoto = instantPhotosFolder.fileList[i];
                var instantPhotosCorrectId = instantPhotosCorrectOrder[i];

                if (instantPhoto.requiredFileId != instantPhotosCorrectId)
                {
                    polaroidOrderCorrect = false;
                    break;
                }
            }

            return polaroidOrderCorrect;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Receives and processes incoming OS events related to file system changes or window updates.
        /// </summary>
        /// <param name="osEvent">The OS event to process.</param>
        public async void ReceiveMessage(DEOSEvent osEvent)
        {
            // Re-renders on renames, flat-file extraction, and reloads caused by sorting or
            // regeneration. The shuffle sound plays on each of these events even when the order is
            // unchanged.
            if (osEvent.OSEventType == DEOSEventType.FileRenamed ||
                osEvent.OSEventType == DEOSEventType.FlatFileExtracted ||
                (osEvent.OSEventType == DEOSEventType.FileSystemReload &&
                   (osEvent.FileOperationType == DEOSFileOperationType.FilesSorted ||
                    osEvent.FileOperationType == DEOSFileOperationType.FileRegenerated)))
            {
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.nr_corkboardShuffle);

                await RenderPolaroids();
                var arePhotosInCorrectOrder = await ArePolaroidsInCorrectOrder();

                // Only an interaction in progress is interrupted. Movement stays disabled while
                // the current conversation is swapped for the correct-order dialogue.
                if (IsInteracting && arePhotosInCorrectOrder)
                {
                    Audio.AudioController.PlayNextRooms3DOneshot(Audio.FMODEvents.Instance.nr_roomieAdded, transform);

                    DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: false, setNavigationButtonVisibility: true);
                    DEMallEvent.Sender.SendConversationEvent(
                        InteractableDialogues.GetDialogueById(correctOrderDialogueId),
                        dialogueActions);
                }
            }
        }

        #endregion

        #region Full-Screen Sequence

        /// <summary>
        /// Starts the post-crash full-screen sequence cutscene from the corkboard.
        /// Called when the player selects the "LookCloser" option from the correct order dialogue.
        /// </summary>
        /// <returns>An IEnumerator for the coroutine execution.</returns>
        private IEnumerator StartPostCrashSequenceCutscene()
        {
            // Not awaited; the audio glitch runs alongside the rest of the sequence.
            Audio.AudioController.Instance.TriggerGlitchParamWithTrackStop().Forget();

            WindowController nextRoomWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            NextRoomWindowController nextRoomWindowController =
                nextRoomWindow?.GetComponent<NextRoomWindowController>();

            if (nextRoomWindowController)
                nextRoomWindowController.SetNextRoomCutsceneMode(enableCutsceneMode: true);

            DEInput.InputController.Instance.SetCutsceneInput(true);

            // The background image sprite is swapped below and restored at the end of the
            // sequence.
            var overlayPanel = GameObject.Find("BackgroundImage");

            var overlayImage = overlayPanel.GetComponent<Image>();

            // The inventory is closed first, then every other open window except the Mall window.
            WindowController fileExplorer = nextRoomWindowController?.GetInventoryInstance();
            if (fileExplorer)
            {
                fileExplorer.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }

            taskbarController
                .GetAllOpenWindows()
                .Except(new List<WindowController> { nextRoomWindow })
                .ToList()
                .ForEach(window => window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation));

            // Switches only when another camera is active.
            if (CameraZoneManager.Instance.GetActiveCameraId() != interactiveCameraId)
            {
                CameraZoneManager.Instance.SwitchActiveCamera(interactiveCameraId);
            }

            PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(true);
            PostProcessingVFXController.Instance.SetDarkChromaticHorizontalGlitchActive(true);
            PostProcessingVFXController.Instance.SetChromaticAberrationEnabled(true);
            PostProcessingVFXController.Instance.SetInvertedFuckedUpShitActive(true);

            // Divide total spawning into 3 segments
            var numberOfWarningsPerStage = numberOfWarnings / 3;
            // For example, 50 warnings gives 16 per stage and 50 - 32 = 18 in the final stage, so
            // the remainder of the division goes to the last stage. With fewer than 3 warnings,
            // all of them spawn in the final stage.
            var finalStageCount = numberOfWarnings - (numberOfWarningsPerStage * 2);

            // Spawn diagonal X-shaped pattern
            var xShapePositions = GetXShapePositions(numberOfWarningsPerStage);
            for (var i = 0; i < numberOfWarningsPerStage; i++)
            {
                // Each spawn is waited on, so windows appear one at a time in pattern order.
                yield return SpawnWarningDialog(WindowSpawningType.Centered, xShapePositions[i % xShapePositions.Count]);
            }

            // Spawn vertical ZigZag pattern
            var zigZagPositions = GetZigzagPositions(numberOfWarningsPerStage);
            for (var i = 0; i < numberOfWarningsPerStage; i++)
            {
                yield return SpawnWarningDialog(WindowSpawningType.Centered, zigZagPositions[i % zigZagPositions.Count]);
            }

            // Spawn final warnings overlapping in the center
            for (var i = 0; i < finalStageCount; i++)
            {
                yield return SpawnWarningDialog(WindowSpawningType.Centered);
            }

            // Spam sound effect
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.nr_corkboardGlitchSequence);

            // The original sprite is kept so the overlay can be restored after the sequence.
            var spriteToUse = overlayImage.sprite;
            overlayImage.sprite = killerSprite;

            overlayImage.preserveAspect = true;
            overlayImage.rectTransform.localScale = Vector3.one * wallPaperScale;
            
            // Let the wallpaper sink in
            yield return new WaitForSeconds(2f);

            PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(false);
            PostProcessingVFXController.Instance.SetDarkChromaticHorizontalGlitchActive(false);
            PostProcessingVFXController.Instance.SetChromaticAberrationEnabled(false);
            PostProcessingVFXController.Instance.SetInvertedFuckedUpShitActive(false);

            // Loops forever and is tied to this component. It runs until this GameObject is
            // deactivated or destroyed.
            StartCoroutine(MicroGlitching());
            
            var nextRoomWindowRT = nextRoomWindow?.GetComponent<RectTransform>();
            if (nextRoomWindowRT)
                WindowSpawnerController.Instance.SetWindowPosition(nextRoomWindowRT, new WindowRecipe(
                    DESoftwareType.CrashJumpscare, string.Empty, WindowSpawningType.Maximized,
                    default, default, TaskbarTabType.User));

            // Set the Mall window to a high sorting order to render above overlay
            nextRoomWindow?.SetManualSortingOrder(1000000);
            
            // Reveal polaroids
            foreach (var polaroidController in corkBoardPolaroidControllers)
            {
                // Reveals start 0.15 seconds apart without waiting for each other. Nine polaroids
                // take about 1.35 seconds to all begin.
                StartCoroutine(polaroidController.RevealPolaroid());
                yield return new WaitForSeconds(0.15f);
            }
            
            yield return new WaitForSeconds(5f);
            
            // The same close-all action is executed again later in the sequence.
            var closeAllWindows = new DECloseAllWindowsAction();
            yield return closeAllWindows.Execute();
            
            // Show glitch player transmission
            DEPizarroEvent.Sender.SendSimpleMessageEvent(
                PizarroConstants.MaxCorkboardEndSequence,
                DEPizarroAnimation.Surprised);

            // Let dialogue play out
            yield return new WaitForSeconds(2f);
            
            // Set puzzle cleared flag
            var puzzle = ProgressController.Instance.GetPuzzle(DEPuzzleId.M_MaxCorkBoard);
            // The puzzle is marked cleared before the persistence flag and the screen saver.
            // InteractAction's final state depends on both.
            ProgressController.Instance.SelfCompletePuzzle(puzzle, false);
            
            // Set NextRoomsPersistenceRepository flags
            NextRoomsPersistenceRepository.Instance.SetHasFullScreenSequenceStarted(true);
            
            // Close all windows
            yield return closeAllWindows.Execute();
            
            // Wake up player (screen saver)
            yield return ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.MaxFullScreenSequence, true).ToCoroutine();
            
            // Screen saver transition
            ControlPanelController.Instance.StartScreenSaverTransition();
            PostProcessingVFXController.Instance.SetErraticChromaticAberrationActive(false);
            
            // Cleanup overlay window
            overlayImage.sprite = spriteToUse;
            // Undoes the wallpaper changes made before the warning spam.
            overlayImage.preserveAspect = false;
            overlayImage.rectTransform.localScale = Vector3.one;
            
            // Cutscene input is released only after the screen saver transition has been started.
            DEInput.InputController.Instance.SetCutsceneInput(false);
        }
        
        /// <summary>
        /// Test method to open the correct order dialogue that leads into the full-screen sequence.
        /// Expose this to test buttons or debug menus during development.
        /// </summary>
        public void TestFullScreenSequence()
        {
            // Clear any existing conversation state
            DEMallEvent.Sender.SendEndConversationEvent(reEnableMovement: true, setNavigationButtonVisibility: true);
            // Start the correct order conversation
            DEMallEvent.Sender.SendConversationEvent(
                InteractableDialogues.GetDialogueById(correctOrderDialogueId),
                dialogueActions);
        }

        /// <summary>
        /// Spawns a single warning dialog window asynchronously.
        /// </summary>
        /// <param name="spawningType">Type of spawning (Centered, Random, etc.)</param>
        /// <param name="offset">Position offset from spawn location</param>
        /// <returns>Coroutine for sequential spawning</returns>
        private IEnumerator SpawnWarningDialog(WindowSpawningType spawningType, Vector2 offset = default)
        {
            // The spawned window is captured through ContinueWith before the coroutine resumes. It
            // is blocking and uses a Buffer taskbar tab.
            var windowController = default(WindowController);
            yield return WindowSpawnerController.SpawnWindow(new WindowRecipe(
                DESoftwareType.WarningDialog, string.Empty, spawningType, offset, default,
                TaskbarTabType.Buffer, isBlocking: true))
                .ContinueWith(result => windowController = result)
                .ToCoroutine();

            // Uses the strings cached in Initialize. They are null if its awaits have not finished
            // yet.
            windowController.GetComponent<WarningDialogController>().SetupWarningDialog(crashWarningLocalizedTitle,
                crashWarningLocalizedBody, warningSprite);

            windowController.SetupAndFocusWindow(crashWarningLocalizedTitle, DESoftwareType.WarningDialog);
        }

        /// <summary>
        /// Microglitching effect during the crash simulation.
        /// </summary>
        private IEnumerator MicroGlitching()
        {
            // On for 0.05 to 0.1 seconds, off for 0.1 to 0.3 seconds, so each cycle lasts 0.15 to
            // 0.4 seconds.
            while (true)
            {
                PostProcessingVFXController.Instance.SetErraticChromaticAberrationActive(true);
                yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
                PostProcessingVFXController.Instance.SetErraticChromaticAberrationActive(false);
                yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
            }
        }

        /// <summary>
        /// Calculates positions for zigzag pattern warning popups in screen space.
        /// </summary>
        /// <param name="count">Number of warning dialogs to position</param>
        /// <returns>List of 2D screen positions for the zigzag pattern</returns>
        private List<Vector2> GetZigzagPositions(int count)
        {
            // Rows of two, right then left, at plus or minus half the canvas width, stepping from
            // the top edge to the bottom edge. For example, count 16 on a 1920 by 1080 canvas
            // gives 8 rows spaced 1080 / 7 ≈ 154.3. i = 0 is (960, 540), i = 1 is (-960, 540), and
            // i = 15 is (-960, -540). An odd count leaves one right-side entry in the last row,
            // and a single row puts everything at the top.
            var positions = new List<Vector2>(count);

            // Get actual window dimensions from canvas
            Vector2 canvasSize = windowCanvasRect.rect.size;
            var screenWidth = canvasSize.x;
            var screenHeight = canvasSize.y;
            var halfWidth = screenWidth / 2f;
            var halfHeight = screenHeight / 2f;
            // Calculate how many rows we need (2 dialogs per row)
            var rowCount = Mathf.CeilToInt(count / 2f);

            // Calculate vertical spacing to distribute rows evenly
            var verticalSpacing = rowCount > 1 ? screenHeight / (rowCount - 1) : 0;

            for (var i = 0; i < count; i++)
            {
                // Determine which row this dialog is in (0-indexed)
                var currentRow = i / 2;

                // Alternate left/right: even index = right side, odd index = left side
                var isRightSide = i % 2 == 0;
                var xPos = isRightSide ? halfWidth : -halfWidth;

                // Calculate Y position for this row (starts at top, goes down)
                var yPos = halfHeight - (currentRow * verticalSpacing);

                positions.Add(new Vector2(xPos, yPos));
            }

            return positions;
        }

        /// <summary>
        /// Calculates positions for diagonal X-shaped pattern warning popups in screen space.
        /// Alternates between top-left to bottom-right and top-right to bottom-left diagonals.
        /// </summary>
        /// <param name="count">Number of warning dialogs to position</param>
        /// <returns>List of 2D screen positions for the X-shaped pattern</returns>
        private List<Vector2> GetXShapePositions(int count)
        {
            // Pairs are spread evenly from 0 to 1 along both diagonals. For example, count 16 on a
            // 1920 by 1080 canvas gives 8 pairs. Pair 0 is (-960, 540) and (960, 540), and pair 7
            // is (960, -540) and (-960, -540). A count of 1 or 2 uses 0.5, so every position is
            // (0, 0).
            var positions = new List<Vector2>(count);

            // Get actual window dimensions from canvas
            Vector2 canvasSize = windowCanvasRect.rect.size;
            var screenWidth = canvasSize.x;
            var screenHeight = canvasSize.y;
            var halfWidth = screenWidth / 2f;
            var halfHeight = screenHeight / 2f;

            // Divide dialogs into pairs - odd indices for one diagonal, even indices for the other
            var pairCount = Mathf.CeilToInt(count / 2f);

            for (var i = 0; i < count; i++)
            {
                // Determine which pair this dialog belongs to
                var currentPair = i / 2;

                // Calculate normalized position along diagonal (0 to 1)
                var normalizedPosition = pairCount > 1 ? (float)currentPair / (pairCount - 1) : 0.5f;

                // Even indices: top-left to bottom-right diagonal
                // Odd indices: top-right to bottom-left diagonal
                var isFirstDiagonal = i % 2 == 0;

                Vector2 position;
                if (isFirstDiagonal)
                {
                    // Top-left to bottom-right diagonal
                    position = new Vector2(
                        Mathf.Lerp(-halfWidth, halfWidth, normalizedPosition), // X: left to right
                        Mathf.Lerp(halfHeight, -halfHeight, normalizedPosition) // Y: top to bottom
                    );
                }
                else
                {
                    // Top-right to bottom-left diagonal
                    position = new Vector2(
                        Mathf.Lerp(halfWidth, -halfWidth, normalizedPosition), // X: right to left
                        Mathf.Lerp(halfHeight, -halfHeight, normalizedPosition) // Y: top to bottom
                    );
                }

                positions.Add(position);
            }

            return positions;
        }

        #endregion
    }
}
