/*
 * Runs the temple podium chamber puzzle. Collider events between gem image windows and podium slot
 * colliders pick a candidate slot, and a later MouseUp on a gem snaps it there. Update starts the
 * exit cutscene once all three gems are placed and the podium window is open. OS events also
 * record the chosen temple path, count lockboxes opened and finish the puzzle when the cutscene
 * ends. File explorer events on the podium folder swap the wallpaper transition as paths are
 * cleared. InitializePuzzle subscribes to both observers and rebuilds the placement dictionary, so
 * the handlers and Update depend on state it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using OS.Daemon;
using OS.MusicManagement;
using Program;
using Pizarro = Program.Pizarro;
using Progress.SaveData;
using StringConstants;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "PXPodium",
        menuName = "DEPuzzle/Halibut/Temple/PXPodium")]
    public class DEPuzzlePodium : DEPuzzle, IDESubscriber<DEImageColliderEvent>,
        IDESubscriber<DEFileExplorerEvent>
    {
        /// <summary>
        /// Each gem path is used as a key in areStoneInPosition and to look up the gem's window,
        /// and each one pairs with exactly one slot tag in IsCorrectImageOnSlot.
        /// </summary>
        private const string MindGemFilepath = @"puzzleT_lockbox/sapphire.img";
        private const string BodyGemFilepath = @"puzzleR_lockbox/ruby.img";
        private const string SpiritGemFilepath = @"puzzleA_lockbox/topaz.img";
        private const string PodiumImageFilePath = @"podiumChamber/scarabPodium.img";
        private const string PodiumFolderFilePath = @"templeIntro/podiumChamber.folder";
        
        /// <summary>
        /// One transition per cleared-path podium state, chosen in the file explorer handler when
        /// the state changes.
        /// </summary>
        [SerializeField]
        private DEImageTransitionAction podiumPathTTransition;
        [SerializeField]
        private DEImageTransitionAction podiumPathATransition;
        [SerializeField]
        private DEImageTransitionAction podiumPathsATTransition;
        [SerializeField]
        private DEImageTransitionAction podiumPathsATRTransition;
        /// <summary>
        /// Runs at initialization when no path is cleared yet; pathChosenActions runs instead when
        /// a path is cleared, or when a correct path password is first submitted.
        /// </summary>
        [SerializeField]
        private SODefinitions.Puzzle.ActionContainer initializeTempleWallpaperAction;
        [SerializeField]
        private SODefinitions.Puzzle.ActionContainer pathChosenActions;

        /// <summary>
        /// Last podium state seen, so the file explorer handler plays a transition only when the
        /// state actually changes.
        /// </summary>
        private Utils.DesktopExplorerUtils.PodiumState currentPodiumState;

        private const string SpiritSlotId = "spiritSlot";
        private const string BodySlotId = "bodySlot";
        private const string MindSlotId = "mindSlot";
        /// <summary>
        /// A gem counts as over its slot only from half overlap upward; for example, a normalized
        /// overlap of 0.4 is ignored and 0.5 qualifies.
        /// </summary>
        private readonly float intersectionThreshold = 0.5f;
        
        /// <summary>
        /// Candidate slot and gem path are set by collider Enter/Stay events and consumed by
        /// MouseUp; they are cleared by Exit, MouseDown and the end of a snap.
        /// </summary>
        private Canvas cachedMainCanvas;
        private Collider2D cachedSelectedSlotCollider;
        private string cachedStoneImageFilePath;
        /// <summary>
        /// Keyed by gem file path; a true value means that gem sits on its slot.
        /// </summary>
        private Dictionary<string, bool> areStoneInPosition = new Dictionary<string, bool>();

        private DEInput.InputController inputController;
        private ProgressController progressSystem;
        private float snappingDuration = 0.01f;
        private Coroutine snappingCoroutine;
        private Camera camera;
        /// <summary>
        /// Once set, Update stops checking, so the cutscene is triggered at most once per
        /// initialization.
        /// </summary>
        private bool hasCompleted;


        public override List<DEUser> User => new List<DEUser> {DEUser.Halibut};
        
        public override List<Pizarro.DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new List<Pizarro.DEPizarroTalkToMeDialogue>
        {
            new Pizarro.DEPizarroTalkToMeDialogue("Generic_TalkToMe_9", DEPizarroAnimation.None)
        };
        public override List<Pizarro.DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new List<Pizarro.DEPizarroSystemTipDialogue>
        {
            new Pizarro.DEPizarroSystemTipDialogue("HAL_Tip_General_11",Pizarro.DEPizarroSystemTipPriority.OS,DEPizarroAnimation.None)
        };
        public override List<Pizarro.DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new List<Pizarro.DEPizarroSystemTipDialogue>
        {
            new Pizarro.DEPizarroSystemTipDialogue("HAL_Tip_General_11",Pizarro.DEPizarroSystemTipPriority.OS,DEPizarroAnimation.None)
        };


        /// <summary>
        /// Cached for the screen/world conversions in SnapStoneToPodium.
        /// </summary>
        private void Awake()
        {
            camera = Camera.main;
        }

        
        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            hasCompleted = false;
            inputController = DEInput.InputController.Instance;
            progressSystem = ProgressController.Instance;
            DEImageColliderObserver.Instance.AddSubscriber(this);
            DEFileExplorerObserver.Instance.AddSubscriber(this);
            
            // Seconds a snap takes to move the gem onto its slot.
            snappingDuration = 0.1f;
            
            // All three gems start unplaced, so the cutscene waits until each one has been snapped
            // during this session.
            areStoneInPosition = new Dictionary<string, bool>
            {
                { SpiritGemFilepath, false },
                { MindGemFilepath, false },
                { BodyGemFilepath, false }
            };

            // The stored podium state picks which wallpaper setup runs when the puzzle starts.
            currentPodiumState = DesktopExplorerUtils.GetTemplePodiumState();
            if (currentPodiumState == DesktopExplorerUtils.PodiumState.NoPaths)
            {
                initializeTempleWallpaperAction.RunActions();
            }
            else
            {
                pathChosenActions.RunActions();
            }

            // The topaz is put back into its lockbox only after A2Spells is cleared, and only when
            // it is neither in the lockbox nor in the wastebin.
            if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A2Spells))
            {
                //Refunds any lost topaz in trash
                var isTopazInTrash = await FileIO.FileExistsInWastebin("wastebin/topaz.img", "puzzleA_lockbox", DEUser.NotSet);
                if (!await FileIO.FileExists(SpiritGemFilepath, DEUser.NotSet) && !isTopazInTrash)
                {
                    var action = new DEFileAddAction
                    {
                        filepathToAdd = "puzzleA_lockbox_progress/topaz.img", directoryID = "puzzleA_lockbox", overrideFolderPosition = true, customFolderPosition = 0, verifyIfFileExists = true, markAsRecentlyAdded = true, isWasteBin = true
                    };
                    await action.Execute().ToUniTask();
                }
            }
            
            // When a save records the temple cutscene as started but not finished, any open gem
            // window is minimized.
            if (CavePersistenceRepository.Instance.HasStartedTempleCutscene()
                && !CavePersistenceRepository.Instance.HasFinishedTempleCutscene())
            {
                var mindGemWindow = DEWindowManager.Instance.GetWindow(MindGemFilepath);
                if (mindGemWindow && !mindGemWindow.IsMinimized())
                {
                    mindGemWindow.OnMinimizePress();
                }
                var bodyGemWindow = DEWindowManager.Instance.GetWindow(BodyGemFilepath);
                if (bodyGemWindow && !bodyGemWindow.IsMinimized())
                {
                    bodyGemWindow.OnMinimizePress();
                }
                var spiritGemWindow = DEWindowManager.Instance.GetWindow(SpiritGemFilepath);
                if (spiritGemWindow && !spiritGemWindow.IsMinimized())
                {
                    spiritGemWindow.OnMinimizePress();
                }
            }
        }

        /// <summary>
        /// Waits for the base completion, then records the clear time, stops the current track and
        /// unlocks the achievement if it is still locked.
        /// </summary>
        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);
            DaemonSystemDataController.CaptureData(DEDaemonMetric.TempleClear, DesktopExplorerUtils.GetCurrentInGameDateTimeString());
            MusicManager.Instance.StopPlayingCurrentTrack(false);
            if (!SteamAchievementService.Instance.IsAchievementUnlocked(Steam.SteamAchievementsConstants.TempleBeaten))
            {
                SteamAchievementService.Instance.UnlockAchievement(Steam.SteamAchievementsConstants.TempleBeaten);
            }
        }
        
        /// <summary>
        /// Unsubscribes from both observers so they stop delivering events to a destroyed puzzle.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            DEImageColliderObserver.Instance.DeleteSubscriber(this);
            DEFileExplorerObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEImageColliderEvent colliderEvent)
        {
            switch (colliderEvent.ImageColliderEventType)
            {
                case DEImageColliderEventType.Enter:
                case DEImageColliderEventType.Stay:
                {
                    //Check if we've hovered an image collider long enough
                    if (colliderEvent.NormalizedOverlap >= intersectionThreshold 
                        && !IsStoneAlreadyInPlace(colliderEvent.TopImageFilePath) 
                        && IsCorrectImageOnSlot(colliderEvent.TopImageFilePath, colliderEvent.BottomImageTag))
                    {
                        // Remember this slot and gem so the next qualifying MouseUp snaps the gem
                        // here; a later qualifying Stay from another gem and slot overwrites the
                        // pair.
                        cachedSelectedSlotCollider = colliderEvent.BottomColliderRef;
                        cachedStoneImageFilePath = colliderEvent.TopImageFilePath;
                    }
                    break;
                }
                case DEImageColliderEventType.Exit:
                {
                    // Only an Exit of a gem from its own slot counts; it drops the candidate and
                    // marks the gem unplaced, so a placed gem dragged off must be snapped again.
                    if (IsCorrectImageOnSlot(colliderEvent.TopImageFilePath, colliderEvent.BottomImageTag))
                    {
                        //If we're exiting the same collider we were in stay, remove it as a collider candidate
                        cachedStoneImageFilePath = null;
                        cachedSelectedSlotCollider = null;
                        areStoneInPosition[colliderEvent.TopImageFilePath] = false;
                    }
                    break;
                }
            }
        }

        public override void Update()
        {
            // Cutscene is triggered only while the podium image window exists and every gem in
            // areStoneInPosition is true.
            if(hasCompleted) return;
            
            //Check if podium is still open
            if (!DEWindowManager.Instance.GetWindow(PodiumImageFilePath)) return;
            
            //Check if all have been moved in place
            if (!areStoneInPosition.Values.All(value => value)) return;
            
            TriggerTempleCutscene();
        }

        /// <summary>
        /// hasCompleted is set first so the next Update returns early, and the persisted started
        /// flag is what InitializePuzzle later checks; the CutsceneCompleted OS event finishes the
        /// puzzle.
        /// </summary>
        private void TriggerTempleCutscene()
        {
            hasCompleted = true;
            CavePersistenceRepository.Instance.SetHasStartedTempleCutscene(true);
            CutsceneController.Instance.PlayCutscene(DECutscene.HalibutTempleExit);
        }

        private IEnumerator SnapStoneToPodium(string stoneFileName, Collider2D podiumSlotCollider)
        {
            // Takes the first window open for the gem path; First throws if none is open.
            var stoneGameObject = DEWindowManager.Instance.GetAllWindowInstancesForFilepath(stoneFileName).First().gameObject;
            
            cachedMainCanvas = inputController.GetMainCanvas();
            
            var currentStoneRectTransform = stoneGameObject.GetComponent<RectTransform>();
            var stoneStartingPoint = stoneGameObject.transform.position;
            var podiumSlotColliderPosition = podiumSlotCollider.bounds.center;
            // The slot collider's world center goes through the camera to a screen point, then
            // back to a world point on the main canvas plane, so the slot and the gem window share
            // one coordinate space.
            var screenPosition = RectTransformUtility.WorldToScreenPoint(camera, podiumSlotColliderPosition);

            RectTransformUtility.ScreenPointToWorldPointInRectangle(cachedMainCanvas.GetComponent<RectTransform>(), screenPosition, camera, out var worldPoint);
            // Shifts the target half the window width left and half its height up, which centers
            // the window on the slot when its position is its top-left corner; for example, a 200
            // by 100 window on a slot at (500, 300) targets (400, 350).
            var finalPosition = new Vector3(worldPoint.x - currentStoneRectTransform.sizeDelta.x / 2, worldPoint.y + currentStoneRectTransform.sizeDelta.y / 2, stoneGameObject.transform.position.z);
            var elapsedTime = 0f;
            
            // Moves a fraction elapsed/duration each frame; with 0.1 seconds and frames of about
            // 0.016 seconds this takes roughly seven frames, and the fraction never exceeds 1
            // because the loop stops once elapsed passes the duration.
            while (elapsedTime <= snappingDuration)
            {
                var lerpPercentage = elapsedTime / snappingDuration;
                var lerpedPosition = Vector3.Lerp(stoneStartingPoint, finalPosition, lerpPercentage);
                stoneGameObject.gameObject.transform.position = lerpedPosition;
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // Only after the move is the gem marked placed, which is what Update waits for; the
            // candidate is cleared so another MouseUp does not snap it again.
            cachedSelectedSlotCollider = null;
            cachedStoneImageFilePath = null;
            areStoneInPosition[stoneFileName] = true;
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.podiumGemOnPlace);
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// True only for the three matching gem and slot pairs; for example, the ruby over
        /// spiritSlot returns false.
        /// </summary>
        private bool IsCorrectImageOnSlot(string topImageFileName, string bottomColliderTag)
        {
            return (topImageFileName == SpiritGemFilepath && bottomColliderTag == SpiritSlotId) ||
                   (topImageFileName == BodyGemFilepath && bottomColliderTag == BodySlotId) ||
                   (topImageFileName == MindGemFilepath && bottomColliderTag == MindSlotId);
        }

        /// <summary>
        /// Paths that are not dictionary keys count as not placed.
        /// </summary>
        private bool IsStoneAlreadyInPlace(string stoneFileName)
        {
            return areStoneInPosition.TryGetValue(stoneFileName, out var stoneInPosition) && stoneInPosition;
        }

        private bool IsFilePathStone(string filePath)
        {
            return filePath == MindGemFilepath ||
                   filePath == SpiritGemFilepath ||
                   filePath == BodyGemFilepath;
        }

        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);
            switch (osEvent.OSEventType)
            {
                // A MouseUp on any gem snaps the cached candidate gem, not necessarily the
                // released file, to the cached slot.
                case DEOSEventType.MouseUp:
                    if (cachedSelectedSlotCollider &&
                        cachedStoneImageFilePath != null &&
                        osEvent.FileData != null &&
                        IsFilePathStone(osEvent.FileData.file.GetFilepath()))
                    {
                        snappingCoroutine = DECoroutineRunner.Run(SnapStoneToPodium(cachedStoneImageFilePath, cachedSelectedSlotCollider));
                    }
                    break;
                // Picking a gem up again while a candidate is cached drops the candidate and stops
                // any running snap.
                case DEOSEventType.MouseDown:
                    if (cachedSelectedSlotCollider &&
                        cachedStoneImageFilePath != null &&
                        osEvent.FileData != null &&
                        IsFilePathStone(osEvent.FileData.file.GetFilepath()))
                    {
                        cachedSelectedSlotCollider = null;
                        cachedStoneImageFilePath = null;
                        DECoroutineRunner.Instance.StopCoroutine(snappingCoroutine);
                    }
                    break;
                case DEOSEventType.CorrectPasswordSubmitted:
                    // Opening one of the three path folders with its password records the choice,
                    // but only the first path chosen does so, because the persisted flag is
                    // checked first.
                    if (PathsFilepaths.Contains(osEvent.FileData.file.GetFilepath()))
                    {
                        if (CavePersistenceRepository.Instance.GetHasChosenTemplePath()) break;
                        pathChosenActions.RunActions();

                        // Maps the opened folder to the path name stored in the metric.
                        var path = osEvent.FileData.file.GetFilepath() switch
                        {
                            "podiumChamber/puzzleA1.folder" => "ANUBIS",
                            "podiumChamber/puzzleT1.folder" => "THOTH",
                            "podiumChamber/puzzleR1.folder" => "RA",
                            _ => ""
                        };
                        DaemonSystemDataController.CaptureData(DEDaemonMetric.TemplePathTaken, path);
                        // Timestamp is UTC and culture-invariant so the stored string has one
                        // format.
                        DaemonSystemDataController.CaptureData(DEDaemonMetric.TemplePathTakenTimestamp, DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        
                        CavePersistenceRepository.Instance.SetHasChosenTemplePath(true);
                        DENotificationEvent.Sender.SendInfoAlert("GenericAlertTitle", "TemplePodiumPathChosen", WindowSpawningType.Centered, Vector2.zero, false);
                    }
                    else if (LockboxFilepaths.Contains(osEvent.FileData.file.GetFilepath()))
                    {
                        // Opening the R lockbox also completes the R2AboutLastStep puzzle before
                        // counting it.
                        if (osEvent.FileData.file.GetFilepath() == PathRLockboxFilepath)
                        {
                            var puzzle = progressSystem.GetPuzzle(DEPuzzleId.R2AboutLastStep);
                            await progressSystem.CompletePuzzle(puzzle);
                        }
                        
                        // Each lockbox opened adds one to the persisted solved-paths count, then
                        // fires the track trigger event.
                        var solvedPathsFromMemorydisks = CavePersistenceRepository.Instance.GetSolvedTemplePathsCount();
                        solvedPathsFromMemorydisks += 1;
                        CavePersistenceRepository.Instance.SetSolvedTemplePathsCount(solvedPathsFromMemorydisks);
                        DETrackTriggerEvent.Sender.SendParameterTriggerEvent();
                    }
                    break;
                // Marks the temple cutscene finished so InitializePuzzle no longer minimizes gem
                // windows, then completes this puzzle.
                case DEOSEventType.CutsceneCompleted:
                    CavePersistenceRepository.Instance.SetHasFinishedTempleCutscene(true);
                    progressSystem.SelfCompletePuzzle(this);
                    break;
                case DEOSEventType.FileOpened:
                    break;
            }
        }

        /// <summary>
        /// Reacts only to the podium chamber folder, reading the podium state again and acting only
        /// when it differs from the last one seen.
        /// </summary>
        public void ReceiveMessage(DEFileExplorerEvent fileExplorerEvent)
        {
            if (fileExplorerEvent.Filepath != PodiumFolderFilePath)
                return;

            var state = DesktopExplorerUtils.GetTemplePodiumState();
            if (state == currentPodiumState)
                return;

            currentPodiumState = state;

            switch (currentPodiumState)
            {
                case DesktopExplorerUtils.PodiumState.ClearedPathA:
                    DECoroutineRunner.Run(podiumPathATransition.Execute());
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.scratchTemple);
                    break;
                case DesktopExplorerUtils.PodiumState.ClearedPathT:
                    DECoroutineRunner.Run(podiumPathTTransition.Execute());
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.scratchTemple);
                    break;
                case DesktopExplorerUtils.PodiumState.ClearedPathsAT:
                    DECoroutineRunner.Run(podiumPathsATTransition.Execute());
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.scratchTemple);
                    break;
                case DesktopExplorerUtils.PodiumState.ClearedPathsATR:
                    DECoroutineRunner.Run(podiumPathsATRTransition.Execute());
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.scratchTemple);
                    break;
                // No paths cleared means nothing to play; any state not listed throws.
                case DesktopExplorerUtils.PodiumState.NoPaths:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Path folders whose correct password marks a temple path as chosen.
        /// </summary>
        private static readonly List<string> PathsFilepaths = new List<string>
        {
            @"podiumChamber/puzzleA1.folder",
            @"podiumChamber/puzzleT1.folder",
            @"podiumChamber/puzzleR1.folder"
        };

        /// <summary>
        /// Lockbox folders whose correct password counts one more solved temple path.
        /// </summary>
        private static readonly List<string> LockboxFilepaths = new List<string>
        {
            @"puzzleA2/puzzleA_lockbox.folder",
            @"puzzleT2/puzzleT_lockbox.folder",
            @"puzzleR2/puzzleR_lockbox.folder"
        };

        private static readonly string PathRLockboxFilepath = @"puzzleR2/puzzleR_lockbox.folder";
    }
}
