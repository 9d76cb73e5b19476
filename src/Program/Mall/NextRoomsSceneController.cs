/*
 * Places the player when a Next Rooms section loads, records what the player has seen, and then
 * decides which first-time message, cutscene or roomie conversation to start.
 * ActivateNextRoomSection runs first. It turns player input off, logs first visits, moves the
 * player to a spawn point, saves navigation data and reports that loading has finished.
 * CheckNextRoomSceneInteractions then picks at most one follow-up per section. Control returns to
 * the player through EnterRoom, an OK dialogue action, a cutscene-end event or the fallback in
 * HandleNextRoomsConversations. Cutscene start and end events come in through ReceiveMessage,
 * which marks each finished cutscene as seen so it does not replay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Models;
using Models.NextRooms;
using Program.NextRooms;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Cutscene;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;
using Program.NextRooms.Utils;
using Progress.Actions.NextRooms;
using Progress;
using Progress.Actions;
using Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using OS;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Utils;

namespace Program.Mall {
    /// <summary>
    /// Controls the Mall scene behavior. Handles interactions to transition into other areas of the Mall scene and its Next Rooms scenes.
    /// </summary>
    public class NextRoomsSceneController : SerializedMonoBehaviour,
        IDESubscriber<DENextRoomCutsceneEvent> {
        [SerializeField] private DEScene nextRoomScene;
        [SerializeField] private DENextRoomSection initialSection;
        [SerializeField] private string defaultSpawnPoint = "RoomEntranceStart";
        [SerializeField] private string backgroundTrackName = "NextRooms_Test";
        [SerializeField] private GameObject mallRootGO;
        [SerializeField] private Transform interactableParentTransform;
        /// <summary>
        /// Sections that unlock a floor-navigation UI entry on the first visit. Hallway is in the
        /// list, but ActivateNextRoomSection unlocks it without showing the OK dialogue.
        /// </summary>
        private List<DENextRoomSection> navigationSections = new()
        {
            DENextRoomSection.MallFirstFloor,
            DENextRoomSection.Hallway,
            DENextRoomSection.MallSecondFloor
        };
        /// <summary>
        /// Localization key for the "new section unlocked" dialogue. It is used both as the
        /// dialogue id and as the key whose replacement list carries the localized floor name.
        /// </summary>
        private string newNavigationSectionLocKey = "Generic_NewNavigation_Section";
        
        [SerializeField] private GameObject exitRoomVolume;
        [SerializeField] private List<GameObject> additionalExitRoomVolumes;
        [SerializeField] private NextRoomsCutsceneController sceneCutsceneController;
        /// <summary>
        /// Spawn point name to transform. ActivateNextRoomSection looks up the requested spawn
        /// point here. When it falls back to the entrance walk-in, it also requires both
        /// "RoomEntranceStart" and "RoomEntranceEnd" to be present.
        /// </summary>
        [OdinSerialize] private Dictionary<string, Transform> spawningPoints;
        /// <summary>
        /// Optional map from spawn point name to a walk-to target. When the chosen spawn point has
        /// an entry, the player walks there through EnterRoom instead of waiting in place. A null
        /// map is treated as having no entries.
        /// </summary>
        [OdinSerialize] private Dictionary<string, Transform> endSpawnPoints;
        [SerializeField] private string defaultCameraId;
        [SerializeField] private GameObject playerRef;
        [SerializeField] private PlayerMovementController playerMovementController;
        [SerializeField] private List<NextRoomsInteractable> interactables;
        /// <summary>
        /// Built in OnEnable from the serialized interactables list. When two interactables share
        /// an id, the later one in the list replaces the earlier one.
        /// </summary>
        private Dictionary<string, NextRoomsInteractable> interactableById = new ();
        
        [SerializeField] private List<INextRoomsAudioEmmiter> audioEmmiters;

        [SerializeField] private bool isRoomieRoom;
        [SerializeField] private NextRoomsCharacterAnimationController roomieAnimationController;
        
        [SerializeField] private ElevatorSceneController elevatorSceneController;

        private string okDialogueOption = "Generic_Ok_Option";
        [SerializeField] private GameObject entrancePhotoLabTriggerZone;
        private string[] nextRoomsTutorialKeys =
        {
            "Generic_Tutorial_1",
            "Generic_Tutorial_2"
        };
        
        private CameraZoneManager cameraZoneManager;
        private PlayerInteractionController interactionController;

        /// <summary>
        /// Spawn point recorded by ActivateNextRoomSection and read by
        /// CheckNextRoomSceneInteractions. It stays null until the first activation.
        /// </summary>
        private string usedSpawnPoint;

        /// <summary>
        /// Caches the interaction controller from the player object, so playerRef must be assigned
        /// and carry that component before any control toggling happens.
        /// </summary>
        private void Awake() {
            interactionController = playerRef.GetComponent<PlayerInteractionController>();
        }
        
        /// <summary>
        /// Subscribes to cutscene events so ReceiveMessage can toggle controls, then indexes
        /// interactables by id. The dictionary is not cleared, so re-enabling rewrites the same
        /// keys.
        /// </summary>
        private void OnEnable() {
            DENextRoomCutsceneObserver.Instance.AddSubscriber(this);
            foreach (var nextRoomsInteractable in this.interactables) {
                interactableById[nextRoomsInteractable.GetInteractableId()] = nextRoomsInteractable;
            }
        }

        /// <summary>
        /// Unsubscribes so a disabled controller stops reacting to cutscene start and end events.
        /// </summary>
        private void OnDisable() {
            DENextRoomCutsceneObserver.Instance.DeleteSubscriber(this);
        }
        
        /// <summary>
        /// Calls OnSceneFullyLoaded in all the interactables present in the scene
        /// </summary>
        public void NotifyInteractablesSceneReady() {
            // Walks every root object of this component's own scene, inactive children included.
            // It therefore reaches interactables that are missing from the serialized list, such
            // as ones spawned at runtime.
            foreach (var rootGO in this.gameObject.scene.GetRootGameObjects()) {
                foreach (var interactable in rootGO.GetComponentsInChildren<NextRoomsInteractable>(true)) {
                    interactable.OnSceneFullyLoaded();
                }
            }
        }
        
        /// <summary>
        /// Picks the music for this scene. The four listed scenes play the lights-out track until
        /// BrokenCircuitsA is cleared. For example, the pet store scene returns nr_lightsOut before
        /// that puzzle is cleared and backgroundTrackName after. Every other scene always returns
        /// backgroundTrackName.
        /// </summary>
        public string GetBackgroundTrackName()
        {
            var sceneToCheck = nextRoomScene;

            // Check if it's a puzzle room that requires dark background track
            switch (sceneToCheck)
            {
                case DEScene.NextRoomPetStore:
                case DEScene.NextRoomVHSStore:
                case DEScene.NextRoomMagicStore:
                case DEScene.NextRoomsMallFirstFloor:
                    // If puzzle is not cleared, use "lights out" track
                    if (!SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA))
                    {
                        return StringConstants.BGMTrackConstants.nr_lightsOut;
                    }
                    return backgroundTrackName;
                default:
                    return backgroundTrackName;
            }
        }

        /// <summary>
        /// Prepares the section and places the player; callers await it before calling
        /// CheckNextRoomSceneInteractions. Input is disabled near the start and stays off unless
        /// EnterRoom runs. A null, blank or unknown spawnPoint falls through to the default spawn
        /// point, which uses the entrance walk-in only when defaultSpawnPoint is
        /// "RoomEntranceStart".
        /// </summary>
        public async UniTask ActivateNextRoomSection(string spawnPoint = null, DEScene lastVisitedScene = DEScene.None) {
            cameraZoneManager = CameraZoneManager.Instance;
            // This check runs before AddVisitedSection further down, so on the first visit to the
            // photo lab the section still reads as unvisited and the message is sent.
            if(initialSection == DENextRoomSection.PhotoLab && !NextRoomsPersistenceRepository.Instance.HasVisitedSection(initialSection)) {
                DEPizarroEvent.Sender.SendSimpleMessageEvent("Max_PhotoLab_EnterFirstTime", DEPizarroAnimation.Ahem);
            }
            
            // The camera is switched and input is turned off before any dialogue or movement, so
            // the player cannot act during the awaited steps below.
            cameraZoneManager.SwitchActiveCamera(defaultCameraId);
            interactionController.DeactivateCheckForInteractions();
            playerMovementController.DisablePlayerManualMovement();

            if (elevatorSceneController) {
                elevatorSceneController.UpdateElevatorLights(lastVisitedScene);
            }

            // A section of None skips all visit tracking. The visited-section event below is sent
            // on every activation, while the block inside only runs on the first one.
            if (initialSection != DENextRoomSection.None) {
                if (!NextRoomsPersistenceRepository.Instance.HasVisitedSection(initialSection)) {
                    // Recording the visit immediately makes the one-shot sound and the floor
                    // unlock happen only once per save.
                    NextRoomsPersistenceRepository.Instance.AddVisitedSection(initialSection);
                    
                    switch (initialSection) {
                        case DENextRoomSection.TimeMazeArtStoreExit:
                        case DENextRoomSection.TimeMazeMallFirstFloorExit:
                            AudioController.PlayOneShot(FMODEvents.Instance.nr_timeMazeSuccessExit);
                            break;
                    }
                    
                    if (this.navigationSections.Contains(initialSection)) {
                        NextRoomsPersistenceRepository.Instance.AddUnlockedUISection(initialSection);
                        // For the two floor sections, controls stay disabled until the player
                        // presses OK. That option's action calls EnablePlayerControls and ends the
                        // conversation.
                        if (initialSection != DENextRoomSection.Hallway) {
                            this.DisablePlayerControls();
                            DEMallEvent.Sender.SendUnlockedFloorNavigationEvent();
                            // Awaits the localized floor name so it can be placed into the
                            // message. For example, MallSecondFloor resolves
                            // "SpaceName_FloorButton_SecondFloor" and passes the result as the
                            // single replacement for newNavigationSectionLocKey.
                            var sectionText = await LocalizationUtils.GetLocalizedNextRoomsString(
                                this.GetLocalizedFloorLocKey(initialSection));

                            List<(string locKey, IList<object> replacements)> newFloorSectionAddedReplacement =
                                new List<(string locKey, IList<object> replacements)> {
                                    (this.newNavigationSectionLocKey, new object[] { sectionText })
                                };
                            this.SendOKDialogueToNextRooms(this.newNavigationSectionLocKey,
                                newFloorSectionAddedReplacement);
                        }
                    }
                }
                DEMallEvent.Sender.SendNextRoomAddVisitedSection(initialSection);
            }
            
            // An explicit spawn point is used only when it is non-blank and present in
            // spawningPoints. Otherwise the default branches below run.
            if (!spawnPoint.IsNullOrWhitespace() && spawningPoints.TryGetValue(spawnPoint, out var spawnPointTransform)) {
                playerRef.transform.position = spawnPointTransform.position;
                playerRef.transform.rotation = spawnPointTransform.rotation;
                // The player object may arrive inactive, so it is reactivated after being moved to
                // the spawn transform.
                if (!playerRef.activeInHierarchy) {
                    playerRef.SetActive(true);
                }

                if (endSpawnPoints != null && endSpawnPoints.TryGetValue(spawnPoint, out var nextSpawnLocation)) {
                    // The coroutine runs on DECoroutineRunner and is awaited until the walk
                    // finishes. EnterRoom saves navigation data with "RoomEntranceEnd", which the
                    // UpdateNavigationData call below then overwrites with spawnPoint.
                    await EnterRoom(nextSpawnLocation).ToUniTask(DECoroutineRunner.Instance);
                }
                else {
                    // Without a walk-to target, the exit volumes wait one second after placement.
                    // The additional volumes are only switched on when the main exitRoomVolume is
                    // assigned.
                    await UniTask.Delay(TimeSpan.FromSeconds(1));
                    
                    // Enable exit volume after player moves normally and arrives here "naturally"
                    if (exitRoomVolume) {
                        exitRoomVolume.SetActive(true);
                        foreach (var volume in additionalExitRoomVolumes) {
                            volume.SetActive(true);
                        }
                    }
                }
                var navigationData = new DENextRoomsNavigationData(nextRoomScene,
                    initialSection, defaultCameraId,
                    spawnPoint);

                NextRoomsPersistenceRepository.Instance.UpdateNavigationData(navigationData);
                if (elevatorSceneController) {
                    // Not awaited: elevator setup continues in the background while activation
                    // finishes.
                    elevatorSceneController.SetupElevator(lastVisitedScene, spawnPoint).Forget();
                }
            }
            else if (defaultSpawnPoint == "RoomEntranceStart") {
                playerRef.transform.position = spawningPoints[defaultSpawnPoint].position;
                playerRef.transform.rotation = spawningPoints[defaultSpawnPoint].rotation;
                var lastSpawnLocation = spawningPoints["RoomEntranceEnd"];

                await EnterRoom(lastSpawnLocation).ToUniTask(DECoroutineRunner.Instance);
            }
            else {
                // Any other default spawn point places the player with no walk. After the
                // one-second delay it saves navigation data under the default name.
                playerRef.transform.position = spawningPoints[defaultSpawnPoint].position;
                playerRef.transform.rotation = spawningPoints[defaultSpawnPoint].rotation;
                        
                await UniTask.Delay(TimeSpan.FromSeconds(1));
                
                // Enable exit volume after player moves normally and arrives here "naturally"
                if (exitRoomVolume) {
                    exitRoomVolume.SetActive(true);
                    foreach (var volume in additionalExitRoomVolumes) {
                        volume.SetActive(true);
                    }
                }
                
                var navigationData = new DENextRoomsNavigationData(nextRoomScene,
                    initialSection, defaultCameraId,
                    defaultSpawnPoint);
                NextRoomsPersistenceRepository.Instance.UpdateNavigationData(navigationData);
                    
            }
            
            // An unknown or blank spawnPoint that was not null is stored as given, even though the
            // default placement was used. Only null falls back to defaultSpawnPoint.
            this.usedSpawnPoint = spawnPoint ?? defaultSpawnPoint;
            
            // Audio emitters start only after the player is placed and navigation data is saved.
            // The finish-loading event goes out last.
            this.InitializeAudioEmitters();
            
            DEMallEvent.Sender.SendNextRoomFinishLoadingScene(initialSection);
        }
        
        /// <summary>
        /// Chooses the follow-up for the current section after activation. reEnableMovement
        /// controls whether the conversation fallback gives input back. The tutorial and cutscene
        /// paths leave input to their own dialogue or cutscene-end handling.
        /// </summary>
        public void CheckNextRoomSceneInteractions(bool reEnableMovement = true) {
            var usedSpawnPoint = this.usedSpawnPoint;

            switch (initialSection) {
                case DENextRoomSection.MaxRoom:
                    // The flag is set before the tutorial is sent, so the tutorial appears at most
                    // once per save. On that call conversations are not checked.
                    if (!NextRoomsPersistenceRepository.Instance.GetHasSeenNextRoomsTutorialDialog()) {
                        NextRoomsPersistenceRepository.Instance.SetHasSeenNextRoomsTutorialDialog(true);
                        this.SendTutorialDialogueToNextRooms(nextRoomsTutorialKeys[0], nextRoomsTutorialKeys);
                    }
                    else {
                        this.HandleNextRoomsConversations(reEnableMovement);
                    }
                    break;
                case DENextRoomSection.MallFirstFloor:
                    // The first-entry sound plays once per save. Cutscene and conversation checks
                    // run on every entry.
                    if(!NextRoomsPersistenceRepository.Instance.HasSeenMallFirstFloor()) {
                        
                        NextRoomsPersistenceRepository.Instance.SetHasSeenMallFirstFloor(true);
                        
                        AudioController.PlayOneShot(FMODEvents.Instance.nr_firstTimeEnteringMall);
                    }
                    this.HandleMallFirstFloorSpecialInteractions(reEnableMovement);
                    break;
                case DENextRoomSection.ArtStore:
                    // The exit volume is adjusted first, then conversations are checked.
                    this.HandleArtStoreInteractions(usedSpawnPoint);
                    this.HandleNextRoomsConversations(reEnableMovement);
                    break;
                case DENextRoomSection.JanitorCloset:
                    this.HandleJanitorClosetInteractions();
                    break;
                default:
                    // Outside the named sections, conversations are checked only when the mode
                    // flag is off. When it is on, this method starts nothing.
                    if (!NextRoomsPersistenceRepository.Instance.IsGuppyNextRoomsModeOn()) {
                        this.HandleNextRoomsConversations(reEnableMovement);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Unlocks at most one roomie conversation per call, in the fixed order below. Each one
        /// requires its puzzle to be cleared, the roomie to be available, and the conversation to
        /// be not yet available, not finished and not yet notified. For example, if the VHS and pet
        /// store puzzles are both cleared and both conversations qualify, only the VHS one unlocks
        /// now; the pet store one is picked on a later call. Input is given back here only when
        /// nothing unlocks and reEnableMovement is true.
        /// </summary>
        private async void HandleNextRoomsConversations(bool reEnableMovement = true) {
            // Don't do next room conversations in the elevator
            if (this.initialSection == DENextRoomSection.Elevator) {
                // The elevator never gets conversations, so input is simply restored when
                // requested.
                if (reEnableMovement) {
                    this.EnablePlayerControls();
                }
                return;
            }
            
            // All clear states and available roomies are read once up front. The branches below
            // only read them and do not re-read them.
            var vhsCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XVhsStore);
            var petCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XPetStore);
            var artStoreCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XArtStore);
            var arcadeCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_Arcade);
            var constructionCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_UnderConstruction);
            var photoLabCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_PhotoLab);
            
            var availableRoomies = NextRoomsPersistenceRepository.Instance.GetAvailableRoomies();
            
            // Kamarena conversations - VHS Store
            if (vhsCleared
                && availableRoomies.Contains(DERoomie.Kamarena)
                && !NextRoomsPersistenceRepository.Instance.IsConversationAvailableForRoomie(DERoomie.Kamarena,
                    "VhsStoreEndConversation")
                && !NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.Kamarena,
                    "VhsStoreEndConversation")
                && !NextRoomsPersistenceRepository.Instance.HasGivenNotificationForRoomieConversation(DERoomie.Kamarena,
                    "VhsStoreEndConversation")) {
                // The notification is marked before the unlock action is awaited, so the same
                // conversation cannot be offered twice even if this method runs again before the
                // action finishes.
                var unlockConversationAction = new DEUnlockRoomieConversation();
                unlockConversationAction.roomie = DERoomie.Kamarena;
                unlockConversationAction.conversationId = "VhsStoreEndConversation";
                
                // Mark as shown to prevent repeated notifications
                NextRoomsPersistenceRepository.Instance.MarkConversationNotificationAsGiven(DERoomie.Kamarena, 
                    "VhsStoreEndConversation");
                await unlockConversationAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            }
            // CJ conversations - Pet Store
            else if (petCleared && availableRoomies.Contains(DERoomie.CJ)
                                      && !NextRoomsPersistenceRepository.Instance.IsConversationAvailableForRoomie(DERoomie.CJ, 
                                          "CJPetStoreEndDialogue")
                                      && !NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.CJ, 
                                          "CJPetStoreEndDialogue")
                                      && !NextRoomsPersistenceRepository.Instance.HasGivenNotificationForRoomieConversation(DERoomie.CJ, 
                                          "CJPetStoreEndDialogue")) {
                var unlockConversationAction = new DEUnlockRoomieConversation();
                unlockConversationAction.roomie = DERoomie.CJ;
                unlockConversationAction.conversationId = "CJPetStoreEndDialogue";
                
                // Mark as shown to prevent repeated notifications
                NextRoomsPersistenceRepository.Instance.MarkConversationNotificationAsGiven(DERoomie.CJ, 
                    "CJPetStoreEndDialogue");
                await unlockConversationAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            }
            // Femur conversations - Art Store
            else if (artStoreCleared && availableRoomies.Contains(DERoomie.Femur)
                                      && !NextRoomsPersistenceRepository.Instance.IsConversationAvailableForRoomie(DERoomie.Femur, 
                                          "FemurSecondConversation")
                                      && !NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.Femur, 
                                          "FemurSecondConversation")
                                      && !NextRoomsPersistenceRepository.Instance.HasGivenNotificationForRoomieConversation(DERoomie.Femur, 
                                          "FemurSecondConversation")) {
                var unlockConversationAction = new DEUnlockRoomieConversation();
                unlockConversationAction.roomie = DERoomie.Femur;
                unlockConversationAction.conversationId = "FemurSecondConversation";
                
                // Mark as shown to prevent repeated notifications
                NextRoomsPersistenceRepository.Instance.MarkConversationNotificationAsGiven(DERoomie.Femur, 
                    "FemurSecondConversation");
                await unlockConversationAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            }
            // Hazel conversations - Arcade
            else if (arcadeCleared && availableRoomies.Contains(DERoomie.Hazel)
                                      && !NextRoomsPersistenceRepository.Instance.IsConversationAvailableForRoomie(DERoomie.Hazel, 
                                          "HazelThirdDialogue")
                                      && !NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.Hazel, 
                                          "HazelThirdDialogue")
                                      && !NextRoomsPersistenceRepository.Instance.HasGivenNotificationForRoomieConversation(DERoomie.Hazel, 
                                          "HazelThirdDialogue")) {
                var unlockConversationAction = new DEUnlockRoomieConversation();
                unlockConversationAction.roomie = DERoomie.Hazel;
                unlockConversationAction.conversationId = "HazelThirdDialogue";
                
                // Mark as shown to prevent repeated notifications
                NextRoomsPersistenceRepository.Instance.MarkConversationNotificationAsGiven(DERoomie.Hazel, 
                    "HazelThirdDialogue");
                await unlockConversationAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            }
            // CJ conversations - Construction (different conversation ID than pet store)
            else if (constructionCleared && availableRoomies.Contains(DERoomie.CJ)
                                      && !NextRoomsPersistenceRepository.Instance.IsConversationAvailableForRoomie(DERoomie.CJ, 
                                          "CJThirdDialogue")
                                      && !NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.CJ, 
                                          "CJThirdDialogue")
                                      && !NextRoomsPersistenceRepository.Instance.HasGivenNotificationForRoomieConversation(DERoomie.CJ, 
                                          "CJThirdDialogue")) {
                var unlockConversationAction = new DEUnlockRoomieConversation();
                unlockConversationAction.roomie = DERoomie.CJ;
                unlockConversationAction.conversationId = "CJThirdDialogue";
                
                // Mark as shown to prevent repeated notifications
                NextRoomsPersistenceRepository.Instance.MarkConversationNotificationAsGiven(DERoomie.CJ, 
                    "CJThirdDialogue");
                await unlockConversationAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            }
            // Femur conversations - Photo Lab
            else if (photoLabCleared && availableRoomies.Contains(DERoomie.Femur)
                                      && !NextRoomsPersistenceRepository.Instance.IsConversationAvailableForRoomie(DERoomie.Femur, 
                                          "FemurThirdConversation")
                                      && !NextRoomsPersistenceRepository.Instance.IsRoomieConversationFinished(DERoomie.Femur, 
                                          "FemurThirdConversation")
                                      && !NextRoomsPersistenceRepository.Instance.HasGivenNotificationForRoomieConversation(DERoomie.Femur, 
                                          "FemurThirdConversation")) {
                var unlockConversationAction = new DEUnlockRoomieConversation();
                unlockConversationAction.roomie = DERoomie.Femur;
                unlockConversationAction.conversationId = "FemurThirdConversation";
                
                // Mark as shown to prevent repeated notifications
                NextRoomsPersistenceRepository.Instance.MarkConversationNotificationAsGiven(DERoomie.Femur, 
                    "FemurThirdConversation");
                await unlockConversationAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            }
            else if (reEnableMovement) {
                this.EnablePlayerControls();
            }
        }

        /// <summary>
        /// The corpse cutscene plays when the art store puzzle is cleared and the cutscene is
        /// unseen. The seen flag is set by MarkCutsceneAsSeen when the cutscene-end event arrives,
        /// so the next visit falls through to conversations.
        /// </summary>
        private void HandleJanitorClosetInteractions(bool reEnableMovement = true) {
            var artStoreCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_XArtStore);
            var hasSeenCorpseCutscene = NextRoomsPersistenceRepository.Instance.GetHasSeenCorpseCutscene();
            if (artStoreCleared && !hasSeenCorpseCutscene) {
                this.sceneCutsceneController.PlayCutscene(DENextRoomCutscene.JanitorClosetDeadBody);
            }
            else {
                this.HandleNextRoomsConversations(reEnableMovement);
            }
        }

        /// <summary>
        /// The lights-on cutscene takes priority over the elevator cutscene. For example, with both
        /// puzzles cleared and neither cutscene seen, the first visit plays lights-on. Once its end
        /// event sets the flag, the next visit plays the elevator cutscene, and later visits go to
        /// conversations.
        /// </summary>
        private void HandleMallFirstFloorSpecialInteractions(bool reEnableMovement = true) {
            var hasClearedLightsOff =
                SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);
            var hasClearedAccessViaCardboard =
                SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsB);
            var hasSeenFirstFloorLightsOffCutscene =
                NextRoomsPersistenceRepository.Instance.GetHasSeenLightsOffCutscene();
            var hasSeenElevatorCutscene = NextRoomsPersistenceRepository.Instance.GetHasSeenElevatorCutscene();
            
            if (!hasSeenFirstFloorLightsOffCutscene & hasClearedLightsOff) {
                this.sceneCutsceneController.PlayCutscene(DENextRoomCutscene.MallFirstFloorLightsOn);
            }
            else if (!hasSeenElevatorCutscene & hasClearedAccessViaCardboard) {
                this.sceneCutsceneController.PlayCutscene(DENextRoomCutscene.MallFirstFloorElevator);
            }
            else {
                this.HandleNextRoomsConversations(reEnableMovement);
            }
        }

        /// <summary>
        /// Arriving from "TimeMaze" before the art store door is unlocked turns the exit volume
        /// off. When this runs after ActivateNextRoomSection, it undoes the activation done there.
        /// exitRoomVolume must be assigned for this path.
        /// </summary>
        private void HandleArtStoreInteractions(string spawnPoint) {
            var hasUnlockedArtStore = NextRoomsPersistenceRepository.Instance.GetHasUnlockedArtStoreDoor();
            if (spawnPoint == "TimeMaze" &&
                !hasUnlockedArtStore) {
                this.exitRoomVolume.SetActive(false);
            }
        }

        /// <summary>
        /// Sends a multi-page dialogue built from locKeys with no options, an empty action map and
        /// no replacements. Because no action is bound here, this method never re-enables player
        /// input itself.
        /// </summary>
        private void SendTutorialDialogueToNextRooms(string dialogueId, string[] locKeys) {
            // 1. Send conversation event to Next Rooms UI
            var convo = new DENextRoomsDialogue {
                dialogueId = dialogueId,
                dialogueLocKeys = locKeys,
                options = Array.Empty<string>(),
                roomie = DERoomie.Max,
            };

            var optionsActions = new Dictionary<DENextRoomsDialogue, Action>();
            DEMallEvent.Sender.SendConversationEvent(convo, optionsActions, null, null, false);
        }
        
        /// <summary>
        /// Sends an OK dialogue to Next Rooms UI with the specified locKey
        /// </summary>
        /// <param name="locKey">The localization key for the dialogue text</param>
        /// <param name="replacements">Optional replacements for localization text</param>
        private void SendOKDialogueToNextRooms(string locKey, 
            List<(string locKey, IList<object> replacements)> replacements = null) {
            // 1. Create the main dialogue with the provided locKey
            var convo = new DENextRoomsDialogue {
                dialogueId = locKey,
                dialogueLocKeys = new[] { locKey },
                options = new string[] { this.okDialogueOption },
            };

            // 2. Create the OK option dialogue
            var okDialogue = new DENextRoomsDialogue {
                dialogueId = this.okDialogueOption,
                dialogueLocKeys = new[] { this.okDialogueOption },
                actionBinding = this.okDialogueOption, 
            };

            // The OK dialogue object is the dictionary key, so the UI has to match the selected
            // option against this same key to run the action.
            var optionsActions = new Dictionary<DENextRoomsDialogue, Action> {
                {
                    okDialogue, () => {
                        this.EnablePlayerControls();
                        DEMallEvent.Sender.SendEndConversationEvent(true, true);
                    }
                }
            };
            
            DEMallEvent.Sender.SendConversationEvent(convo, optionsActions, replacements, null, true);
        }
        
        /// <summary>
        /// Enables player controls and interaction checking
        /// </summary>
        private void EnablePlayerControls() {
            playerMovementController.EnablePlayerManualMovement();
            interactionController.ActivateCheckForInteractions();
        }
        
        private void DisablePlayerControls() {
            playerMovementController.DisablePlayerManualMovement();
            this.interactionController.DeactivateCheckForInteractions();
        }

        /// <summary>
        /// Coroutine that walks the player from the current position to endPoint with manual input
        /// blocked. It then enables the exit volumes, gives input back and saves navigation data as
        /// "RoomEntranceEnd". Callers may overwrite that saved data afterwards.
        /// </summary>
        private IEnumerator EnterRoom(Transform endPoint) {
            playerMovementController.DisablePlayerManualMovement();
            // Waits one frame end before moving, so the position set by the caller is in place
            // before the walk starts.
            yield return new WaitForEndOfFrame();
            // Yields on the movement routine, so everything after it runs only once the player has
            // reached endPoint.
            yield return playerMovementController.MoveToLocation(endPoint.position);

            // The wave plays only when a roomie animation controller is assigned.
            roomieAnimationController?.PlayAnimation(DENextRoomsPlayerAnimation.Wave);

            // Enable exit volume after player moves normally and arrives here "naturally"
            if (exitRoomVolume) {
                exitRoomVolume.SetActive(true);
                foreach (var volume in additionalExitRoomVolumes) {
                    volume.SetActive(true);
                }
            }

            // Waits another frame end before giving input back, so input resumes after the arrival
            // and the exit volumes are in place.
            yield return new WaitForEndOfFrame();
            playerMovementController.EnablePlayerManualMovement();
            interactionController.ActivateCheckForInteractions();
            
            var navigationData = new DENextRoomsNavigationData(nextRoomScene,
                initialSection, defaultCameraId,
                "RoomEntranceEnd");
            NextRoomsPersistenceRepository.Instance.UpdateNavigationData(navigationData);
        }

        public DEScene GetNextRoomsScene() {
            return nextRoomScene;
        }
        
        public DENextRoomSection GetNextRoomSection() {
            return initialSection;
        }

        /// <summary>
        /// Roomie rooms first localize the roomie's name from the scene's roomie, then insert it as
        /// the single replacement into the section string. Other sections localize the section key
        /// alone.
        /// </summary>
        public async UniTask<string> GetNextRoomLocalizedSection() {
            var sectionLocKey = initialSection.GetLocKey();
            
            // If it's a roomie room, we want to get the roomie name localized and add it to the section name
            if (initialSection.IsRoomieRoom()) {
                var roomie = NextRoomsUtils.GetRoomieFromScene(nextRoomScene);
                var localizedRoomieName =  await LocalizationUtils.GetLocalizedNextRoomsString(StringConstants.OSStringConstants.NextRooms.RoomieNameLocKeys[roomie]);
                var replacements = new List<object> { localizedRoomieName };
                return await LocalizationUtils.GetLocalizedNextRoomsString(sectionLocKey, replacements);
            }
            return await LocalizationUtils.GetLocalizedNextRoomsString(sectionLocKey);
        }
        
        /// <summary>
        /// Instantiates a copy of the given interactable under interactableParentTransform, with no
        /// rotation. The copy is not added to interactableById, so GetNextRoomsInteractable does
        /// not find it; NotifyInteractablesSceneReady does reach it.
        /// </summary>
        public void SpawnInteractable(NextRoomsInteractable nextRoomsInteractable, Vector3 interactablePosition) {
            GameObject interactableGO = Instantiate(nextRoomsInteractable.gameObject, interactablePosition,
                Quaternion.identity, interactableParentTransform);
        }
        
        /// <summary>
        /// Gets a NextRoomsInteractable from this scene using the provided interactable ID.
        /// </summary>
        /// <param name="interactableId">The interactable id</param>
        /// <returns>The interactable with the provided id.</returns>
        public NextRoomsInteractable GetNextRoomsInteractable(string interactableId) {
            // Returns null for an unknown id. Only interactables in the serialized list at
            // OnEnable time are indexed.
            return interactableById.GetValueOrDefault(interactableId);
        }

        /// <summary>
        /// Cutscene start turns off movement and interaction; cutscene end turns them back on and
        /// records the cutscene as seen. Any other event type throws.
        /// </summary>
        public void ReceiveMessage(DENextRoomCutsceneEvent nextRoomCutsceneEvent) {
            switch (nextRoomCutsceneEvent.CutsceneEventType) {
                case NextRoomCutsceneEventType.CutsceneStart:
                    this.DisablePlayerControls();
                    break;
                case NextRoomCutsceneEventType.CutsceneEnd:
                    playerMovementController.EnablePlayerManualMovement();
                    interactionController.ActivateCheckForInteractions();
                    this.MarkCutsceneAsSeen(nextRoomCutsceneEvent.Cutscene);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Passes the cutscene straight to the scene's cutscene controller. Controls are toggled
        /// later through ReceiveMessage, not here.
        /// </summary>
        public void PlayNextRoomCutscene(DENextRoomCutscene cutscene) {
            this.sceneCutsceneController.PlayCutscene(cutscene);
        }

        /// <summary>
        /// Maps each finished cutscene to its persistent seen flag, which the interaction handlers
        /// read to avoid replays. None is ignored, and any cutscene value not listed throws, so new
        /// cutscenes must be added here before they can end.
        /// </summary>
        private void MarkCutsceneAsSeen(DENextRoomCutscene cutscene) {
            switch (cutscene) {
                case DENextRoomCutscene.MagicStoreGlassBoxOpen:
                    NextRoomsPersistenceRepository.Instance.SetHasSeenMagicStoreBoxCutscene(true);
                    break;
                case DENextRoomCutscene.JanitorClosetDeadBody:
                    NextRoomsPersistenceRepository.Instance.SetHasSeenCorpseCutscene(true);
                    break;
                case DENextRoomCutscene.MallFirstFloorLightsOn:
                    NextRoomsPersistenceRepository.Instance.SetHasSeenLightsOffCutscene(true);
                    break;
                case DENextRoomCutscene.MallFirstFloorElevator:
                    NextRoomsPersistenceRepository.Instance.SetHasSeenElevatorCutscene(true);
                    break;
                case DENextRoomCutscene.TimeMazeDoor:
                    NextRoomsPersistenceRepository.Instance.SetHasSeenTimeMazeDoorCutscene(true);
                    // The time maze door cutscene also shows an OK message. Its action re-enables
                    // input, which was already re-enabled by the cutscene-end handling.
                    this.SendOKDialogueToNextRooms("TimeMazeUnlockedMessage");
                    break;
                case DENextRoomCutscene.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(cutscene), cutscene, null);
            }
        }

        /// <summary>
        /// Floor sections use their floor-button keys for the unlock message. Any other section
        /// falls back to its own section loc key.
        /// </summary>
        private string GetLocalizedFloorLocKey(DENextRoomSection floorSection) {
            return floorSection switch {
                DENextRoomSection.Hallway => "SpaceName_FloorButton_Hallway",
                DENextRoomSection.MallFirstFloor => "SpaceName_FloorButton_FirstFloor",
                DENextRoomSection.MallSecondFloor => "SpaceName_FloorButton_SecondFloor",
                _ => floorSection.GetLocKey()
            };
        }

        /// <summary>
        /// No-op when the emitter list is null. ActivateNextRoomSection calls this after the player
        /// is placed.
        /// </summary>
        public void InitializeAudioEmitters() {
            if (this.audioEmmiters == null) {
                return;
            }
            
            foreach (var audioEmmiter in this.audioEmmiters) {
                audioEmmiter.InitializeEmmiter();
            }
        }

        /// <summary>
        /// Counterpart to InitializeAudioEmitters; also a no-op when the list is null.
        /// </summary>
        public void DestroyAudioEmitters() {
            if (this.audioEmmiters == null) {
                return;
            }
            
            foreach (var audioEmmiter in this.audioEmmiters) {
                audioEmmiter.DestroyEmmiter();
            }
        }
    }
}
