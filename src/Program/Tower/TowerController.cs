/*
 * Runs the Tower window. SetupTower rebuilds the render texture and section navigation, then waits
 * for navigation into the starting section while input is off. CanInteract combines five flags
 * (input, enabled, locked, navigating, scene transitioning). Each change to them calls
 * RefreshInteraction, which pushes the result to the 3D listener, the command buttons, and the
 * turn and forward buttons. SetCurrentTowerCommands rebuilds buttons only when the command list
 * changes. Clicks and 3D interactions all reach the terminal beacon as commands. The top bar joins
 * the active command mode's prefix with the hovered interactable's text.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Event.Tower;
using Program.RenderTextureSoftware;
using Program.Terminal;
using Program.Terminal.Tower;
using Program.Tower.Interactables;
using Program.Tower.Navigation;
using Program.Tower.UI;
using Progress.SaveData.Tower;
using SODefinitions.TerminalSO;
using SODefinitions.Tower;
using StartBIOS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Program.Tower
{
    /// <summary>
    /// The Tower window: sets up the render texture and the tower sections, and joins the scene and room navigation,
    /// the terminal beacon, the 3D interactable listener and the command buttons. Every click ends up as a terminal command.
    /// </summary>
    public class TowerController : MusicSoftwareController, IDESubscriber<DETowerEvent>, IDESubscriber<DETowerRoomEvent>
    {
        [Header("UI References")]
        [SerializeField] private RawImage mainRawImage;
        [SerializeField] private TMP_Text topBarText;
        [SerializeField] public TitleScreenFadeController fadeController;
        [SerializeField] private int renderTextureWidth = 640;
        [SerializeField] private int renderTextureHeight = 480;
        /// <summary>
        /// One UI root per section; AdjustSectionUI shows only the root whose key matches the
        /// section.
        /// </summary>
        [SerializeField] private Dictionary<DETowerSection, GameObject> sectionUIRoots = new();

        [Header("Buttons")]
        [SerializeField] private TowerIconButtonController commandButtonPrefab;
        [SerializeField] private Transform commandButtonContainer;
        [SerializeField] private TowerIconButtonController turnLeftButton;
        [SerializeField] private TowerIconButtonController turnRightButton;
        [SerializeField] private TowerIconButtonController forwardButton;

        [Header("Interaction")]
        [SerializeField] private TowerInteractableListener towerInteractableListener;

        [Header("Music")]
        [SerializeField] private Dictionary<DETowerSection, string> sectionTracks = new();

        /// <summary>
        /// Set by TransitionFadeOut and cleared by TransitionFadeIn; while it is true, CanInteract
        /// returns false.
        /// </summary>
        public bool isSceneTransitioning;

        private readonly RenderTextureBootstrapper renderTextureBootstrapper = new();
        private readonly List<TowerIconButtonController> commandButtons = new();
        /// <summary>
        /// The last list passed to SetCurrentTowerCommands, including hidden commands;
        /// GetCurrentCommand searches it.
        /// </summary>
        private List<TerminalCommandSO> currentTowerCommands = new();
        private TerminalController terminalController;
        private TerminalTowerBeacon terminalTowerBeacon;
        private TowerSceneNavigationController towerSceneNavigationController;
        private DETowerRoomSO currentRoom;

        /// <summary>
        /// When set, 3D interactables run this command instead of Look. SetTowerCommandMode sets it
        /// and ResetTowerDefaultMode clears it.
        /// </summary>
        private TerminalCommandSO currentCommandMode;
        private string currentCommandPrefix = "";
        /// <summary>
        /// Kept apart from the prefix so RenderTopBar can rebuild the line when either one changes.
        /// </summary>
        private string currentlyDisplayingInteractableString = "";

        private bool isTowerInputEnabled;
        /// <summary>
        /// Starts true, unlike the other flags, so at start only the input flag keeps interaction
        /// off.
        /// </summary>
        private bool isInteractionEnabled = true;
        private bool isInteractionLocked;
        private bool isNavigating;
        /// <summary>
        /// Set by DisableRoomNavigationButtons and cleared by ConfigureTowerRoomNavigationButtons;
        /// it blocks only the turn and forward buttons.
        /// </summary>
        private bool areNavigationButtonsDisabled;

        private TowerRoomNavigationController RoomNavigation => towerSceneNavigationController.towerRoomNavigationController;

        private void Awake()
        {
            // Components come from the same GameObject and both observers are subscribed here,
            // before any setup uses them.
            TryGetComponent(out WindowController);
            terminalController = GetComponent<TerminalController>();
            terminalTowerBeacon = GetComponent<TerminalTowerBeacon>();
            towerSceneNavigationController = GetComponent<TowerSceneNavigationController>();
            DETowerObserver.Instance.AddSubscriber(this);
            DETowerRoomObserver.Instance.AddSubscriber(this);
        }

        private void OnDestroy()
        {
            DETowerObserver.Instance.DeleteSubscriber(this);
            DETowerRoomObserver.Instance.DeleteSubscriber(this);
            renderTextureBootstrapper.ReleaseRenderTexture();
        }

        public override void ConfigureDefaultState()
        {
            // Fire-and-forget: the window opens on the main menu section, and input stays off
            // until that navigation finishes.
            SetupTower(DETowerSection.MainMenu).Forget();
        }

        #region Setup

        public async UniTask SetupTower(DETowerSection startingSection)
        {
            // Input stays off for the whole rebuild, so clicks cannot reach navigation that is
            // only partly set up.
            SetTowerInputState(false);
            // Any earlier texture is released first, so a repeated SetupTower replaces it.
            renderTextureBootstrapper.ReleaseRenderTexture();
            renderTextureBootstrapper.CreateRenderTexture(renderTextureWidth, renderTextureHeight);

            towerSceneNavigationController.ResetTowerSections();
            // Scene navigation gets the new texture, then room navigation gets the beacon, before
            // the command mode and section UI are reset.
            towerSceneNavigationController.InitializeNavigation(renderTextureBootstrapper.RenderTexture);
            RoomNavigation.InitializeRoomNavigation(terminalTowerBeacon);
            ResetTowerDefaultMode();
            AdjustSectionUI(startingSection);

            await towerSceneNavigationController.NavigateToTowerSection(startingSection);
            SetTowerInputState(true);
        }

        public void AdjustSectionUI(DETowerSection section)
        {
            foreach (var sectionUIRoot in sectionUIRoots)
            {
                sectionUIRoot.Value.SetActive(sectionUIRoot.Key == section);
            }
        }

        public void SetSectionBGM(DETowerSection section)
        {
            // Returns early when the section has no track, the track is empty, or it is already
            // playing, so re-entering a section does not restart its music.
            if (!sectionTracks.TryGetValue(section, out string track) || string.IsNullOrEmpty(track) || GetCurrentTrackName() == track)
            {
                return;
            }

            UpdateAndPlayBGM(track);
        }

        public RawImage GetMainRawImage()
        {
            return mainRawImage;
        }

        public async UniTask TransitionFadeOut(DETowerSection nextSection)
        {
            // Interaction is blocked and the command mode cleared before the fade. The section UI
            // is swapped only after the fade-out completes.
            isSceneTransitioning = true;
            SetTowerInputState(false);
            ResetTowerDefaultMode();
            await fadeController.FadeOut();
            AdjustSectionUI(nextSection);
        }

        public async UniTask TransitionFadeIn(bool enableTowerInput)
        {
            await fadeController.FadeIn();
            isSceneTransitioning = false;
            // When input is not enabled, the refresh still runs, so the cleared transition flag
            // reaches the listener and buttons.
            if (enableTowerInput)
            {
                SetTowerInputState(true);
                return;
            }

            RefreshInteraction();
        }

        #endregion

        #region Interaction State

        public void EnableInteraction()
        {
            isInteractionEnabled = true;
            RefreshInteraction();
        }

        public void DisableInteraction()
        {
            isInteractionEnabled = false;
            RefreshInteraction();
        }

        public void LockInteraction()
        {
            isInteractionLocked = true;
            RefreshInteraction();
        }

        public void UnlockInteraction()
        {
            isInteractionLocked = false;
            RefreshInteraction();
        }

        public void SetNavigating(bool navigating)
        {
            isNavigating = navigating;
            if (navigating)
            {
                // Starting navigation also stops any current hover on the 3D listener; ending
                // navigation does not.
                towerInteractableListener.ForceStopHover();
            }

            RefreshInteraction();
        }

        public void SetTowerInputState(bool isInputActive)
        {
            isTowerInputEnabled = isInputActive;
            RefreshInteraction();
        }

        private bool CanInteract()
        {
            // All five conditions must hold. For example, input on and interaction enabled during
            // a scene transition still gives false.
            return isTowerInputEnabled && isInteractionEnabled && !isInteractionLocked && !isNavigating && !isSceneTransitioning;
        }

        private void RefreshInteraction()
        {
            bool canInteract = CanInteract();
            towerInteractableListener.SetCanInteract(canInteract);
            commandButtons.ForEach(button => button.SetButtonInteractable(canInteract));

            bool canNavigate = canInteract && !areNavigationButtonsDisabled;
            // In TowerF7WindowRoom both turn buttons stay clickable even where room navigation
            // reports no turn; the forward button has no such exception.
            bool hasFakeTurns = currentRoom && currentRoom.RoomName == DETowerRoomName.TowerF7WindowRoom;
            turnLeftButton.SetButtonInteractable(canNavigate && (hasFakeTurns || RoomNavigation.CanTurnLeft()));
            turnRightButton.SetButtonInteractable(canNavigate && (hasFakeTurns || RoomNavigation.CanTurnRight()));
            forwardButton.SetButtonInteractable(canNavigate && RoomNavigation.CanMoveForward());
        }

        #endregion

        #region Commands and Buttons

        public void SetCurrentTowerCommands(List<TerminalCommandSO> commands)
        {
            // SequenceEqual compares element by element, so the same commands in the same order
            // skip the rebuild, while a reordered list rebuilds. The story highlight and
            // interaction state are refreshed either way.
            if (!commands.SequenceEqual(currentTowerCommands))
            {
                // Stores a copy, so later changes to the caller's list do not affect the next
                // comparison.
                currentTowerCommands = commands.ToList();
                DestroyAllInteractionButtons();

                // Hidden commands get no button but remain in currentTowerCommands, so
                // GetCurrentCommand can still find them.
                List<TerminalCommandSO> buttonCommands = currentTowerCommands.Where(command => !command.hideFromButtons).ToList();
                // Only the first Turn command drives both turn buttons, and only the first Go
                // command drives the forward button. Any further Turn or Go command falls through
                // to a generic button below.
                TerminalCommandSO turnCommand = buttonCommands.FirstOrDefault(command => command.commandType == TerminalCommandType.Turn);
                TerminalCommandSO goCommand = buttonCommands.FirstOrDefault(command => command.commandType == TerminalCommandType.Go);

                // SetActive receives the command through Unity's object-to-bool conversion, so a
                // missing command hides the button.
                turnLeftButton.gameObject.SetActive(turnCommand);
                turnRightButton.gameObject.SetActive(turnCommand);
                forwardButton.gameObject.SetActive(goCommand);
                if (turnCommand)
                {
                    turnLeftButton.InitializeAsTurn(turnCommand, this, TurnDirection.Left);
                    turnRightButton.InitializeAsTurn(turnCommand, this, TurnDirection.Right);
                }

                if (goCommand)
                {
                    forwardButton.Initialize(goCommand, this);
                }

                foreach (TerminalCommandSO command in buttonCommands.Where(command => command != turnCommand && command != goCommand))
                {
                    // Each remaining command gets a prefab instance in the container, tracked in
                    // commandButtons so that refreshes and DestroyAllInteractionButtons can reach
                    // it.
                    TowerIconButtonController button = Instantiate(commandButtonPrefab, commandButtonContainer);
                    button.Initialize(command, this);
                    commandButtons.Add(button);
                }
            }

            RefreshStoryHighlight();
            RefreshInteraction();
        }

        public void ConfigureTowerRoomNavigationButtons(DETowerRoomSO room)
        {
            // RefreshInteraction needs the stored room to check for the window room's turns.
            currentRoom = room;
            areNavigationButtonsDisabled = false;
            RefreshInteraction();
        }

        public void DisableRoomNavigationButtons()
        {
            areNavigationButtonsDisabled = true;
            RefreshInteraction();
        }

        public void DestroyAllInteractionButtons()
        {
            // Only generated buttons are destroyed; the three navigation buttons are fixed and are
            // only hidden.
            commandButtons.ForEach(button => Destroy(button.gameObject));
            commandButtons.Clear();
            turnLeftButton.gameObject.SetActive(false);
            turnRightButton.gameObject.SetActive(false);
            forwardButton.gameObject.SetActive(false);
        }

        private TowerIconButtonController GetStoryButton()
        {
            // Searches generated buttons only, so turn and forward buttons are never returned.
            return commandButtons.FirstOrDefault(button => button.command.commandType == TerminalCommandType.Story);
        }

        private void RefreshStoryHighlight()
        {
            TowerIconButtonController storyButton = GetStoryButton();
            DETowerRoomSO room = RoomNavigation.GetCurrentRoom();
            if (!storyButton || !room)
            {
                return;
            }

            // The story button stays highlighted until the persistence repository records the
            // current room's story as read.
            if (TowerPersistenceRepository.Instance.GetHasReadRoomStp(room.RoomName))
            {
                storyButton.StopHighlightStp();
            }
            else
            {
                storyButton.HighlightStp();
            }
        }

        private TerminalCommandSO GetCurrentCommand(TerminalCommandType commandType)
        {
            return currentTowerCommands.FirstOrDefault(command => command.commandType == commandType);
        }

        public void ExecuteCommand(TerminalCommandSO command, TowerInteractableController interactableController = null)
        {
            // All command routes end here, passing the command and the optional interactable to
            // the beacon.
            terminalTowerBeacon.DidExecuteCommandThroughTower(command, interactableController);
        }

        public void ExecuteNavigationCommand(TowerInteractableController interactableController)
        {
            TerminalCommandSO goCommand = GetCurrentCommand(TerminalCommandType.Go);
            if (goCommand)
            {
                ExecuteCommand(goCommand, interactableController);
            }
        }

        public void ExecuteInteractableCommand(TowerInteractableController interactableController)
        {
            // An active command mode takes priority over Look; with neither available, nothing
            // runs.
            TerminalCommandSO command = currentCommandMode ? currentCommandMode : GetCurrentCommand(TerminalCommandType.Look);
            if (command)
            {
                ExecuteCommand(command, interactableController);
            }
        }

        /// <summary>
        /// The forward button has no interactable to point at: it submits "GO [forward parameter of the current node]"
        /// the way a typed command goes through the beacon and the terminal.
        /// </summary>
        public async void ExecuteForwardNavigationCommand()
        {
            TerminalCommandSO goCommand = GetCurrentCommand(TerminalCommandType.Go);
            TerminalParameterSO forwardParameter = RoomNavigation.GetCurrentPositionForwardParameter();
            // Both a Go command and a forward parameter for the current position are needed;
            // otherwise nothing is sent.
            if (!goCommand || !forwardParameter)
            {
                return;
            }

            string commandString = await goCommand.GetLocalizedCommandType();
            string parameterString = await LocalizationUtils.GetMainLocalizedTerminalParameterString(forwardParameter.parameterID);
            // For example, command "go" and parameter "door" become "GO door"; only the command
            // part is upper-cased.
            string input = commandString.ToUpper() + " " + parameterString;
            // The beacon is told about the input before the terminal processes it, and each call
            // is awaited in turn.
            await terminalTowerBeacon.DidSubmitInputThroughTerminal(input);
            await terminalController.SubmitInput(input);
        }

        #endregion

        #region Command Mode and Top Bar

        public async void SetTowerCommandMode(TerminalCommandSO command)
        {
            currentCommandMode = command;
            string prefix = await command.GetCommandTopBarPrefix();
            // The prefix lookup is async. If another mode or a reset happened meanwhile, this
            // stale result is dropped and the newer state stays.
            if (currentCommandMode != command)
            {
                return;
            }

            currentCommandPrefix = prefix;
            RenderTopBar();
        }

        public bool IsTowerCommandModeOn()
        {
            // Uses Unity's object-to-bool conversion: true when a command mode is set.
            return currentCommandMode;
        }

        public void ResetTowerDefaultMode()
        {
            currentCommandMode = null;
            currentCommandPrefix = "";
            RenderTopBar();
        }

        public UniTask SetTopBarText(string text, bool isCommandText)
        {
            if (isCommandText)
            {
                // Command text is written directly and not stored, so the next RenderTopBar
                // overwrites it.
                topBarText.text = text;
                return UniTask.CompletedTask;
            }

            currentlyDisplayingInteractableString = text;
            RenderTopBar();
            return UniTask.CompletedTask;
        }

        public void ClearTopBarText()
        {
            currentlyDisplayingInteractableString = "";
            RenderTopBar();
        }

        public string GetCurrentlyDisplayingInteractableString()
        {
            return currentlyDisplayingInteractableString;
        }

        private void RenderTopBar()
        {
            // With prefix "Use" and empty text, TrimEnd gives "Use"; with no prefix, the
            // interactable text shows alone.
            topBarText.text = string.IsNullOrEmpty(currentCommandPrefix)
                ? currentlyDisplayingInteractableString
                : (currentCommandPrefix + " " + currentlyDisplayingInteractableString).TrimEnd();
        }

        #endregion

        #region Events

        public void ReceiveMessage(DETowerEvent deEvent)
        {
            switch (deEvent.Type)
            {
                case TowerEventType.DisableNavigationButton:
                    // Any InteractableID other than "left" selects the right turn button.
                    TowerIconButtonController turnButton = deEvent.InteractableID == "left" ? turnLeftButton : turnRightButton;
                    turnButton.SetButtonInteractable(false);
                    // The hijack stays on until the next navigation room event releases it.
                    turnButton.HijackEnabledButton(true);
                    break;
                // A Story command ends the story button's highlight immediately, without waiting
                // for the next command refresh.
                case TowerEventType.CommandReceived when deEvent.Command == TerminalCommandType.Story:
                    TowerIconButtonController storyButton = GetStoryButton();
                    if (storyButton)
                    {
                        storyButton.StopHighlightStp();
                    }
                    break;
            }
        }

        public void ReceiveMessage(DETowerRoomEvent deEvent)
        {
            // Only navigation room events release both hijacked turn buttons and recompute their
            // state.
            if (deEvent.EventType != DETowerRoomEventType.Navigation)
            {
                return;
            }

            turnLeftButton.HijackEnabledButton(false);
            turnRightButton.HijackEnabledButton(false);
            RefreshInteraction();
        }

        #endregion
    }
}
