/*
 * Runs the window that hosts the NextRooms 3D mall. It loads additive scenes, feeds their cameras
 * into render textures shown on RawImages, and binds the player controllers found in the loaded
 * scene to this window. Mall events come in through ReceiveMessage and fan out to scene rebinding,
 * conversation start and end, roomie and conversation unlocks, login, and navigation refreshes. A
 * conversation lives in a small set of fields (currentDialogue, index, bindings, replacements):
 * RenderConversation draws the current line, the bound option actions or AdvanceConversation move
 * it forward, and DismissInteractionUI clears it and fires the end callback once.
 * ConfigureDefaultState runs InitializeMall and then SetupMall; later scene changes go through
 * BindNewNextRoomScene. Focus gain attaches the escape and advance handlers, and it re-enables
 * movement only when no scene bind, conversation or cutscene is in progress.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Audio;
using Cysharp.Threading.Tasks;
using Desktop;
using FMOD.Studio;
using FMODUnity;
using Files;
using Event;
using Event.NextRooms;
using Localization;
using Models;
using Models.NextRooms;
using OS;
using OS.MusicManagement;
using Cutscene;
using Program.Mall.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Cutscene;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;
using Program.RenderTextureSoftware;
using Sirenix.Serialization;
using Sirenix.Utilities;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Program.Mall
{
    /// <summary>
    /// Inherits the music handling (track selection, play, pause and the focus hooks) from
    /// MusicSoftwareController. While enabled it subscribes to three observers: mall events, color
    /// lens filter changes and track changes.
    /// </summary>
    public class NextRoomWindowController : MusicSoftwareController, IMallUIListener, IDialogListener,
        IDESubscriber<DEMallEvent>, IDESubscriber<DEColorLensEvent>, IDESubscriber<DETrackChangeEvent>
    {
        /// <summary>
        /// This is static, so the guard is shared by every instance of this controller. It stops a
        /// second SetupMall from starting while an earlier call is still awaiting, and the finally
        /// block in SetupMall clears it on both success and exception.
        /// </summary>
        private static bool isSettingUp = false;
        #region Local Variables

        #region UI References

        [Header("UI References")]
        [SerializeField] private RawImage mainRawImage;
        /// <summary>
        /// Shows the output of the scene's "ColorlensCamera". ReceiveMessage(DEColorLensEvent)
        /// moves this object to a filter layer, and the optional NextRoomColorLensBlender is read
        /// from this object.
        /// </summary>
        [SerializeField] private RawImage colorLensRawImage;
        /// <summary>
        /// Shows the output of the scene's "3DUICamera" render texture.
        /// </summary>
        [SerializeField] private RawImage uiRawImage;
        [SerializeField] private WindowController windowController;
        [SerializeField] private Animator sceneTransitionAnimator;
        [SerializeField] private GameObject sceneTransition;

        /// <summary>
        /// This is the animator hash of "StartLevel". The transition calls pass nameof(StartLevel),
        /// which is the string "StartLevel", to the animator helper rather than this hash.
        /// </summary>
        private static readonly int StartLevel = Animator.StringToHash("StartLevel");
        /// <summary>
        /// Width and height shared by all three render textures and passed to the color lens
        /// blender, so the layers line up pixel for pixel.
        /// </summary>
        [SerializeField] private int renderTextureWidth;
        [SerializeField] private int renderTextureHeight;
        /// <summary>
        /// Wrapped as a rich text color tag around dialogue lines that have no roomie (system or
        /// notification text).
        /// </summary>
        [SerializeField] private Color conversationColorCoding;
        [SerializeField] private GameObject conversationUI;
        [SerializeField] private GameObject conversationUIContent;
        [SerializeField] private LayoutGroup conversationUIContentLayoutGroup;
        [SerializeField] private GameObject conversationOptionsContent;
        [SerializeField] private GameObject interactionButtonPrefab;
        /// <summary>
        /// The one label that is reused for every dialogue line. RenderConversation fills it and
        /// FlushAllInteractionUIContent clears and hides it.
        /// </summary>
        [SerializeField] private GameObject interactionLabelRef;
        [SerializeField] private GameObject interactionDividerPrefab;
        [SerializeField] private GameObject optionsSeparator;
        [SerializeField] private GameObject conversationContentSeparator;
        [SerializeField] private GameObject nextRoomsDescriptionUI;
        /// <summary>
        /// Hidden when a conversation starts and by DismissInteractionUI. Only EnableInteractionUI
        /// shows it again.
        /// </summary>
        [SerializeField] private NextRoomPressToInteractController pressToInteract;
        [SerializeField] private NextRoomRenderTextureRaycaster nextRoomRenderRaycaster;
        [SerializeField] private Sprite newConversationSprite;
        [SerializeField] private Sprite offlineSprite;
        [SerializeField] private Image whiteBackground;
        [SerializeField] private GameObject nextRoomManualHyperLink;
        [SerializeField] private List<NextRoomButtonController> navigationUIButtons; // Used like an enum

        private Action navigationCallback;
        /// <summary>
        /// Records each explicit SetNavigationButtonInteractable call so that
        /// SetupNavigationButtons can reapply it after the buttons are set up again.
        /// ConfigureDefaultState empties it through ResetNavigationButtonInteractableStates.
        /// </summary>
        private readonly Dictionary<DENextRoomUIMenuButtonType, bool> navigationButtonInteractableStates = new();
        [SerializeField] private GameObject navigationContainer;
        [SerializeField] private TMP_Text currentLocationLabel;
        [SerializeField] private TMP_Text peopleLabel;

        // LoginPage
        [SerializeField] private string nextRoomsMaxUsername = "max";
        /// <summary>
        /// Compared against the password field case-insensitively, the same way as the username.
        /// </summary>
        [SerializeField] private string nextRoomsMaxPassword = "password123";
        [SerializeField] private TMP_InputField usernameInputField;
        [SerializeField] private TMP_InputField passwordInputField;
        [SerializeField] private GameObject logInUI;
        /// <summary>
        /// Played by SetupMall while the user is not logged into NextRooms.
        /// </summary>
        [SerializeField] private string mainMenuTrack = StringConstants.BGMTrackConstants.nr_mainMenu;
        /// <summary>
        /// When true, IsUserLogIn keeps the login panel hidden even when the user is not logged in.
        /// </summary>
        [SerializeField] private bool overrideLogInUI;
        [SerializeField] private EventReference logInJingle;
        [SerializeField] private NextRoomLoadingScreenController loadingScreenController;

        [OdinSerialize]
        public Dictionary<string, DERoomie> roomieCodes = new()
        {
            { "nicole2297", DERoomie.Nicole },
            { "lore2201", DERoomie.ThisButNotLore },
        };

        /// <summary>
        /// Created once and reused for every scene. The color lens and interaction UI bootstrappers
        /// are rebuilt on each scene setup, because their cameras live inside the loaded scene.
        /// </summary>
        private readonly RenderTextureBootstrapper renderTextureBootstrapper = new();
        private RenderTextureBootstrapper colorLensRenderTextureBootstrapper;
        private RenderTextureBootstrapper interactionUIRenderTextureBootstrapper;
        #endregion

        #region NextRoom Scene Properties

        public NextRoomsSceneController NextRoomsSceneController { get; private set; }
        public NextRoomsCutsceneController NextRoomsCutsceneController { get; private set; }
        /// <summary>
        /// Stays None until a scene is set. It is checked before any unload, so nothing is unloaded
        /// on first use.
        /// </summary>
        public DEScene CurrentActiveNextRoomScene { get; private set; } = DEScene.None;
        /// <summary>
        /// Copied from CurrentActiveNextRoomScene just before a new scene replaces it, and passed
        /// to ActivateNextRoomSection together with the spawn point.
        /// </summary>
        private DEScene LastVisitedNextRoomScene { get; set; } = DEScene.None;

        #endregion

        #region Conversation Properties

        /// <summary>
        /// Set from the StartConversation event. DismissInteractionUI invokes it at most once per
        /// conversation.
        /// </summary>
        private MallConversationEndCallback conversationEndCallback;
        /// <summary>
        /// Reset to false when a StartConversation event arrives. DismissInteractionUI sets it to
        /// true before invoking the callback, so later dismissals of the same conversation don't
        /// fire it again.
        /// </summary>
        private bool hasCalledConversationEndCallback = false;

        #endregion

        #region NextRooms 3D Interactions

        /// <summary>
        /// The MallPlayer action map drives movement in the world, and the Mall action map carries
        /// the conversation escape and advance actions. SetNextRoomsInputsState and
        /// SetConversationInputState toggle them separately.
        /// </summary>
        private PlayerControls mallControls;

        private PlayerInteractionController playerInteractionController;
        private PlayerKeyMovementController playerKeyMovementController;
        private PlayerMovementController playerMovementController;

        /// <summary>
        /// Remembered here so that BindNextRoomPlayer can apply the same mode to every newly bound
        /// player.
        /// </summary>
        private bool isUsingMouseControls = false;
        /// <summary>
        /// Token source for the scene bind in progress. BindNewNextRoomScene replaces it, and
        /// OnDestroy cancels it so the awaits in the bind throw OperationCanceledException.
        /// </summary>
        private CancellationTokenSource sceneLoadCts;
        #endregion

        #region Conversation History

        /// <summary>
        /// Label, options and container rects are resized by RenderConversation according to how
        /// many options the line has.
        /// </summary>
        private RectTransform conversationLabelUIRect;
        private RectTransform conversationOptionsUIRect;
        private RectTransform conversationContainerUIRect;
        /// <summary>
        /// The button the advance action presses when the EventSystem has no usable selection. Only
        /// one button at a time shows its interact indicator.
        /// </summary>
        private NextRoomsUIButtonController lastSelectedInteractButton;
        /// <summary>
        /// Index into currentDialogue.dialogueLocKeys of the line being shown. A value at or past
        /// the array length ends the conversation in AdvanceConversation.
        /// </summary>
        private int currentConversationIndex = 0;
        /// <summary>
        /// The action of the leave or back option on the current line, invoked by the escape input.
        /// It is reset to null on every render, so escape does nothing on lines that have no such
        /// option.
        /// </summary>
        private Action cachedLeaveAction = null;
        /// <summary>
        /// Null means no conversation is running; HasActiveConversation reads only this field.
        /// </summary>
        private DENextRoomsDialogue currentDialogue = null;
        private bool isCurrentDialogueNotification = false;
        /// <summary>
        /// Maps option dialogues to their actions. RenderConversation finds a key by matching its
        /// dialogueId against the option string, then indexes the dictionary with that key.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> currentDialogueBindings;
        /// <summary>
        /// Pairs of loc key and format arguments. When several pairs share a loc key,
        /// GetReplacementsForLocKey uses the first one.
        /// </summary>
        private List<(string, IList<object>)> currentDialogueReplacements;
        private bool isAdvanceConversationSubscribed;
        #endregion

        #region Colorlens

        private NextRoomColorLensBlender colorLensBlender;

        #endregion

        #region Others

        /// <summary>
        /// Cleared at the start of SetupMall and BindNewNextRoomScene and set again at their end.
        /// DidSetInFocus won't re-enable movement while it is false.
        /// </summary>
        private bool hasFinishSettingScene = false; // Indicator that the scene setup has finished
        /// <summary>
        /// Stored by PauseBackgroundMusic(EventInstance). ReceiveMessage(DETrackChangeEvent) stops
        /// it when the background track resumes.
        /// </summary>
        private EventInstance tempInteractableOneshot;
        /// <summary>
        /// Per-instance re-entry guard for ConfigureDefaultState, cleared in its finally block.
        /// </summary>
        private bool isConfiguring;
        /// <summary>
        /// Per-instance re-entry guard for BindNewNextRoomScene. DidSetInFocus also reads it to
        /// hold back movement during a bind.
        /// </summary>
        private bool isBindingNewScene;
        /// <summary>
        /// Tracks whether the escape and advance handlers are attached. Focus gain and focus loss
        /// add or remove them only when this flag changes, so they are never added twice.
        /// </summary>
        private bool isFocused;
        /// <summary>
        /// Windows opened by OpenInventory and OpenChatlogs. Later calls redirect and focus the
        /// same window instead of opening another one.
        /// </summary>
        private WindowController inventoryReference;
        private WindowController chatLogsReference;
        private const string RoomieUnlockedLocKey = "Generic_RoomieConversation_Restored";
        /// <summary>
        /// Names of interactables checked in DidSetInFocus. When the current interactable's name is
        /// in this set, regaining focus skips the base focus handling for the music.
        /// </summary>
        private HashSet<string> interactableTrackOverrideSet = new();

        #endregion
        
        #region Accessors

        public bool HasActiveConversation => currentDialogue != null;
        /// <summary>
        /// Set from EndConversation events. When false, neither focus gain nor the end of a scene
        /// bind turns movement back on.
        /// </summary>
        public bool ReEnableMovement { get; set; }
        /// <summary>
        /// Set only by a FinishLoadingScene event, and cleared at the start of SetupMall and
        /// BindNewNextRoomScene. Movement is re-enabled only once it is true.
        /// </summary>
        public bool HasFinishLoadedScene { get; private set; }
        /// <summary>
        /// Cleared when a ResumedTrack event stops the stored interactable one-shot. While true,
        /// DidSetInFocus skips the base music focus handling.
        /// </summary>
        public bool isPlayingInteractableOverrideTrack = false;
        #endregion

        #region UI Constants

        /// <summary>
        /// Layouts with more than 3 options use the double-row values. The label height is 82 in
        /// both layouts, so only the container grows (122 to 158) and the options row grows (36 to
        /// 74).
        /// </summary>
        private const float SingleRowContainerHeight = 122f;
        private const float DoubleRowContainerHeight = 158f;
        private const float NotificationContainerHeight = 166f;
        private const float SingleRowLabelHeight = 82f;
        private const float DoubleRowLabelHeight = 82f;
        private const float NotificationLabelHeight = 130f;
        private const float SingleRowOptionsHeight = 36f;
        private const float DoubleRowOptionsHeight = 74f;

        #endregion

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Wires the debug sliders and the login field submit handlers. It then decides whether the
        /// login panel shows and sets up the navigation buttons, so they exist before any event
        /// refreshes them. The rects cached here are resized later by RenderConversation.
        /// </summary>
        private void Awake()
        {
            mallControls = DEInput.InputController.Instance.PlayerControls;
            tankRotationSpeedSlider.onValueChanged.AddListener(OnTankRotationChanged);
            standardRotationSpeedSlider.onValueChanged.AddListener(OnStandardRotationChanged);
            movementSpeedSlider.onValueChanged.AddListener(OnMovementSpeedChanged);
            isAdvanceConversationSubscribed = false;
            usernameInputField.onSubmit.AddListener(OnLoginFieldSubmit);
            passwordInputField.onSubmit.AddListener(OnLoginFieldSubmit);
            IsUserLogIn();
            SetupNavigationButtons();
            conversationLabelUIRect = conversationUIContent.GetComponent<RectTransform>();
            conversationOptionsUIRect = conversationOptionsContent.GetComponent<RectTransform>();
            conversationContainerUIRect = conversationUI.GetComponent<RectTransform>();
            // Defaults to true so that the first focus after setup can enable movement before any
            // EndConversation event has set it.
            ReEnableMovement = true;
        }

        /// <summary>
        /// Pressing submit in either field tries to log in with the current contents of both
        /// fields.
        /// </summary>
        private void OnLoginFieldSubmit(string _)
        {
            LogIn();
        }

        /// <summary>
        /// Loads the scene and binds the player for one of three cases. Guppy mode loads
        /// GuppyMaxRoom whatever startingScene is, and locks the Floors, Roomies and Chatlogs
        /// buttons. A logged-in user gets startingScene, but only if it isn't already loaded. A
        /// user who isn't logged in gets no scene at all. Every path then localizes the
        /// press-to-interact prompt and finalizes the window.
        /// </summary>
        public async UniTask InitializeMall(DEScene startingScene)
        {
            var isLoggedIntoNextRooms =
                NextRoomsPersistenceRepository.Instance.IsLoggedInIntoNextRooms();

            if (NextRoomsPersistenceRepository.Instance.IsGuppyNextRoomsModeOn())
            {
                // Localized materials are preloaded before the player is bound and the UI is
                // drawn, so the scene doesn't show unlocalized textures.
                await DESceneUtils.LoadSceneAdditively(DEScene.GuppyMaxRoom);
                var localizedMaterials = DESceneUtils.FindObjectsOfTypeInScene<LocalizedMaterialController>(DESceneUtils.GetSceneName(DEScene.GuppyMaxRoom));
                if (localizedMaterials.Count > 0)
                {
                    await UniTask.WhenAll(localizedMaterials.Select(c => c.PreloadAsync()));
                }
                nextRoomManualHyperLink.SetActive(false);
                // These go through SetNavigationButtonInteractable, so the locks are recorded and
                // SetupNavigationButtons can reapply them.
                SetNavigationButtonInteractable(DENextRoomUIMenuButtonType.Floors, false);
                SetNavigationButtonInteractable(DENextRoomUIMenuButtonType.Roomies, false);
                SetNavigationButtonInteractable(DENextRoomUIMenuButtonType.Chatlogs, false);
                BindNextRoomPlayer();
                RenderConversationUI();
            }
            else if (isLoggedIntoNextRooms && !DESceneUtils.IsSceneLoaded(startingScene))
            {
                await DESceneUtils.LoadSceneAdditively(startingScene);
                var localizedMaterials = DESceneUtils.FindObjectsOfTypeInScene<LocalizedMaterialController>(DESceneUtils.GetSceneName(startingScene));
                if (localizedMaterials.Count > 0)
                {
                    await UniTask.WhenAll(localizedMaterials.Select(c => c.PreloadAsync()));
                }
                nextRoomManualHyperLink.SetActive(true);
                BindNextRoomPlayer();
                RenderConversationUI();
            }
            await pressToInteract.LocalizeStrings();
            // Copies the serialized window controller into the inherited WindowController
            // property, which BindNewNextRoomScene and the focus code use.
            WindowController = windowController;
            windowController.FinalizeFirstTimeSpawning();
        }
        
        /// <summary>
        /// Finds the first PlayerKeyMovementController in any loaded scene, including inactive
        /// objects, and expects the movement, interaction and mouse controllers on the same
        /// GameObject. If no player exists, the .gameObject access on the null result throws.
        /// </summary>
        private void BindNextRoomPlayer()
        {
            var playerObj = FindFirstObjectByType<PlayerKeyMovementController>(FindObjectsInactive.Include)
                .gameObject;
            playerKeyMovementController = playerObj.GetComponent<PlayerKeyMovementController>();
            // Both controllers call back into this window through IMallUIListener, for example to
            // toggle the interaction UI.
            playerKeyMovementController.MallUIListener = this;
            playerMovementController = playerObj.GetComponent<PlayerMovementController>();
            playerInteractionController = playerObj.GetComponent<PlayerInteractionController>();
            playerInteractionController.MallUIListener = this;
            playerInteractionController.playerMovementController = playerMovementController;
            var playerMouseKeyController = playerObj.GetComponent<PlayerMouseMovementController>();
            nextRoomRenderRaycaster.SetPlayerMovementController(playerMovementController, playerMouseKeyController);
            // Applies the remembered keyboard or mouse mode, because a newly loaded scene brings a
            // fresh player.
            playerMovementController.SetMouseMode(isUsingMouseControls);
        }

        /// <summary>
        /// The null-conditional calls make this a no-op until a player has been bound. The same
        /// holds for DisableNextRoomPlayerControls.
        /// </summary>
        public void EnableNextRoomPlayerControls()
        {
            playerMovementController?.EnablePlayerManualMovement();
            playerInteractionController?.ActivateCheckForInteractions();
        }

        public void DisableNextRoomPlayerControls()
        {
            playerMovementController?.DisablePlayerManualMovement();
            playerInteractionController?.DeactivateCheckForInteractions();
        }

        /// <summary>
        /// Dereferences playerMovementController without a null check, so it needs a bound player.
        /// EnableKeyboardControls has the same requirement.
        /// </summary>
        public void EnableMouseControls()
        {
            isUsingMouseControls = true;
            playerMovementController.SetMouseMode(isUsingMouseControls);
        }

        /// <summary>
        /// Compares track IDs so that asking for the track already playing doesn't restart it.
        /// </summary>
        public void UpdateAndPlayNewSoftwareTrack(DETrackId trackId)
        {
            if (GetCurrentTrackId() != trackId)
            {
                UpdateAndPlayBGM(trackId);
            }
        }
        
        public void PauseBackgroundMusic()
        {
            SetPaused();
        }

        /// <summary>
        /// Keeps the one-shot so that ReceiveMessage(DETrackChangeEvent) can stop it when the
        /// background track resumes.
        /// </summary>
        public void PauseBackgroundMusic(EventInstance interactableOneshot)
        {
            SetPaused();
            tempInteractableOneshot = interactableOneshot;
        }
        
        /// <summary>
        /// Resumes through DidSetInFocus, so the override checks and the movement conditions there
        /// apply as well.
        /// </summary>
        public void ResumeBackgroundMusic()
        {
            DidSetInFocus();
        }

        public void EnableKeyboardControls()
        {
            isUsingMouseControls = false;
            playerMovementController.SetMouseMode(isUsingMouseControls);
        }

        /// <summary>
        /// The subscriptions added here are removed in OnDisable, so a disabled window receives no
        /// mall, color lens or track events.
        /// </summary>
        private void OnEnable()
        {
            AudioController.Instance.Toggle3DAmbience(true);
            DEMallObserver.Instance.AddSubscriber(this);
            DEColorLensObserver.Instance.AddSubscriber(this);
            DETrackChangeObserver.Instance.AddSubscriber(this);
            NextRoomsUIButtonController.InteractButtonSelected += CacheLastSelectedInteractButton;
        }

        /// <summary>
        /// Releases only the main render texture. The color lens and UI textures stay until the
        /// next scene setup or OnDestroy. DismissInteractionUI ends any open conversation and fires
        /// its end callback.
        /// </summary>
        private void OnDisable()
        {
            DEMallObserver.Instance.DeleteSubscriber(this);
            DEColorLensObserver.Instance.DeleteSubscriber(this);
            DETrackChangeObserver.Instance.DeleteSubscriber(this);
            renderTextureBootstrapper.ReleaseRenderTexture();
            SetNextRoomsInputsState(false);
            playerInteractionController?.DeactivateCheckForInteractions();
            playerInteractionController?.GetCurrentInteractable()?.OnNextRoomsMinimized();
            DismissInteractionUI();
            AudioController.Instance.Toggle3DAmbience(false);
            // Removed without checking isFocused. Removing a handler that isn't attached has no
            // effect on a C# event.
            mallControls.Mall.Escape.performed -= EscapeConversation;
            mallControls.Mall.AdvanceConversation.performed -= ChoseConversationOption;
            NextRoomsUIButtonController.InteractButtonSelected -= CacheLastSelectedInteractButton;
        }

        /// <summary>
        /// Cancels a pending scene bind and starts unloading the active scene without awaiting it.
        /// It then removes the 3D audio and releases the two per-scene render textures.
        /// </summary>
        private void OnDestroy()
        {
            sceneLoadCts?.Cancel();
            sceneLoadCts?.Dispose();
            sceneLoadCts = null;
            if (CurrentActiveNextRoomScene != DEScene.None && DESceneUtils.IsSceneLoaded(CurrentActiveNextRoomScene)) DESceneUtils.UnloadScene(CurrentActiveNextRoomScene);
            NextRoomsSceneController?.DestroyAudioEmitters();
            AudioController.Instance.CleanupNextRooms3DInstances();
            colorLensRenderTextureBootstrapper?.ReleaseRenderTexture();
            interactionUIRenderTextureBootstrapper?.ReleaseRenderTexture();
        }

        /// <summary>
        /// Because this is async void, exceptions are caught here; otherwise they would escape to
        /// the synchronization context. Each event has one type, so at most one branch runs. Only
        /// SceneLoaded returns early, and the other checks are independent ifs.
        /// </summary>
        public async void ReceiveMessage(DEMallEvent mallEvent)
        {
            try
            {
                if (mallEvent.Type == MallEventType.SceneLoaded)
                {
                    await BindNewNextRoomScene(mallEvent.MallScene, mallEvent.MallSceneSpawnPoint, mallEvent.UseLoadingScreen);
                    return;
                }

                if (mallEvent.Type == MallEventType.UnlockConversation)
                {
                    OnConversationUnlocked(mallEvent);
                }

                if (mallEvent.Type == MallEventType.FinishConversation)
                {
                    await OnFinishedConversation(mallEvent);
                }

                if (mallEvent.Type == MallEventType.UnlockRoomie)
                {
                    await OnRoomieUnlocked(mallEvent);
                }

                if (mallEvent.Type == MallEventType.StartConversation)
                {
                    // Draws the first line; the end callback and its flag are set straight after.
                    // Options can only be clicked in a later frame, so the callback is in place
                    // before any of them runs.
                    TriggerStartConversation(mallEvent.NextRoomsDialogue, mallEvent.DialogueBindings,
                        mallEvent.Replacements, mallEvent.IsNotification);
                    if (mallEvent.IsNotification) AudioController.PlayOneShot(FMODEvents.Instance.nr_Notification);
                    conversationEndCallback = mallEvent.MallConversationEndCallback;
                    hasCalledConversationEndCallback = false;
                }

                if (mallEvent.Type == MallEventType.EndConversation)
                {
                    // DismissInteractionUI shows the navigation buttons, enables the world input
                    // and fires the end callback. The lines below then adjust that according to
                    // the event's flags.
                    DismissInteractionUI();
                    ReEnableMovement = mallEvent.ReEnableMovement;
                    if (mallEvent.ReEnableMovement)
                    {
                        EnableNextRoomPlayerControls();
                    }
                    else
                    {
                        // Also disables the MallPlayer map that DismissInteractionUI just enabled,
                        // so the player stays frozen.
                        DisableNextRoomPlayerControls();
                        SetNextRoomsInputsState(false);
                    }

                    // When the event's visibility flag is false, this hides again the navigation
                    // buttons that DismissInteractionUI has just shown.
                    if (!mallEvent.SetNavigationButtonVisibility)
                    {
                        SetNavigationButtonVisibility(false);
                    }
                }

                if (mallEvent.Type == MallEventType.FinishLoadingScene)
                {
                    HasFinishLoadedScene = true;
                }
                
                if (mallEvent.Type == MallEventType.UnlockedFloorNavigation)
                {
                    await RefreshNavigationButtons();
                }

                if (mallEvent.Type == MallEventType.HasLoggedIn)
                {
                    // forceLogin skips the credential comparison, so this login succeeds whatever
                    // the fields contain.
                    LogIn(true);
                }
                
                if (mallEvent.Type == MallEventType.SetNavigationButtonVisibility)
                {
                    SetNavigationButtonVisibility(mallEvent.SetNavigationButtonVisibility);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception while processing NextRooms Message, type: {mallEvent.Type} ex: {ex}");
            }
        }

        /// <summary>
        /// Moves the color lens image to the layer that matches the filter, so that camera culling
        /// masks can choose which lens view is drawn. Event types other than UpdatedFilter are
        /// ignored, and an unlisted filter value throws out of this method.
        /// </summary>
        public void ReceiveMessage(DEColorLensEvent colorLensEvent)
        {
            if (colorLensEvent.ColorLensEventType != ColorLensEventType.UpdatedFilter)
                return;

            int newLayer;
            var colorLensRawImageGameObject = colorLensRawImage.gameObject;
            switch (colorLensEvent.FilterColor)
            {
                case ColorLensFilter.Red:
                    newLayer = LayerMask.NameToLayer("RedMaskImg");
                    break;
                case ColorLensFilter.Blue:
                    newLayer = LayerMask.NameToLayer("BlueMaskImg");
                    break;
                case ColorLensFilter.Yellow:
                    newLayer = LayerMask.NameToLayer("YellowMaskImg");
                    break;
                case ColorLensFilter.None:
                    newLayer = LayerMask.NameToLayer("Default");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            colorLensRawImageGameObject.layer = newLayer;
        }

        public RawImage GetColorLensRawImage()
        {
            return colorLensRawImage;
        }

        public RawImage GetMainRawImage()
        {
            return mainRawImage;
        }

        /// <summary>
        /// Re-entry is blocked by isConfiguring. The saved navigation data, when present, supplies
        /// the starting scene and spawn point; otherwise the hallway is used with an empty spawn
        /// point, which selects the parameterless ActivateNextRoomSection. The exception is logged
        /// and rethrown, and from an async void method it reaches the synchronization context.
        /// </summary>
        public override async void ConfigureDefaultState()
        {
            if (isConfiguring) return;
            isConfiguring = true;
            // Clears recorded interactable overrides before InitializeMall, which in guppy mode
            // records new ones.
            ResetNavigationButtonInteractableStates();
            try
            {
                var restoreData = NextRoomsPersistenceRepository.Instance.GetNavigationData();
                if (restoreData != null)
                {
                    await InitializeMall(restoreData.startingScene);
                    await SetupMall(restoreData.startingScene, restoreData.spawnPointId);
                }
                else
                {
                    await InitializeMall(DEScene.NextRoomHallway);
                    await SetupMall(DEScene.NextRoomHallway);
                }
                // The window is titled and focused only after the scene setup is finished.
                var localizedTitle = await LocalizationUtils.GetLocalizedSoftwareString("NextRooms_Title");
                windowController.SetupAndFocusWindow(localizedTitle, DESoftwareType.Mall, "soft_NextRooms", this);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception while configuring NextRooms WindowController, ex: {ex}");
                throw;
            }
            finally
            {
                isConfiguring = false;
            }
        }
        
        /// <summary>
        /// First-time scene setup. A user who isn't logged in gets only the menu track (skipped
        /// while a cutscene plays) and hidden navigation, with no render textures. A logged-in user
        /// gets the track, the three render textures, the blender and the UI. The section
        /// activation is started early and awaited together with the StartLevel animation, so both
        /// run while the rest is set up.
        /// </summary>
        public async UniTask SetupMall(DEScene startingScene, string spawnPoint = "")
        {
            if (isSettingUp)
            {
                Debug.LogWarning("[NextRoomWindowController]: SetupMall already in progress, skipping duplicate call.");
                return;
            }

            isSettingUp = true;
            try
            {
                HasFinishLoadedScene = false;
                hasFinishSettingScene = false;
                if (!NextRoomsPersistenceRepository.Instance.IsLoggedInIntoNextRooms())
                {
                    SetAudioToPlay(mainMenuTrack);
                    SetNavigationButtonVisibility(false);
                    if (!CutsceneController.Instance.IsCutscenePlaying())
                    {
                        PlayBGM();
                    }
                    return;
                }

                sceneTransition.SetActive(true);
                var isGuppyMode = NextRoomsPersistenceRepository.Instance.IsGuppyNextRoomsModeOn();
                // Guppy mode replaces the requested scene with GuppyMaxRoom, which matches what
                // InitializeMall loaded.
                CurrentActiveNextRoomScene = isGuppyMode ? DEScene.GuppyMaxRoom : startingScene;
                var currentActiveSceneName = DESceneUtils.GetSceneName(CurrentActiveNextRoomScene);
                // This lookup searches every loaded scene, unlike the in-scene lookup used for the
                // cutscene controller below.
                NextRoomsSceneController = FindObjectOfType<NextRoomsSceneController>();
                // An empty or whitespace spawn point selects the overload without arguments.
                var activateNextRoomSectionTask = spawnPoint.IsNullOrWhitespace()
                    ? NextRoomsSceneController.ActivateNextRoomSection()
                    : NextRoomsSceneController.ActivateNextRoomSection(spawnPoint);
                
                NextRoomsCutsceneController = DESceneUtils.FindObjectOfTypeInScene<NextRoomsCutsceneController>(currentActiveSceneName);
                
                
                if (NextRoomsSceneController)
                {
                    currentLocationLabel.text = await NextRoomsSceneController.GetNextRoomLocalizedSection();
                    loadingScreenController.UpdateDestionationLabel(currentLocationLabel.text);
                }
                var trackToPlay = NextRoomsSceneController.GetBackgroundTrackName();
                if (!trackToPlay.IsNullOrWhitespace())
                {
                    // Track overrides, checked in this order. A PhotoLab section whose door is
                    // unlocked while the PhotoLab puzzle is still uncleared plays the
                    // after-dark-room track. Otherwise the main menu track becomes the corkboard
                    // track while that puzzle is started but not cleared. For example, main menu
                    // track plus corkboard started and not cleared gives nr_corkboard.
                    if (NextRoomsSceneController.GetNextRoomSection() == DENextRoomSection.PhotoLab &&
                        NextRoomsPersistenceRepository.Instance.GetHasUnlockedPhotoLabDoor() &&
                        !SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_PhotoLab))
                    {
                        trackToPlay = BGMTrackConstants.nr_photoLabAfterDarkRoom;
                    }
                    else if (trackToPlay == BGMTrackConstants.nr_mainMenu &&
                        SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.M_MaxCorkBoard) &&
                        !SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_MaxCorkBoard))
                    {
                        trackToPlay = BGMTrackConstants.nr_corkboard;
                    }

                    SetAudioToPlay(trackToPlay);
                    // The track is still set as the one to play, but playback is skipped while the
                    // user has a chronolog music override.
                    if (!DesktopExplorerUtils.IsUserChronologBGMOverride())
                    {
                        PlayBGM();
                    }
                }

                SetNextRoomsInputsState(true);
                // The main texture is set up without a camera. The previous per-scene textures are
                // released before new ones are built for cameras found by name in the active
                // scene.
                renderTextureBootstrapper.SetupRenderTexture(mainRawImage, renderTextureWidth, renderTextureHeight);
                colorLensRenderTextureBootstrapper?.ReleaseRenderTexture();
                interactionUIRenderTextureBootstrapper?.ReleaseRenderTexture();
                var colorLensCamera = DESceneUtils
                    .FindObjectInScene(currentActiveSceneName, "ColorlensCamera")
                    .GetComponent<Camera>();
                var colorLensBootstrapper = new RenderTextureBootstrapper();
                colorLensBootstrapper.SetupRenderTexture(colorLensRawImage, renderTextureWidth, renderTextureHeight,
                    colorLensCamera);
                var interactionUICamera =
                    DESceneUtils.FindObjectInScene(currentActiveSceneName, "3DUICamera")
                        .GetComponent<Camera>();
                var interactionUIBootstrapper = new RenderTextureBootstrapper();
                interactionUIBootstrapper.SetupRenderTexture(uiRawImage, renderTextureWidth, renderTextureHeight,
                    interactionUICamera);
                // The fields are replaced only after both new bootstrappers are set up. If a
                // camera lookup throws, the fields still point at the bootstrappers just released.
                colorLensRenderTextureBootstrapper = colorLensBootstrapper;
                interactionUIRenderTextureBootstrapper = interactionUIBootstrapper;
                // The blender is optional. When present it combines the Cinemachine base camera
                // with the color lens camera at the render texture size.
                colorLensBlender = colorLensRawImage.GetComponent<NextRoomColorLensBlender>();
                if (colorLensBlender)
                {
                    Debug.Log("[NextRoomWindowController]: Found ColorlensBlender");
                    var mainCamera = CameraZoneManager.Instance.GetCinemachineBrainBaseCamera();
                    colorLensBlender.Initialize(mainCamera, colorLensCamera, renderTextureWidth, renderTextureHeight);
                }

                RenderConversationUI();
                // The Elevator section keeps the navigation buttons hidden.
                if (NextRoomsSceneController.GetNextRoomSection() == DENextRoomSection.Elevator) SetNavigationButtonVisibility(false);
                var transitionAnimTask =
                    sceneTransitionAnimator.TriggerAndWaitForAnimationNew(nameof(StartLevel));

                // The transition overlay is hidden only after both the section activation and the
                // StartLevel animation finish.
                await UniTask.WhenAll(activateNextRoomSectionTask, transitionAnimTask);
                sceneTransition.SetActive(false);
                // Scene interactions are checked and interactables notified only after the overlay
                // is gone.
                NextRoomsSceneController?.CheckNextRoomSceneInteractions();
                NextRoomsSceneController?.NotifyInteractablesSceneReady();
                
                // Set only when setup completes. An exception skips it, and DidSetInFocus then
                // keeps movement off.
                hasFinishSettingScene = true;
            }
            finally
            {
                isSettingUp = false;
            }
        }

        /// <summary>
        /// Replaces the active scene. It covers the screen with the loading screen or the exit
        /// transition, unloads the old scene, loads and preloads the new one, rebinds the player,
        /// music and render textures, and uncovers the screen. Window close and minimize and the
        /// default cursor are blocked for the duration and restored in finally. A second call while
        /// one is running returns at once.
        /// </summary>
        public async UniTask BindNewNextRoomScene(DEScene nextRoomScene, string spawnPoint = "", bool useLoadingScreen = false)
        {
            if (isBindingNewScene)
            {
                Debug.LogWarning("[NextRoomWindowController]: BindNewNextRoomScene already in progress, skipping.");
                return;
            }

            // Disposes the previous token source and makes a new one. Cancelling the current
            // source (OnDestroy does this) makes the ThrowIfCancellationRequested checks and the
            // token-aware awaits below throw, which leads to CleanUpAfterCancelledLoad.
            sceneLoadCts?.Cancel();
            sceneLoadCts?.Dispose();
            sceneLoadCts = new CancellationTokenSource();
            var token = sceneLoadCts.Token;

            isBindingNewScene = true;
            HasFinishLoadedScene = false;
            hasFinishSettingScene = false;
            WindowController.SetCanMinimizeWindow(false);
            WindowController.SetCanCloseWindow(false);
            DEInput.InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
            try
            {
                DisableNextRoomPlayerControls();
                // The loading screen is started without waiting for it. The transition path waits
                // for the whole ExitLevel animation before anything is unloaded, so the old scene
                // stays covered while it goes away.
                if (useLoadingScreen)
                {
                    loadingScreenController.gameObject.SetActive(true);
                    loadingScreenController.StartLoading();
                }
                else
                {
                    sceneTransition.SetActive(true);
                    await sceneTransitionAnimator.TriggerAndWaitForAnimationNew("ExitLevel");
                }
                token.ThrowIfCancellationRequested();
                DismissInteractionUI();
                SetNavigationButtonVisibility(false);
                // Scene audio emitters and the 3D audio instances are removed before their scene
                // is unloaded.
                NextRoomsSceneController?.DestroyAudioEmitters();
                AudioController.Instance.CleanupNextRooms3DInstances();
                if (CurrentActiveNextRoomScene != DEScene.None && DESceneUtils.IsSceneLoaded(CurrentActiveNextRoomScene))
                    await DESceneUtils.UnloadScene(CurrentActiveNextRoomScene, token);
                token.ThrowIfCancellationRequested();
                // Must run before CurrentActiveNextRoomScene is overwritten, because the new
                // section is activated relative to the scene being left.
                LastVisitedNextRoomScene = CurrentActiveNextRoomScene;
                CurrentActiveNextRoomScene = nextRoomScene;
                var currentActiveSceneName = DESceneUtils.GetSceneName(CurrentActiveNextRoomScene);
                await DESceneUtils.LoadSceneAdditively(CurrentActiveNextRoomScene, token);
                token.ThrowIfCancellationRequested();
                var localizedMaterials = DESceneUtils.FindObjectsOfTypeInScene<LocalizedMaterialController>(currentActiveSceneName);
                if (localizedMaterials.Count > 0)
                {
                    await UniTask.WhenAll(localizedMaterials.Select(c => c.PreloadAsync(token)));
                }
                // Searches only the newly loaded scene, so the controller from the old scene can't
                // be picked up.
                NextRoomsSceneController = DESceneUtils.FindObjectOfTypeInScene<NextRoomsSceneController>(currentActiveSceneName);
                var activateNextRoomSectionTask =
                    NextRoomsSceneController.ActivateNextRoomSection(spawnPoint, LastVisitedNextRoomScene);
                NextRoomsCutsceneController = DESceneUtils.FindObjectOfTypeInScene<NextRoomsCutsceneController>(currentActiveSceneName);
                if (NextRoomsSceneController)
                {
                    currentLocationLabel.text = await NextRoomsSceneController.GetNextRoomLocalizedSection();
                    loadingScreenController.UpdateDestionationLabel(currentLocationLabel.text);
                }

                token.ThrowIfCancellationRequested();

                var trackToPlay = NextRoomsSceneController.GetBackgroundTrackName();
                // Read before any change, so a scene that keeps the same track doesn't restart it.
                // For example, moving between two scenes that both use track X while X is playing
                // keeps X running.
                var currentTrackName = GetCurrentTrackName();
                if (!trackToPlay.IsNullOrWhitespace())
                {
                    if (NextRoomsSceneController.GetNextRoomSection() == DENextRoomSection.PhotoLab &&
                        NextRoomsPersistenceRepository.Instance.GetHasUnlockedPhotoLabDoor() &&
                        !SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_PhotoLab))
                    {
                        trackToPlay = BGMTrackConstants.nr_photoLabAfterDarkRoom;
                    }
                    else if (trackToPlay == BGMTrackConstants.nr_mainMenu &&
                        SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.M_MaxCorkBoard) &&
                        !SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_MaxCorkBoard))
                    {
                        trackToPlay = BGMTrackConstants.nr_corkboard;
                    }

                    // The same override rules as SetupMall apply. The track is switched only when
                    // there is no chronolog override and either the name differs or playback is
                    // stopped. The base DidCallOnDestroy runs right before the switch.
                    if (!DesktopExplorerUtils.IsUserChronologBGMOverride() &&
                        (currentTrackName != trackToPlay || CurrentTrackState == MusicPlayerState.Stopped))
                    {
                        DidCallOnDestroy();
                        UpdateAndPlayBGM(trackToPlay);
                    }
                }
                else
                {
                    // A scene without a background track only calls the base DidCallOnDestroy and
                    // starts nothing.
                    DidCallOnDestroy();
                }
                
                SetNextRoomsInputsState(true);
                // The player is rebound here because the new scene brings its own player.
                // SetupMall relies on InitializeMall for this instead.
                BindNextRoomPlayer();
                RenderConversationUI();
                renderTextureBootstrapper.SetupRenderTexture(mainRawImage, renderTextureWidth, renderTextureHeight);
                colorLensRenderTextureBootstrapper?.ReleaseRenderTexture();
                interactionUIRenderTextureBootstrapper?.ReleaseRenderTexture();
                var colorLensCamera = DESceneUtils
                    .FindObjectInScene(currentActiveSceneName, "ColorlensCamera")
                    .GetComponent<Camera>();
                var colorLensBootstrapper = new RenderTextureBootstrapper();
                colorLensBootstrapper.SetupRenderTexture(colorLensRawImage, renderTextureWidth, renderTextureHeight,
                    colorLensCamera);
                var interactionUICamera =
                    DESceneUtils.FindObjectInScene(currentActiveSceneName, "3DUICamera")
                        .GetComponent<Camera>();
                var interactionUIBootstrapper = new RenderTextureBootstrapper();
                interactionUIBootstrapper.SetupRenderTexture(uiRawImage, renderTextureWidth, renderTextureHeight,
                    interactionUICamera);
                colorLensRenderTextureBootstrapper = colorLensBootstrapper;
                interactionUIRenderTextureBootstrapper = interactionUIBootstrapper;
                renderTextureBootstrapper.SetupRenderTexture(mainRawImage, renderTextureWidth, renderTextureHeight);
                colorLensBlender = colorLensRawImage.GetComponent<NextRoomColorLensBlender>();
                if (colorLensBlender)
                {
                    Debug.Log("[NextRoomWindowController]: Found ColorlensBlender");
                    var mainCamera = CameraZoneManager.Instance.GetCinemachineBrainBaseCamera();
                    colorLensBlender.Initialize(mainCamera, colorLensCamera, renderTextureWidth, renderTextureHeight);
                }

                // With the loading screen, the screen's completion is awaited first and the
                // section activation second. With the transition, the StartLevel animation and the
                // activation run concurrently.
                var transitionAnimTask = useLoadingScreen
                    ? loadingScreenController.WaitForLoadingScreenToFinish()
                    : sceneTransitionAnimator.TriggerAndWaitForAnimationNew(nameof(StartLevel));
                if (useLoadingScreen)
                {
                    await transitionAnimTask;
                    await activateNextRoomSectionTask;
                }
                else
                {
                    await UniTask.WhenAll(activateNextRoomSectionTask, transitionAnimTask);
                }
                
                if (useLoadingScreen)
                {
                    loadingScreenController.gameObject.SetActive(false);
                }
                else
                {
                    sceneTransition.SetActive(false);
                }
                // The navigation buttons come back for every section except the Elevator.
                if (NextRoomsSceneController.GetNextRoomSection() != DENextRoomSection.Elevator) SetNavigationButtonVisibility(true);
                Debug.Log("[NextRoomWindowController]: Checking for special interactions");
                // Passes whether no conversation is active, so a conversation already running is
                // taken into account when scene interactions are checked.
                NextRoomsSceneController?.CheckNextRoomSceneInteractions(!HasActiveConversation);
                NextRoomsSceneController?.NotifyInteractablesSceneReady();
            }
            catch (OperationCanceledException)
            {
                Debug.LogWarning($"[NextRoomWindowController]: Scene load was cancelled for {nextRoomScene}. Cleaning up.");
                CleanUpAfterCancelledLoad();
            }
            finally
            {
                Debug.Log($"[NextRoomWindowController]: Finished Binding New Scene: {CurrentActiveNextRoomScene}");
                hasFinishSettingScene = true;
                isBindingNewScene = false;
                if (!NextRoomsPersistenceRepository.Instance.IsGuppyNextRoomsModeOn())
                {
                    WindowController.SetCanMinimizeWindow(true);
                    WindowController.SetCanCloseWindow(true);
                }
                DEInput.InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                if (WindowController.IsWindowOnFocus() && !HasActiveConversation && ReEnableMovement && HasFinishLoadedScene &&
                    (NextRoomsCutsceneController == null || !NextRoomsCutsceneController.IsCutscenePlaying()))
                {
                    SetNextRoomsInputsState(true);
                    EnableNextRoomPlayerControls();
                }
            }
        }

        #endregion

        #region NextRooms Login

        /// <summary>
        /// The login panel is shown only when the user isn't logged in and the inspector override
        /// is off.
        /// </summary>
        private void IsUserLogIn()
        {
            var isLoggedIntoNextRooms =
                NextRoomsPersistenceRepository.Instance.IsLoggedInIntoNextRooms();
            logInUI.SetActive(!isLoggedIntoNextRooms && !overrideLogInUI);
        }
        
        /// <summary>
        /// Entry point for the login button. It behaves like submitting either field.
        /// </summary>
        public void LoginUI()
        {
            LogIn();
        }

        #endregion
        
        /// <summary>
        /// Unity UI does not route controller input to input fields. This method manages the traversal of the
        /// underlaying username and password input fields when held.
        /// </summary>
        private void Update()
        {
            // Skips all login handling while the panel is missing or hidden.
            if (logInUI == null || !logInUI.activeInHierarchy) return;
            // While input is blocked, both fields lose focus so they don't capture keystrokes.
            if (!DEInput.InputController.Instance.GetInputInteractivity())
            {
                if (usernameInputField.isFocused)
                    usernameInputField.DeactivateInputField();
                if (passwordInputField.isFocused)
                    passwordInputField.DeactivateInputField();
                return;
            }

            // Keep the input field selected when controller or keyboard navigation runs.
            if (EventSystem.current.currentSelectedGameObject != usernameInputField.gameObject)
                PreserveUISelection();
            // Tab is handled manually because the fields otherwise get no tab traversal.
            HandleLoginFieldTabNavigation();
        }

        /// <summary>
        /// Runs as a coroutine so the selection is applied a frame later, not during the focus
        /// callback itself.
        /// </summary>
        private void RefocusDialogueInput()
        {
            StartCoroutine(FocusInputFieldRoutine());
        }

        private System.Collections.IEnumerator FocusInputFieldRoutine()
        {
            // Yields one frame before re-checking interactivity and selecting the username field.
            yield return null;
            if (!DEInput.InputController.Instance.GetInputInteractivity())
                yield break;
            // Targets the username field on every focus gain, whether or not the login panel is
            // visible.
            EventSystem.current.SetSelectedGameObject(usernameInputField.gameObject);
            usernameInputField.ActivateInputField();
        }
        
        /// <summary>
        /// Ensures the username input field remains selected when focused.
        /// </summary>
        private void PreserveUISelection()
        {
            // Only acts while the window is focused and input is interactive, and only when
            // nothing is selected at all, so an existing selection is never taken over.
            if (!isFocused) return;
            if (!DEInput.InputController.Instance.GetInputInteractivity())
                return;
            if (!EventSystem.current.currentSelectedGameObject)
                EventSystem.current.SetSelectedGameObject(usernameInputField.gameObject);
        }

        /// <summary>
        /// Checks for Tab input on the the username and password input fields and toggles between them.
        /// </summary>
        private void HandleLoginFieldTabNavigation()
        {
            // Keyboard.current is null when no keyboard is connected; tab navigation is then
            // skipped.
            var keyboard = Keyboard.current;
            if (keyboard == null || !keyboard.tabKey.wasPressedThisFrame) return;

            TMP_InputField targetField;
            // Toggles between the two fields. When neither has focus, tab does nothing.
            if (usernameInputField.isFocused) targetField = passwordInputField;
            else if (passwordInputField.isFocused) targetField = usernameInputField;
            else return;

            SelectLoginField(targetField);
        }

        private void SelectLoginField(TMP_InputField targetField)
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(targetField.gameObject);

            targetField.ActivateInputField();
            // Puts the caret after the existing text, so typing continues the value rather than
            // landing at its start.
            targetField.caretPosition = targetField.text.Length;
        }

        /// <summary>
        /// If the correct credentials are entered this method will log the user into NextRooms
        /// </summary>
        public void LogIn(bool forceLogin = false)
        {
            // Both fields are compared with ordinal case-insensitive matching, and forceLogin
            // skips the comparison. A successful login sends a scene-loaded event for MaxRoom at
            // "LogInSpawnPoint" that uses the loading screen, hides the panel, plays the jingle
            // and stores the logged-in flag. A failed one shows a blocking warning.
            var inputUserName = usernameInputField.text;
            var inputPassword = passwordInputField.text;
            if ((string.Equals(inputUserName, nextRoomsMaxUsername, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(inputPassword, nextRoomsMaxPassword, StringComparison.OrdinalIgnoreCase)) || forceLogin)
            {
                DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("LogIn", 
                    DEScene.MaxRoom, "LogInSpawnPoint", true);
                logInUI.SetActive(false);
                AudioController.PlayOneShot(logInJingle);
                NextRoomsPersistenceRepository.Instance.SetIsLoggedInIntoNextRooms(true);
            }
            else
            {
                DENotificationEvent.Sender.SendBlockingWarning("IncorrectCredentialsTitle", "IncorrectCredentialsBody", true);
            }
        }
        
        /// <summary>
        /// Cutscene mode closes any conversation first, then hides the navigation buttons and the
        /// description panel; turning the mode off shows them again. Null entries in the button
        /// list are skipped here.
        /// </summary>
        public void SetNextRoomCutsceneMode(bool enableCutsceneMode)
        {
            if (enableCutsceneMode) DismissInteractionUI();
            foreach (var navUIButton in navigationUIButtons)
                if (navUIButton) navUIButton.gameObject.SetActive(!enableCutsceneMode);
            nextRoomsDescriptionUI.SetActive(!enableCutsceneMode);
        }
        
        /// <summary>
        /// The scene's cutscene controller is preferred. The scene controller's own cutscene call
        /// is the fallback, and an error is logged when neither exists.
        /// </summary>
        public void PlayNextRoomCutscene(DENextRoomCutscene cutsceneId)
        {
            if (NextRoomsCutsceneController)
            {
                NextRoomsCutsceneController.PlayCutscene(cutsceneId);
            }
            else if (NextRoomsSceneController)
            {
                NextRoomsSceneController.PlayNextRoomCutscene(cutsceneId);
            }
            else
            {
                Debug.LogError("Couldnt find NextRoomsCutsceneController");
            }
        }
        
        /// <summary>
        /// Each button receives this controller and the dismiss callback, so opening one button can
        /// close the others. The interactable states recorded by SetNavigationButtonInteractable
        /// are reapplied afterwards.
        /// </summary>
        private void SetupNavigationButtons()
        {
            foreach (var navUIButton in navigationUIButtons)
                navUIButton.SetupNavigationButton(this, DismissAllNavigationButtons);
            SetupNavigationContainerExitHandler();
            ReapplyNavigationButtonInteractableStates();
        }

        private void SetupNavigationContainerExitHandler()
        {
            // Reuses an existing exit handler or adds one. Initialize runs on every setup, so
            // repeated setups bind the reset callback again.
            var exitHandler = navigationContainer.GetComponent<NavigationContainerPointerExitHandler>();
            if (!exitHandler)
                exitHandler = navigationContainer.AddComponent<NavigationContainerPointerExitHandler>();
            exitHandler.Initialize(ForceResetAllNavigationButtons);
        }

        private void ForceResetAllNavigationButtons()
        {
            foreach (var navButton in navigationUIButtons)
                navButton.ForceResetHoverState();
        }

        private async UniTask RefreshNavigationButtons()
        {
            await RefreshNavigationButtonsAsync();
        }

        private bool _isRefreshingNavButtons;

        /// <summary>
        /// A call made while a refresh is running returns at once, without waiting for the refresh
        /// in progress. Buttons are refreshed one after another, and exceptions are logged rather
        /// than rethrown.
        /// </summary>
        private async UniTask RefreshNavigationButtonsAsync()
        {
            if (_isRefreshingNavButtons) return;
            _isRefreshingNavButtons = true;
            try
            {
                foreach (var navButton in navigationUIButtons)
                    await navButton.RefreshNavigationOptions();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception while refreshing Navigation Buttons: {ex}");
            }
            finally
            {
                _isRefreshingNavButtons = false;
            }
        }

        /// <summary>
        /// Closes every button except the one passed in. With the default null, all buttons are
        /// closed.
        /// </summary>
        private void DismissAllNavigationButtons(GameObject currentSelectedButton = null)
        {
            foreach (var navUIButton in navigationUIButtons)
            {
                if (navUIButton.gameObject != currentSelectedButton)
                {
                    navUIButton.OnSimpleButtonHoverExit();
                    navUIButton.HideOptions(false);
                }
            }
        }
        
        private void SetNavigationButtonVisibility(bool areEnabled)
        {
            foreach (var navUIButton in navigationUIButtons)
                navUIButton.gameObject.SetActive(areEnabled);
        }

        /// <summary>
        /// Returns the first button of that type, or null when none matches.
        /// </summary>
        public NextRoomButtonController GetNavigationButton(DENextRoomUIMenuButtonType buttonType)
        {
            return navigationUIButtons.FirstOrDefault(button => button.GetButtonType() == buttonType);
        }

        public void SetNavigationButtonInteractable(DENextRoomUIMenuButtonType buttonType, bool interactable)
        {
            // Recorded even when no button of this type exists yet, so
            // ReapplyNavigationButtonInteractableStates can apply it later.
            navigationButtonInteractableStates[buttonType] = interactable;
            var button = GetNavigationButton(buttonType);
            if (button)
                button.SetInteractable(interactable);
        }

        private void ResetNavigationButtonInteractableStates()
        {
            // Clears every recorded override and makes every button interactable again.
            navigationButtonInteractableStates.Clear();
            foreach (var button in navigationUIButtons)
                button.SetInteractable(true);
        }

        private void ReapplyNavigationButtonInteractableStates()
        {
            foreach (var state in navigationButtonInteractableStates)
            {
                var button = GetNavigationButton(state.Key);
                if (button)
                    button.SetInteractable(state.Value);
            }
        }
        
        public void CloseInventory()
        {
            if(inventoryReference)
                inventoryReference.CloseWindow();
        }

        /// <summary>
        /// Fire-and-forget wrapper, because a UI button can't await the UniTask.
        /// </summary>
        public void OpenInventoryFromButton() => OpenInventory().Forget();

        public WindowController GetInventoryInstance()
        {
            return inventoryReference;
        }

        /// <summary>
        /// An open inventory window is reused: it is redirected to the instant photos or inventory
        /// directory and focused. Both variants share one cached window, so asking for the other
        /// variant redirects the same window. Otherwise the folder file is read and opened as a
        /// file explorer window that depends on the mall.
        /// </summary>
        public async UniTask OpenInventory(bool isInstantPhotos = false)
        {
            if (inventoryReference)
            {
                var fileExplorer = inventoryReference.GetComponent<FileExplorerController>();
                if (isInstantPhotos)
                {
                    fileExplorer.RedirectToDirectory(FileSysConstants.Maximus.InstantPhotosDirectoryId);
                }
                else
                {
                    fileExplorer.RedirectToDirectory(FileSysConstants.Maximus.InventoryFolderId);
                }
                inventoryReference.FocusWindow();
                return;
            }
            var filePath = isInstantPhotos ? "inventory/instantPhotos.folder" : "nextRooms/inventory.folder";
            var file = await FileIO.ReadFileFromFilePath(filePath, DEUser.NotSet);
            var recipe = new WindowRecipe(DESoftwareType.FileExplorer, filePath, WindowSpawningType.OSDriven,
                default, default, TaskbarTabType.User, dependantSoftware: DESoftwareType.Mall);
            inventoryReference = await file.data.OpenFileAction(recipe);
        }

        /// <summary>
        /// Behaves like OpenInventory: an open chat log window is redirected to "chatlogs" and
        /// focused, otherwise the chat logs folder is opened and cached.
        /// </summary>
        public async void OpenChatlogs()
        {
            if (chatLogsReference)
            {
                var fileExplorer = chatLogsReference.GetComponent<FileExplorerController>();
                fileExplorer.RedirectToDirectory("chatlogs");
                chatLogsReference.FocusWindow();
                return;
            }
            var file = await FileIO.ReadFileFromFilePath("nextRooms/chatlogs.folder", DEUser.NotSet);
            var recipe = new WindowRecipe(DESoftwareType.FileExplorer, "nextRooms/chatlogs.folder", WindowSpawningType.OSDriven,
                default, default, TaskbarTabType.User, dependantSoftware: DESoftwareType.Mall);
            chatLogsReference = await file.data.OpenFileAction(recipe);
        }
        /// <summary>
        /// Moves the interact indicator from the previous button to the new one. Selecting the same
        /// button again changes nothing.
        /// </summary>
        private void CacheLastSelectedInteractButton(NextRoomsUIButtonController interactButton)
        {
            if (lastSelectedInteractButton == interactButton) return;
            if (lastSelectedInteractButton)
                lastSelectedInteractButton.SetInteractIndicatorVisible(false);
            lastSelectedInteractButton = interactButton;
            lastSelectedInteractButton.SetInteractIndicatorVisible(true);
        }

        /// <summary>
        /// Marked async but contains no await, so it runs synchronously. It starts the Roomies
        /// badge animation when any roomie has queued conversations or the corkboard puzzle has
        /// started, except in guppy mode. It then swaps option sprites to the new-conversation
        /// sprite.
        /// </summary>
        private async void RenderConversationUI()
        {
            var allConversations = NextRoomsPersistenceRepository.Instance.GetAllAvailableRoomieConversations();
            // Sums the queued conversations over all roomies. For example, counts {A: 2, B: 0}
            // give 2, which is greater than 0, so the badge animates.
            var hasAvailableConversation = allConversations.Values.Sum(conversationPersistence => conversationPersistence.availableConversations.Count) > 0;

            // Render badge icon if the player has conversations queued
            var roomieNavButton = GetNavigationButton(DENextRoomUIMenuButtonType.Roomies);
            // Invalidate the Roomies drop if the player is on maxRoom Guppy mode.
            var isGuppyMode = NextRoomsPersistenceRepository.Instance.IsGuppyNextRoomsModeOn();
            var canAskMax = SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.M_MaxCorkBoard);
            if ((hasAvailableConversation || canAskMax) && !isGuppyMode)
                roomieNavButton.StartIconCycleAnimation();
            else roomieNavButton.StopIconCycleAnimation();
            // Converts DERoomie.Max to its display name and back to obtain the key the Roomies
            // button uses for that option.
            var maxRoomie = DERoomieExtensions.GetRoomieFromDisplayName(DERoomieExtensions.GetDisplayName(DERoomie.Max));
            var prevMaxOption = roomieNavButton.GetRoomieOptionSprite(maxRoomie);
            // When canAskMax is false, the option's current sprite is written back, so this never
            // clears a sprite set earlier.
            roomieNavButton.SetRoomieOptionSprite(maxRoomie, canAskMax ? newConversationSprite : prevMaxOption);

            // Roomies with queued conversations get the new-conversation sprite. The others keep
            // their current sprite, which is read and written back unchanged.
            foreach (var (roomieKey, roomieConversationPersistence) in allConversations)
            {
                var roomie = DERoomieExtensions.GetRoomieFromDisplayName(roomieKey);
                var prevRoomieOption = roomieNavButton.GetRoomieOptionSprite(roomie);
                roomieNavButton.SetRoomieOptionSprite(roomie,
                    roomieConversationPersistence.availableConversations.Count > 0
                        ? newConversationSprite
                        : prevRoomieOption);
            }
        }

        /// <summary>
        /// The conversation is marked finished first, then the chat log file is written, then the
        /// badges are redrawn so the finished conversation no longer counts.
        /// </summary>
        private async UniTask OnFinishedConversation(DEMallEvent mallEvent)
        {
            NextRoomsPersistenceRepository.Instance.FinishConversation(mallEvent.Roomie, mallEvent.ConversationId);
            await CreateConversationChatLog(mallEvent);
            RenderConversationUI();
        }

        /// <summary>
        /// Builds the chat log text from every localized line except the end-chat key, one line per
        /// entry, applying any replacement arguments that match each loc key. The text is recolored
        /// for the chat log, the roomie's folder under "chatlogs" is created if missing, and the
        /// note page is written into it.
        /// </summary>
        private async UniTask CreateConversationChatLog(DEMallEvent mallEvent)
        {
            var dialogue = mallEvent.NextRoomsDialogue;
            var chatLogText = "";

            for (var i = 0; i < dialogue.dialogueLocKeys.Length; i++)
            {
                var dialogueId = dialogue.dialogueLocKeys[i];
                if (dialogueId == "Conversation_NextRooms_EndChat") continue;
                // The null-conditional chain gives null when there are no replacements or none
                // match, because FirstOrDefault on the tuple list then returns a tuple with a null
                // Item2.
                var loadRepKey = mallEvent.Replacements?.FirstOrDefault(replacement =>
                    replacement.Item1 == dialogueId).Item2?.ToList();
                var dialogueText = await dialogue.GetLocalizedDialogueText(i, loadRepKey);
                chatLogText += dialogueText + "\n";
            }
            
            // Expands the <imp> tag into green, uppercase and bold, and turns the yellow NextRooms
            // speaker label green. The singular "[NextRoom]" form is normalized to "[NextRooms]".
            // Two in-game colors are mapped to plain blue and red.
            chatLogText = chatLogText.Replace("<imp>", "<color=#00A600><uppercase><b>");
            chatLogText = chatLogText.Replace("<color=#EED600>[NextRooms]:</color>", "<color=#00A600>[NextRooms]:</color>");
            chatLogText = chatLogText.Replace("<color=#EED600>[NextRoom]:</color>", "<color=#00A600>[NextRooms]:</color>");
            chatLogText = chatLogText.Replace("</imp>", "</b></uppercase></color>");
            chatLogText = chatLogText.Replace("<color=#B9BFFB>", "<color=#0000FF>");
            chatLogText = chatLogText.Replace("<color=#ED636A>", "<color=#FF0000>");
            
            // Get Roomie Folder
            var roomieLocKey = OSStringConstants.NextRooms.RoomieNameLocKeys[mallEvent.Roomie];
            var roomieFolderName = await LocalizationUtils.GetLocalizedNextRoomsString(roomieLocKey);
            // Check if Folder already exist
            var folderAlreadyExist = await FileIO.FileExists("chatlogs/" + roomieFolderName + ".folder", DEUser.NotSet);
            // Create if it doesn't
            if (!folderAlreadyExist)
            {
                var roomieFolder = new DEFolder(roomieFolderName, roomieLocKey);
                var file = new DEFile()
                {
                    filename = roomieFolderName,
                    fileNameLocKey = roomieLocKey,
                    type = DEFileType.folder,
                    parentDirectoryID = "chatlogs",
                    data = roomieFolder,
                    author = "DesktopExplorer",
                    playerCreated = false,
                    createdDate = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString(),
                };
                await FileIO.WriteFileOnDirectoryByIDAsync("chatlogs", file, DEOSFileOperationType.FileWritten, -1,
                    DEUser.NotSet, false);
            }


            // Write and save notepage
            var fileDateTime = LocalizationUtils.GetLocalizedRoomieDate(mallEvent.NextRoomsDialogue.roomieConversationDate);
            // The file is named after the localized conversation date and the roomie folder name,
            // for example "<date>_<roomie name>", and it is written into that roomie's folder.
            var npgFile = new DEFile
            {
                filename = fileDateTime + "_" + roomieFolderName,
                type = DEFileType.npg,
                data = new DENotepage
                {
                    text = chatLogText
                },
                parentDirectoryID = roomieFolderName,
                author = "DesktopExplorer",
                playerCreated = false,
                createdDate = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString(),
            };
            await FileIO.WriteFileOnDirectoryByIDAsync(roomieFolderName, npgFile, DEOSFileOperationType.FileWritten, -1,
                DEUser.NotSet, true);
        }


        /// <summary>
        /// Fire and forget, so the ReceiveMessage branch returns without waiting for the navigation
        /// refresh.
        /// </summary>
        private void OnConversationUnlocked(DEMallEvent mallEvent)
        {
            // Fire and forget async method
            OnConversationUnlockedAsync(mallEvent).Forget();
        }
        /// <summary>
        /// Closes and rebuilds the navigation buttons, refreshes them and redraws the badges. It
        /// then freezes the player and sends a one-line "unlocked" conversation whose only option
        /// is OK. Unlike OnRoomieUnlocked, it has no DERoomie.Max check and no extra yield, and it
        /// forwards the event's end callback and roomie.
        /// </summary>
        private async UniTask OnConversationUnlockedAsync(DEMallEvent mallEvent)
        {
            // Close any opened navigation buttons
            DismissAllNavigationButtons();
            SetupNavigationButtons();

            // Redo the navigation buttons
            await RefreshNavigationButtons();
            // Redo the conversations
            RenderConversationUI();

            // Start a new conversation notifying that a roomie was unlocked.
            // This will stop movement, however this is a notification, BUT, in order for the interaction to display this is required:
            playerInteractionController.DeactivateCheckForInteractions();
            playerMovementController.DisablePlayerManualMovement();

            const string dialogueLocKey = RoomieUnlockedLocKey;
            // The option string "Generic_Ok_Option" is matched against the dialogueId of the
            // binding key below. That match is how RenderConversation finds the action for the
            // button.
            var getRoomieLinkDialogue = new DENextRoomsDialogue
            {
                dialogueId = dialogueLocKey,
                dialogueLocKeys = new[] { dialogueLocKey },
                options = new[] { "Generic_Ok_Option" },
            };

            var stopInteractingDialogue = new DENextRoomsDialogue
            {
                dialogueId = "Generic_Ok_Option",
                dialogueLocKeys = new[] { "Generic_Ok_Option" },
                actionBinding = "Generic_Ok_Option"
            };
            var dialogueBindingToAction = new Dictionary<DENextRoomsDialogue, Action>
            {
                {
                    stopInteractingDialogue, () =>
                    {
                        DismissInteractionUI();
                        playerInteractionController.ActivateCheckForInteractions();
                        playerMovementController.EnablePlayerManualMovement();
                    }
                }
            };

            // Passes the roomie as the format argument for the unlocked message's loc key.
            var replacements = new List<(string, IList<object>)>
            {
                (dialogueLocKey, new object[] { mallEvent.Roomie })
            };
            DEMallEvent.Sender.SendConversationEvent(getRoomieLinkDialogue, dialogueBindingToAction, replacements,
                mallEvent.MallConversationEndCallback, false, "", mallEvent.Roomie);
        }

        /// <summary>
        /// Same notification flow as OnConversationUnlockedAsync, plus a sound, for roomies added
        /// through codes or events. It returns before touching any UI when the roomie is
        /// DERoomie.Max.
        /// </summary>
        private async UniTask OnRoomieUnlocked(DEMallEvent mallEvent)
        {
            const string dialogueLocKey = RoomieUnlockedLocKey;
            if (mallEvent.Roomie == DERoomie.Max)
                return;

            // Close any opened navigation buttons
            DismissAllNavigationButtons();
            SetupNavigationButtons();
            
            // Redo the navigation buttons
            await RefreshNavigationButtons();
            // For some reason this needs to yield for the Navigation button to be updated in the next line
            await UniTask.Yield();
            // Redo the conversations
            RenderConversationUI();

            // Start a new conversation notifying that a roomie was unlocked.
            // This will stop movement, however this is a notification, BUT, in order for the interaction to display this is required:
            playerInteractionController.DeactivateCheckForInteractions();
            playerMovementController.DisablePlayerManualMovement();
            var getRoomieLinkDialogue = new DENextRoomsDialogue
            {
                dialogueId = dialogueLocKey,
                dialogueLocKeys = new[] { dialogueLocKey },
                options = new[] { "Generic_Ok_Option" },
            };

            var stopInteractingDialogue = new DENextRoomsDialogue
            {
                dialogueId = "Generic_Ok_Option",
                dialogueLocKeys = new[] { "Generic_Ok_Option" },
                actionBinding = "Generic_Ok_Option"
            };
            var dialogueBindingToAction = new Dictionary<DENextRoomsDialogue, Action>
            {
                {
                    stopInteractingDialogue, () =>
                    {
                        DismissInteractionUI();
                        playerInteractionController.ActivateCheckForInteractions();
                        playerMovementController.EnablePlayerManualMovement();
                    }
                }
            };

            var replacements = new List<(string, IList<object>)>
            {
                (dialogueLocKey, new object[] { mallEvent.Roomie })
            };
            AudioController.PlayOneShot(FMODEvents.Instance.nr_roomieAdded);
            DEMallEvent.Sender.SendConversationEvent(getRoomieLinkDialogue, dialogueBindingToAction, replacements);
        }

        /// <summary>
        /// Plays ExitLevel, closes any conversation, waits for the given delay in seconds, runs the
        /// supplied function while the screen is covered, then plays StartLevel.
        /// </summary>
        public async UniTask TriggerTransitionAnimation(Func<UniTask> functionToWaitFor, float delay = 0)
        {
            sceneTransition.SetActive(true);
            await sceneTransitionAnimator.TriggerAndWaitForAnimation("ExitLevel");
            DismissInteractionUI();
            await UniTask.Delay(TimeSpan.FromSeconds(delay));
            await functionToWaitFor();
            await sceneTransitionAnimator.TriggerAndWaitForAnimation("StartLevel");
        }

        public DENextRoomSection GetCurrentNextRoomSection()
        {
            // Returns None when no scene controller has been found yet.
            if (!NextRoomsSceneController) return DENextRoomSection.None;
            return NextRoomsSceneController.GetNextRoomSection();
        }

        /// <summary>
        /// The base music focus handling is skipped while an interactable's override track plays,
        /// or when the current interactable's name is in the override set. The escape and advance
        /// handlers are attached only on the change from unfocused to focused. Movement comes back
        /// only when no bind is running, setup has finished, no conversation is open,
        /// ReEnableMovement is set, the scene has finished loading and no cutscene plays.
        /// </summary>
        public override void DidSetInFocus()
        {
            // The current interactable is cast explicitly, so it must be a NextRoomsInteractable.
            // Without a bound interaction controller this is null and no override check applies.
            var currentInteractable = playerInteractionController 
                ? (NextRoomsInteractable) playerInteractionController.GetCurrentInteractable() 
                : null;
            var doesCurrentInteractableHaveTrackOverride = currentInteractable && interactableTrackOverrideSet.Contains(currentInteractable.name);
            if (!isPlayingInteractableOverrideTrack && !doesCurrentInteractableHaveTrackOverride)
            {
                base.DidSetInFocus();
            }
            
            if (!isFocused)
            {
                mallControls.Mall.Escape.performed += EscapeConversation;
                mallControls.Mall.AdvanceConversation.performed += ChoseConversationOption;
            }

            isFocused = true;
            RefocusDialogueInput();
            if (!isBindingNewScene &&
                hasFinishSettingScene && !HasActiveConversation && ReEnableMovement && HasFinishLoadedScene &&
                (NextRoomsCutsceneController == null || !NextRoomsCutsceneController.IsCutscenePlaying()))
            {
                SetNextRoomsInputsState(true);
                EnableNextRoomPlayerControls();
            }
        }

        /// <summary>
        /// Detaches the escape and advance handlers only if they were attached. It disables world
        /// input and movement, and closes any open navigation dropdowns.
        /// </summary>
        public override void DidRemoveFromFocus()
        {
            base.DidRemoveFromFocus();
            if (isFocused)//Check if it was previously focused to avoid problems
            {
                mallControls.Mall.Escape.performed -= EscapeConversation;
                mallControls.Mall.AdvanceConversation.performed -= ChoseConversationOption;
            }

            isFocused = false;

            SetNextRoomsInputsState(false); // In case third parties are turned on. E.g. Cutscene's OnFinished.
            playerMovementController?.DisablePlayerManualMovement();
            DismissAllNavigationButtons();
        }
        
        /// <summary>
        /// Should only be called after a load or unload operation is called if the operation was cancelled.
        /// </summary>
        private void CleanUpAfterCancelledLoad()
        {
            loadingScreenController.gameObject.SetActive(false);
            sceneTransition.SetActive(false);
            SetNavigationButtonVisibility(false);
            DisableNextRoomPlayerControls();
        }

        #region Conversation Related

        private void TriggerStartConversation(DENextRoomsDialogue dialogue,
            Dictionary<DENextRoomsDialogue, Action> dialogueBindings, List<(string, IList<object>)> conversationReplacements,
            bool mallEventIsNotification)
        {
            currentDialogue = dialogue;
            isCurrentDialogueNotification = false;
            currentDialogueBindings = dialogueBindings ?? new Dictionary<DENextRoomsDialogue, Action>();
            currentDialogueReplacements = conversationReplacements ?? new List<(string, IList<object>)>();
            currentConversationIndex = 0;
            pressToInteract.gameObject.SetActive(false);
            // Disable Player and navigation inputs until the conversation ends
            SetNextRoomsInputsState(false);
            SetNavigationButtonVisibility(false);
            SetConversationInputState(true);
            playerInteractionController?.DeactivateCheckForInteractions();
            FlushAllInteractionUIContent();
            RenderConversation(0);
        }

        /// <summary>
        /// Escape does something only when the current line has a leave or back option. It runs
        /// that option's action and plays the leave sound.
        /// </summary>
        private void EscapeConversation(InputAction.CallbackContext obj)
        {
            if (cachedLeaveAction != null)
            {
                cachedLeaveAction.Invoke();
                AudioController.PlayOneShot(FMODEvents.Instance.nr_conversationLeaveButtonClick);
            }
        }

        /// <summary>
        /// Presses the resolved button as if clicked. The cached button is cleared first so the
        /// pressed button doesn't remain the default for whatever is drawn next.
        /// </summary>
        private void ChoseConversationOption(InputAction.CallbackContext obj)
        {
            var interactButton = ResolveInteractButton();
            if (!interactButton)
                return;
            lastSelectedInteractButton = null;
            interactButton.OnPointerDown();
        }

        /// <summary>
        /// A button selected through the EventSystem is used only while it is in the Default state,
        /// which excludes leave buttons. Otherwise the cached button is used, and it may be null.
        /// </summary>
        private NextRoomsUIButtonController ResolveInteractButton()
        {
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject)
            {
                var selected = EventSystem.current.currentSelectedGameObject.GetComponent<NextRoomsUIButtonController>();
                if (selected && selected.ButtonState == NextRoomsUIBUttonState.Default)
                    return selected;
            }

            return lastSelectedInteractButton;
        }

        /// <summary>
        /// Clears both the Talk and Listen animations on whichever animators the dialogue has,
        /// before the next line chooses who speaks.
        /// </summary>
        private void ResetRoomieConversationAnimations()
        {
            if (currentDialogue == null) return;
            if (currentDialogue.playerCharacterAnimatorController)
            {
                currentDialogue.playerCharacterAnimatorController.SetBoolAnimation(
                    DENextRoomsPlayerAnimation.Talk, false);
                currentDialogue.playerCharacterAnimatorController.SetBoolAnimation(
                    DENextRoomsPlayerAnimation.Listen, false);
            }

            if (currentDialogue.roomieCharacterAnimatorController)
            {
                currentDialogue.roomieCharacterAnimatorController.SetBoolAnimation(
                    DENextRoomsPlayerAnimation.Talk, false);
                currentDialogue.roomieCharacterAnimatorController.SetBoolAnimation(
                    DENextRoomsPlayerAnimation.Listen, false);
            }
        }

        /// <summary>
        /// Steps to the next line. When the index passes the end, for example index 3 with 3 loc
        /// keys, the conversation ends. A persistent roomie dialogue sends FinishConversation,
        /// which leads to the chat log write; a non-persistent roomie dialogue re-enables the
        /// player; then the UI is dismissed.
        /// </summary>
        private void AdvanceConversation()
        {
            currentConversationIndex++;
            ResetRoomieConversationAnimations();
            if (currentConversationIndex >= currentDialogue.dialogueLocKeys.Length)
            {
                if (currentDialogue.roomie != DERoomie.None)
                {
                    if (currentDialogue.isPersistant)
                    {
                        DEMallEvent.Sender.FinishConversation(currentDialogue.roomie,
                            currentDialogue, currentDialogueBindings, currentDialogueReplacements);
                    }
                    else
                    {
                        EnableNextRoomPlayerControls();
                    }
                }

                DismissInteractionUI();
                return;
            }

            FlushAllInteractionUIContent();
            RenderConversation(currentConversationIndex);
        }

        /// <summary>
        /// Controls the MallPlayer map, which is the movement input in the 3D world.
        /// </summary>
        private void SetNextRoomsInputsState(bool enableMallControls)
        {
            if (enableMallControls) mallControls.MallPlayer.Enable();
            else mallControls.MallPlayer.Disable();
        }

        /// <summary>
        /// Controls the Mall map, which carries the conversation escape and advance actions.
        /// </summary>
        private void SetConversationInputState(bool enableConversationControls)
        {
            if (enableConversationControls) mallControls.Mall.Enable();
            else mallControls.Mall.Disable();
        }

        public void EnableInteractionUI()
        {
            pressToInteract.gameObject.SetActive(true);
        }

        public void DisableInteractionUI()
        {
            pressToInteract.gameObject.SetActive(false);
        }

        /// <summary>
        /// Renders the dialogue stored in currentDialogue at the given index.
        /// </summary>
        private async void RenderConversation(int dialogueIndex = 0)
        {
            var generation = ++renderConversationGeneration;
            var loadRepKey = GetReplacementsForLocKey(currentDialogue.dialogueLocKeys[dialogueIndex]);
            var dialogueText = await currentDialogue.GetLocalizedDialogueText(dialogueIndex, loadRepKey);
            if (generation != renderConversationGeneration) return; 
            if (currentDialogue.roomie == DERoomie.None)
            {
                var conversationColorHex = ColorUtility.ToHtmlStringRGB(conversationColorCoding);
                dialogueText = $"<color=#{conversationColorHex}>{dialogueText}</color>";
            }

            // With 4 options, the container becomes 158 and the options row 74. With 3 or fewer,
            // they are 122 and 36. The notification layout overrides the container and label
            // heights.
            var containerHeight = isCurrentDialogueNotification
                ? NotificationContainerHeight
                : currentDialogue.options is { Length: > 3 }
                    ? DoubleRowContainerHeight
                    : SingleRowContainerHeight;
            var labelHeight = isCurrentDialogueNotification
                ? NotificationLabelHeight
                : currentDialogue.options is { Length: > 3 }
                    ? DoubleRowLabelHeight
                    : SingleRowLabelHeight;
            var optionHeight = currentDialogue.options is { Length: > 3 }
                ? DoubleRowOptionsHeight
                : SingleRowOptionsHeight;
            var interactionLabelController = interactionLabelRef.GetComponent<NextRoomsUILabelController>();
            // The container takes its width from the label rect; only the heights change per line.
            conversationContainerUIRect.sizeDelta = new Vector2(conversationLabelUIRect.sizeDelta.x, containerHeight);
            conversationLabelUIRect.sizeDelta = new Vector2(conversationLabelUIRect.sizeDelta.x, labelHeight);
            conversationOptionsUIRect.sizeDelta = new Vector2(conversationOptionsUIRect.sizeDelta.x, optionHeight);
            interactionLabelController.SetupNextRoomsLabel(dialogueText, labelHeight);
            conversationUIContent.SetActive(true);
            conversationOptionsContent.SetActive(true);
            optionsSeparator.SetActive(true);
            conversationContentSeparator.SetActive(true);
            interactionLabelRef.SetActive(true);
            conversationUI.SetActive(true);
            // Overrides the line above, so notifications show no separator above the options.
            optionsSeparator.SetActive(!isCurrentDialogueNotification);
            // The navigation container is hidden for the whole conversation, and
            // DismissInteractionUI shows it again.
            navigationContainer.SetActive(false);

            // Determines if it is a Roomie conversation phase to play character animations
            if (currentDialogue.dialogueLocKeys.Length - 1 >= dialogueIndex && currentDialogue.roomie != DERoomie.None)
            {
                var advanceDialogue = new DENextRoomsDialogue
                {
                    dialogueId = "Generic_Next_Option",
                    dialogueLocKeys = new[] { "Generic_Next_Option" },
                    actionBinding = "Generic_Next_Option"
                };
                var useDefaultName = await LocalizationUtils.GetLocalizedNextRoomsString(
                    OSStringConstants.NextRooms.RoomieNameLocKeys[currentDialogue.roomie]);
                if (generation != renderConversationGeneration) return;
                if (dialogueText.Contains(useDefaultName) && 
                    !dialogueText.Contains("<color=#EED600>[NextRooms]:</color>") && 
                    !dialogueText.Contains("<color=#EED600>[NextRoom]:</color>"))
                {
                    currentDialogue.playerCharacterAnimatorController.SetBoolAnimation(
                        DENextRoomsPlayerAnimation.Listen, true);
                    currentDialogue.roomieCharacterAnimatorController.SetBoolAnimation(
                        DENextRoomsPlayerAnimation.Talk, true);
                    // The beep count is the number of space-separated words. For example, "hi
                    // there friend" gives 3, and the SFX loop plays 4 beeps.
                    PlayRoomieConversationSpeakingSfx(roomieSpeakingEvent, dialogueText.Split(" ").Length).Forget();
                }
                else if (dialogueText.ToUpper().Contains("THE_MAX"))
                {
                    currentDialogue.playerCharacterAnimatorController.SetBoolAnimation(
                        DENextRoomsPlayerAnimation.Talk, true);
                    currentDialogue.roomieCharacterAnimatorController.SetBoolAnimation(
                        DENextRoomsPlayerAnimation.Listen, true);
                    PlayRoomieConversationSpeakingSfx(wiwiSpeakingEvent, dialogueText.Split(" ").Length).Forget();
                }

                // Find the "Generic_Next_Option" ONLY if it is not already present
                var dialogue = currentDialogueBindings.Keys.FirstOrDefault(dialogueOptionKey =>
                    dialogueOptionKey.dialogueId == advanceDialogue.dialogueId);
                if (dialogue == null)
                {
                    currentDialogueBindings.Add(advanceDialogue,
                        AdvanceConversation);
                    currentDialogue.options = new List<string>()
                    {
                        "Generic_Next_Option",
                    }.ToArray();
                }
            }

            // Cleared on every render, so escape and advance never act on a button from a previous
            // line.
            cachedLeaveAction = null;
            lastSelectedInteractButton = null;
            var optionButtons = new List<NextRoomsUIButtonController>();
            // With more than 3 options the list is rotated before layout, so the button order
            // differs from the dialogue's option order.
            var shuffledOptions = ShuffleDialogueOptions(currentDialogue.options);
            for (var optionIndex = 0; optionIndex < shuffledOptions.Count; optionIndex++)
            {
                var dialogueOption = shuffledOptions[optionIndex];
                // Look for the Dialogue action from the pre-generated currentDialogueBindings 
                var optionDialogue = currentDialogueBindings.Keys.FirstOrDefault(dialogueOptionKey =>
                    dialogueOptionKey.dialogueId == dialogueOption);

                // Add divisions if only two options
                if (currentDialogue.options.Length == 2 && optionIndex == 1)
                {
                    _ = Instantiate(interactionDividerPrefab, conversationOptionsContent.transform);
                }
                // Add divisions if only one option and it is a leave or back option
                else if (currentDialogue.options.Length == 1 && optionIndex == 0 && optionDialogue != null)
                {
                    var replacementDialogueId = optionDialogue.dialogueLocKeys.First();
                    if (replacementDialogueId == "Generic_Leave_Option"
                        || replacementDialogueId == "Generic_Back_Option")
                    {
                        _ = Instantiate(interactionDividerPrefab, conversationOptionsContent.transform);
                        _ = Instantiate(interactionDividerPrefab, conversationOptionsContent.transform);
                    }
                }

                if (optionDialogue != null)
                {
                    var interactionButton = Instantiate(interactionButtonPrefab, conversationOptionsContent.transform);
                    var currentButtonController = interactionButton.GetComponent<NextRoomsUIButtonController>();
                    optionButtons.Add(currentButtonController);
                    var firstKey = optionDialogue.dialogueLocKeys.First();
                    var isLeaveDialogue = firstKey == "Generic_Leave_Option" || firstKey == "Generic_Back_Option";
                    var loadReplacementKeys = GetReplacementsForLocKey(firstKey);
                    // Each label is awaited in turn, so buttons appear one after another, and the
                    // generation check can stop the loop partway through.
                    var dialogueOptionLabel = await optionDialogue.GetLocalizedDialogueText(0, loadReplacementKeys);
                    if (generation != renderConversationGeneration) return;
                    const int maxSingleRowOptions = 3;
                    var isDoubleRow = currentDialogue.options.Length > maxSingleRowOptions;
                    var dialogueOptionAction = currentDialogueBindings[optionDialogue];
                    // The final argument is true for index 3 in the double-row layout and for
                    // index 0 otherwise. Index 3 is the first button of the top row built by
                    // SetupOptionsButtonNavigation.
                    currentButtonController.SetupNextRoomsButton(
                        isLeaveDialogue
                            ? NextRoomsUIBUttonState.Leave
                            : NextRoomsUIBUttonState.Default,
                        dialogueOptionLabel,
                        () =>
                        {
                            FlushAllInteractionUIContent();
                            dialogueOptionAction();
                        },
                        isDoubleRow ? optionIndex == 3 : optionIndex == 0);
                    // Cache the leave action just in case ESCAPE is pressed without selecting to leave
                    if (isLeaveDialogue)
                    {
                        cachedLeaveAction = () =>
                        {
                            FlushAllInteractionUIContent();
                            dialogueOptionAction();
                        };
                    }
                }
                else
                {
                    Debug.LogWarning("No action found for dialogue option: " + dialogueOption);
                }
            }

            // Only apply defaults if the move thumb didn't already set the selection this render
            if (!lastSelectedInteractButton)
            {
                // Defaults the advance target to the first Default-state button, so a leave button
                // is never picked unless something else selected it.
                lastSelectedInteractButton = optionButtons.FirstOrDefault(button =>
                    button.ButtonState == NextRoomsUIBUttonState.Default);
            }
            lastSelectedInteractButton?.SetInteractIndicatorVisible(true);
            SetupOptionsButtonNavigation(optionButtons);
        }

        private int renderConversationGeneration;

        [SerializeField] private EventReference wiwiSpeakingEvent;
        [SerializeField] private EventReference roomieSpeakingEvent;
        private const float SpeakingSfxStartDelaySeconds = 0.2f;
        private const float SpeakingSfxBeepIntervalSeconds = 0.1f;
        private CancellationTokenSource speakingSfxCancellationSource;
        /// <summary>
        /// Cancels any beeps still running and links a new token to this object's destruction. It
        /// then waits 0.2 s and plays numberOfBeeps + 1 beeps, one every 0.1 s. For example, 3
        /// words give 4 beeps, finishing about 0.6 s after the start. A newer call or destruction
        /// ends the loop quietly.
        /// </summary>
        private async UniTask PlayRoomieConversationSpeakingSfx(EventReference speakingSFX, int numberOfBeeps)
        {
            speakingSfxCancellationSource?.Cancel();
            speakingSfxCancellationSource?.Dispose();
            speakingSfxCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            var cancellationToken = speakingSfxCancellationSource.Token;
            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(SpeakingSfxStartDelaySeconds), cancellationToken: cancellationToken);
                for (var i = 0; i <= numberOfBeeps; i++)
                {
                    AudioController.PlayInterruptableEvent(speakingSFX);
                    await UniTask.Delay(TimeSpan.FromSeconds(SpeakingSfxBeepIntervalSeconds), cancellationToken: cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Conversation ended while SFX was still playing; stop the remaining beeps.
            }
        }

        /// <summary>
        /// Up to 3 options are copied in order. Larger sets are passed to ShiftArray with -(n - 3),
        /// for example -2 for 5 options.
        /// </summary>
        private List<string> ShuffleDialogueOptions(string[] currentDialogueOptions)
        {
            return currentDialogueOptions.Length <= 3
                ? currentDialogueOptions.ToList()
                : currentDialogueOptions
                    .ShiftArray((currentDialogueOptions.Length - 3) * -1).ToList();
        }

        /// <summary>
        /// One button gets no navigation. Two or three get a left and right chain. More than three
        /// form two rows: indices 0 to 2 and indices 3 upward. Up from column c goes to index 3 + c
        /// when that index exists, and down from column c goes to index c. For example, with 5
        /// buttons, index 1 goes up to 4, index 2 has no up, and index 4 goes down to 1.
        /// </summary>
        private void SetupOptionsButtonNavigation(List<NextRoomsUIButtonController> buttons)
        {
            if (buttons == null || buttons.Count == 0) return;

            var btns = new List<Button>();
            foreach (var interactButton in buttons)
            {
                var button = interactButton.GetComponent<Button>();
                // Buttons without a Button component are left out, so navigation indices refer to
                // the filtered list.
                if (button != null)
                {
                    btns.Add(button);
                }
            }

            if (btns.Count == 0) return;

            if (btns.Count == 1)
            {
                var nav = new Navigation { mode = Navigation.Mode.None };
                btns[0].navigation = nav;
                return;
            }

            if (btns.Count <= 3)
            {
                for (var i = 0; i < btns.Count; i++)
                {
                    var nav = new Navigation { mode = Navigation.Mode.Explicit };
                    if (i > 0) nav.selectOnLeft = btns[i - 1];
                    if (i < btns.Count - 1) nav.selectOnRight = btns[i + 1];
                    btns[i].navigation = nav;
                }
                return;
            }

            // Two rows: indices 0-2 (bottom), 3 and above (top).
            var bottomRowCount = 3;
            var topRowCount = btns.Count - 3;

            for (var i = 0; i < btns.Count; i++)
            {
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                var isBottomRow = i < 3;
                var colInRow = isBottomRow ? i : i - 3;

                if (isBottomRow)
                {
                    if (colInRow > 0) nav.selectOnLeft = btns[i - 1];
                    if (colInRow < bottomRowCount - 1) nav.selectOnRight = btns[i + 1];
                    var upIndex = 3 + colInRow;
                    if (upIndex < btns.Count) nav.selectOnUp = btns[upIndex];
                }
                else
                {
                    if (colInRow > 0) nav.selectOnLeft = btns[i - 1];
                    if (colInRow < topRowCount - 1) nav.selectOnRight = btns[i + 1];
                    var downIndex = colInRow;
                    nav.selectOnDown = btns[downIndex];
                }

                btns[i].navigation = nav;
            }
        }

        /// <summary>
        /// Returns the argument list of the first replacement whose key equals the loc key. It
        /// returns null when there are no replacements or none match.
        /// </summary>
        private List<object> GetReplacementsForLocKey(string dialogueId)
        {
            var loadRepKey = currentDialogueReplacements?.FirstOrDefault(replacement =>
                replacement.Item1 == dialogueId).Item2?.ToList();
            return loadRepKey;
        }

        #region Getters

        public Image GetWhiteBackgroundImage() => whiteBackground;
        #endregion
        
        /// <summary>
        /// Ends a conversation. World input comes back, the conversation map is turned off, the
        /// navigation buttons and container are shown and the conversation state is cleared. The
        /// end callback fires only on the first dismissal after each StartConversation event.
        /// </summary>
        public void DismissInteractionUI()
        {
            SetNextRoomsInputsState(true);
            SetConversationInputState(false);
            pressToInteract.gameObject.SetActive(false);
            SetNavigationButtonVisibility(true);
            conversationUI.SetActive(false);
            navigationContainer.SetActive(true);
            FlushAllInteractionUIContent();
            #region Clear Conversation Data

            currentDialogue = null;
            isCurrentDialogueNotification = false;
            currentDialogueBindings = new Dictionary<DENextRoomsDialogue, Action>();
            currentDialogueReplacements = new List<(string, IList<object>)>();
            currentConversationIndex = 0;
            if (!hasCalledConversationEndCallback)
            {
                hasCalledConversationEndCallback = true;
                conversationEndCallback?.Invoke();
            }
            #endregion
        }

        /// <summary>
        /// Empties the conversation UI. Unity's Destroy takes effect at the end of the frame, so
        /// each child is deactivated first to leave the layout at once. The layout group is
        /// disabled around the loop and re-enabled afterwards.
        /// </summary>
        private void FlushAllInteractionUIContent()
        {
            conversationUIContent.SetActive(false);
            conversationOptionsContent.SetActive(false);
            optionsSeparator.SetActive(false);
            conversationContentSeparator.SetActive(false);
            conversationUIContentLayoutGroup.enabled = false;
            interactionLabelRef.SetActive(false);
            interactionLabelRef.GetComponent<NextRoomsUILabelController>().ClearLabel();
            foreach (Transform interactionOptionChild in conversationOptionsContent.transform)
            {
                interactionOptionChild.gameObject.SetActive(false);
                Destroy(interactionOptionChild.gameObject);
            }

            conversationUIContentLayoutGroup.enabled = true;
        }

        #endregion

        #region Dev Tools

        [SerializeField] private GameObject DebugPanel;
        [SerializeField] private bool EnableDebugPanel;

        [SerializeField] private Button MovementTypeStandard;
        [SerializeField] private Button MovementTypeTank;

        [SerializeField] private Button MovementDirectionCamera;
        [SerializeField] private Button MovementDirectionCardinalDirection;

        [SerializeField] private Button InputChangeOnZoneSwitch;
        [SerializeField] private Button InputChangeOnNewInput;

        [SerializeField] private Button InputKillOnZoneSwitch;

        [SerializeField] private Slider movementSpeedSlider;
        [SerializeField] private Slider tankRotationSpeedSlider;
        [SerializeField] private Slider standardRotationSpeedSlider;

        [SerializeField] private TMP_Text movementSpeedText;
        [SerializeField] private TMP_Text tankRotationSpeedText;
        [SerializeField] private TMP_Text standardRotationSpeedText;

        [SerializeField] private TMP_Text movementX;
        [SerializeField] private TMP_Text movementZ;

        /// <summary>
        /// Toggles the debug panel and copies the player controller's current settings into its
        /// buttons, sliders and labels.
        /// </summary>
        public void ToggleDebugUI()
        {
            EnableDebugPanel = !EnableDebugPanel;
            DebugPanel.SetActive(EnableDebugPanel);
            // Each setter below writes the value into the player controller. It colors the chosen
            // option's button cyan and the other white.
            SetPlayerMovementType(playerKeyMovementController.isTankControls);
            SetPlayerMovementDirection(playerKeyMovementController.shouldRoundMovementDirection);
            SetWhenToChangeInputWhenSwitchingZones(playerKeyMovementController.changeCameraMovementUntilInputChanges);
            if (playerKeyMovementController.killInputOnZoneChange)
                KillInputOnZoneChange();

            tankRotationSpeedText.text = playerKeyMovementController.tankControlsRotationSpeed.ToString();
            tankRotationSpeedSlider.value = playerKeyMovementController.tankControlsRotationSpeed;
            standardRotationSpeedText.text = playerKeyMovementController.standardControlsRotationSpeed.ToString();
            standardRotationSpeedSlider.value = playerKeyMovementController.standardControlsRotationSpeed;
            movementSpeedText.text = playerKeyMovementController.movementSpeed.ToString();
            movementSpeedSlider.value = playerKeyMovementController.movementSpeed;
        }

        public void SetPlayerMovementType(bool movType)
        {
            playerKeyMovementController.isTankControls = movType;
            MovementTypeStandard.image.color = !movType ? Color.cyan : Color.white;
            MovementTypeTank.image.color = movType ? Color.cyan : Color.white;
        }

        public void SetPlayerMovementDirection(bool isSnappedDirection)
        {
            playerKeyMovementController.shouldRoundMovementDirection = isSnappedDirection;
            MovementDirectionCamera.image.color = !isSnappedDirection ? Color.cyan : Color.white;
            MovementDirectionCardinalDirection.image.color = isSnappedDirection ? Color.cyan : Color.white;
        }

        public void SetWhenToChangeInputWhenSwitchingZones(bool changeOnNewInput)
        {
            playerKeyMovementController.changeCameraMovementUntilInputChanges = changeOnNewInput;
            InputChangeOnZoneSwitch.image.color = !changeOnNewInput ? Color.cyan : Color.white;
            InputChangeOnNewInput.image.color = changeOnNewInput ? Color.cyan : Color.white;
        }

        /// <summary>
        /// Flips the kill-input setting; the button turns cyan when the new value is true.
        /// </summary>
        public void KillInputOnZoneChange()
        {
            var toggleKillValue = playerKeyMovementController.killInputOnZoneChange;
            InputKillOnZoneSwitch.image.color = !toggleKillValue ? Color.cyan : Color.white;
            playerKeyMovementController.killInputOnZoneChange = !toggleKillValue;
        }

        private void OnTankRotationChanged(float value)
        {
            tankRotationSpeedText.text = value.ToString();
            playerKeyMovementController.tankControlsRotationSpeed = value;
        }

        private void OnStandardRotationChanged(float value)
        {
            standardRotationSpeedText.text = value.ToString();
            playerKeyMovementController.standardControlsRotationSpeed = value;
        }

        private void OnMovementSpeedChanged(float value)
        {
            movementSpeedText.text = value.ToString();
            playerKeyMovementController.movementSpeed = value;
        }

        /// <summary>
        /// Invariant culture keeps a '.' decimal separator whatever the system locale.
        /// </summary>
        public void UpdateDebugMovementX(float x)
        {
            movementX.text = x.ToString(CultureInfo.InvariantCulture);
        }

        public void UpdateDebugMovementZ(float z)
        {
            movementZ.text = z.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Roomie Code Unlock Flow

        /// <summary>
        /// A code not in roomieCodes is ignored without feedback. A new roomie is stored, the
        /// current interactable is minimized and an unlock event is sent, which OnRoomieUnlocked
        /// then handles. A roomie already unlocked gets a duplicate warning instead.
        /// </summary>
        public void DidSubmitValidInput(string input)
        {
            if (roomieCodes.TryGetValue(input, out var roomie))
            {
                var availableRoomies = NextRoomsPersistenceRepository.Instance.GetAvailableRoomies();
                if (!availableRoomies.Contains(roomie))
                {
                    Debug.Log($"Adding roomie: {roomie}");
                    NextRoomsPersistenceRepository.Instance.AddAvailableRoomie(roomie);
                    playerInteractionController.GetCurrentInteractable()?.OnNextRoomsMinimized();
                    DEMallEvent.Sender.SendNextRoomUnlockRoomieEvent(roomie);
                    return;
                }

                Debug.Log($"Valid roomie code but {roomie} is already unlocked");
                DENotificationEvent.Sender.SendWarning("IncorrectCredentialsTitle", "OS_NextRooms_DuplicatedRoomie");
            }
        }

        #endregion
        #region Track Change Related
        /// <summary>
        /// When the background track resumes while a paused-for one-shot is still valid, the
        /// one-shot is stopped and the override flag cleared. All other track events are ignored.
        /// </summary>
        public void ReceiveMessage(DETrackChangeEvent deEvent)
        {
            if (deEvent.EventType == DEMusicEventType.ResumedTrack && tempInteractableOneshot.isValid())
            {
                AudioController.Instance.StopOneShotEvent(tempInteractableOneshot);
                isPlayingInteractableOverrideTrack = false;
            }
        }
        #endregion
    }
}
