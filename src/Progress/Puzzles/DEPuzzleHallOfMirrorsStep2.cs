/*
 * Runs a maze step in which the player guides the virtual cursor along the colored path of a map
 * fragment image. Collider events from DEImageColliderObserver arm the start zone, trigger a
 * one-time Pizarro jump scare and detect the finish. Update samples the pixel under the cursor
 * each frame to show the ready cursor and to restart the maze when the cursor strays off the maze
 * colors. The flags hasMazeStarted, isOnStartZone and hasMazeFinished carry state between the two
 * paths. InitializePuzzle must run first to subscribe and cache the ProgressController, and
 * OnDestroy removes the subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Desktop;
using DEInput;
using Event;
using OS.Daemon;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using SODefinitions.Puzzle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Windows;
using Debug = UnityEngine.Debug;

namespace Progress.Puzzles
{
    [CreateAssetMenu(fileName = "T2HallOfMirrors_Step2",
        menuName = "DEPuzzle/Halibut/Temple/T2HallOfMirrors_Step2")]
    public class DEPuzzleHallOfMirrorsStep2 : DEPuzzle, IDESubscriber<DEImageColliderEvent>
    {
        #region SCRIPTABLE_OBJECT

        [SerializeField] ActionContainer interactionActionContainer;

        #endregion

        #region ATTRIBUTES

        /// <summary>
        /// Collider tag that ends the maze; it is checked only while the maze has started and has
        /// not yet finished.
        /// </summary>
        private readonly string finishLineColliderName = "SecondFinishLine";
        /// <summary>
        /// Window key for the maze image; Update does nothing while no window for this path is
        /// open.
        /// </summary>
        private readonly string mazeEntranceFilePath = "puzzleT1/mapFragment3.img";
        private readonly string pizarroJumpScareColliderName = "PizarroJumpScare";
        /// <summary>
        /// Added after the window's anchored position has its y negated; see
        /// TriggerPizarroJumpScare.
        /// </summary>
        private readonly Vector2 pizarroJumpScareOffset = new Vector2(600, 50);

        /// <summary>
        /// Collider tag of the start zone; entering it with the virtual mouse sets isOnStartZone.
        /// </summary>
        private readonly string startPointColliderName = "SecondStartLine";
        
        private readonly string pizarroJumpscareDialogId = "HAL_T1HallOfMirrors_JumpscareCollider";
        /// <summary>
        /// Color32 converts to a float Color, so each byte n becomes n/255. The sets below hold
        /// these float values and are compared through AreColorClose with a 0.1 tolerance, not by
        /// exact lookup.
        /// </summary>
        private static readonly Color mazeColor = new Color32(11, 250, 244, 255);
        private static readonly Color startSectionColor = new Color32(23, 200, 19, 255);
        private static readonly Color finishSectionColor = new Color32(242, 46, 5, 255);
        /// <summary>
        /// Only images whose file path contains this text count as maze images; any other image
        /// under the cursor makes the pixel checks return early.
        /// </summary>
        private const string MapFragmentPrefix = "mapFragment";
        /// <summary>
        /// Colors the cursor may stand on while walking. The set includes the finish colors, so
        /// reaching the finish lane doesn't count as leaving the path.
        /// </summary>
        private static readonly HashSet<Color> validMazeColors = new HashSet<Color>
        {
            mazeColor, startSectionColor, finishSectionColor, Color.red
        };
        
        /// <summary>
        /// Subset that completes the maze when it is under the pointer inside the finish collider.
        /// </summary>
        private static readonly HashSet<Color> finishLaneColors = new HashSet<Color>
        {
            finishSectionColor,
            Color.red
        };
        
        /// <summary>
        /// True from leaving the start zone onto a maze color until a restart or a reset. It gates
        /// the jump scare, the finish and the off-path checks.
        /// </summary>
        private bool hasMazeStarted;
        /// <summary>
        /// Set once at the finish and cleared only by InitializePuzzle. Later Stay events can't
        /// complete the puzzle twice, and Update can't restart it.
        /// </summary>
        private bool hasMazeFinished;
        /// <summary>
        /// True from entering the start collider until the next Exit event handled while it is set.
        /// </summary>
        private bool isOnStartZone;
        
        private ProgressController progressSystem;
        
        private BoxCollider2D startCollider;
        private Camera mainCamera;

        #endregion

        #region METHODS

        public override DEParentPuzzleId ParentPuzzleId => DEParentPuzzleId.T1HallOfMirrors;
        public override List<DEUser> User => new() { DEUser.Halibut };

        #region PIZARRO

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleT1_Step2", DEPizarroSystemTipPriority.Puzzle)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleT1_Step2", DEPizarroSystemTipPriority.Puzzle),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_14", DEPizarroSystemTipPriority.OS)
        };

        #endregion

        public override void OnDestroy()
        {
            // Pairs with AddSubscriber in InitializePuzzle.
            DEImageColliderObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Declared async void so the finish branch can wait one second for the glitch effect. The
        /// caller doesn't await it, so other events keep arriving during that wait.
        /// </summary>
        public async void ReceiveMessage(DEImageColliderEvent deImageColliderEvent)
        {
            if (deImageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Enter)
            {
                // Hard coded string because we don't have many collider events in osEvents.
                if (deImageColliderEvent.TopImageTag == "VirtualMouse" &&
                    deImageColliderEvent.BottomImageTag == startPointColliderName)
                {
                    // Entering the start zone cancels any walk in progress, so the maze always
                    // starts again from here.
                    startCollider = deImageColliderEvent.BottomColliderRef as BoxCollider2D;
                    isOnStartZone = true;
                    hasMazeStarted = false;
                }
                else if (deImageColliderEvent.TopImageTag == "VirtualMouse" &&
                         deImageColliderEvent.BottomImageTag == pizarroJumpScareColliderName
                         && !CavePersistenceRepository.Instance.HasSeenHallOfMirrorsJumpScare() && hasMazeStarted)
                {
                    // Fires only while a walk is in progress and only once per save, because the
                    // seen flag is stored in CavePersistenceRepository.
                    TriggerPizarroJumpScare(deImageColliderEvent);
                }
            }
            else if (deImageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Enter ||
                     deImageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Stay)
            {
                // Only Stay events reach this branch, because Enter events were taken by the first
                // test. The finish is therefore checked on each Stay event while the cursor rests
                // on the finish collider.
                if (deImageColliderEvent.TopImageTag == "VirtualMouse" &&
                    deImageColliderEvent.BottomImageTag == finishLineColliderName && hasMazeStarted &&
                    !hasMazeFinished)
                {
                    // The collider only says the cursor is at the line. The pixel under the
                    // pointer, in the image found by the raycast, decides whether the cursor is
                    // really on the finish lane.
                    PointerEventData eventData = InputController.Instance.GetCurrentVirtualPointerData();
                    List<RaycastResult> results = new();
                    EventSystem.current.RaycastAll(eventData, results);
                    Image image = DEPuzzleHallOfMirrorsStep1.GetCurrentSelectedImageController(results).GetImage();
                    Color pixelColor = image.GetPixelColorAtPoint(image.rectTransform, eventData.position);
                    if (finishLaneColors.AreColorClose(pixelColor, 0.1f))
                    {
                        // Set before the await so that further Stay events during the one-second
                        // delay fail the !hasMazeFinished test.
                        hasMazeFinished = true;
                        AudioController.Instance.ToggleHighPassParameter(0f);
                        AudioController.PlayOneShot(FMODEvents.Instance.hallOfMirrorsFinishMaze);
                        PostProcessingVFXController.Instance.SetDarkChromaticHorizontalGlitchActive(true);
                        // The dark glitch stays on for one second before the cursor is restored
                        // and the puzzle is completed.
                        await UniTask.Delay(TimeSpan.FromSeconds(1));
                        InputController.Instance.SetVirtualCursorImageLock(false);
                        InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                        PostProcessingVFXController.Instance.SetDarkChromaticHorizontalGlitchActive(false);
                        // Completion goes through the ProgressController cached in
                        // InitializePuzzle.
                        progressSystem.SelfCompletePuzzle(this);
                    }
                }
            }
            else
            {
                // Any Exit event is handled here whatever its tags, but it only acts while
                // isOnStartZone is set.
                if (deImageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Exit)
                {
                    if (isOnStartZone)
                    {
                        PointerEventData eventData = InputController.Instance.GetCurrentVirtualPointerData();
                        List<RaycastResult> results = new();
                        EventSystem.current.RaycastAll(eventData, results);
                        ImageViewerController mazeImageController =
                            DEPuzzleHallOfMirrorsStep1.GetCurrentSelectedImageController(results);
                        // Safety check, to reset maze if Virtual Cursor exits starting point without selecting a window
                        if (!mazeImageController || (mazeImageController &&
                                                     !mazeImageController.GetImageFile().file.GetFilepath()
                                                         .Contains(MapFragmentPrefix)))
                        {
                            // Leaving the start zone onto anything other than a map fragment
                            // clears both the zone and the walk, and returns the cursor and audio
                            // to normal.
                            isOnStartZone = false;
                            hasMazeStarted = false;
                            InputController.Instance.SetVirtualCursorImageLock(false);
                            InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                            AudioController.Instance.ToggleHighPassParameter(0f);
                            return;
                        }

                        Image image = mazeImageController.GetImage();
                        Color pixelColor = image.GetPixelColorAtPoint(image.rectTransform, eventData.position);
                        // Leaving the start zone onto a maze color starts the walk. The Steps
                        // cursor is locked in place so later cursor changes don't override it
                        // until a reset.
                        if (validMazeColors.AreColorClose(pixelColor, 0.1f))
                        {
                            isOnStartZone = false;
                            hasMazeStarted = true;
                            InputController.Instance.SetVirtualCursorImage(DECursor.Steps);
                            InputController.Instance.SetVirtualCursorImageLock(true);
                            AudioController.Instance.ToggleHighPassParameter(1f);
                        }
                        else
                        {
                            // Leaving onto a non-maze color leaves the walk unstarted, so the
                            // player must re-enter the start collider.
                            isOnStartZone = false;
                            hasMazeStarted = false;
                            InputController.Instance.SetVirtualCursorImageLock(false);
                            InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                            AudioController.Instance.ToggleHighPassParameter(0f);
                        }
                    }
                }
            }
        }
        private void TriggerPizarroJumpScare(DEImageColliderEvent deImageColliderEvent)
        {
            // The window container sits three parents above the collider. If any link is missing,
            // the scare is skipped without setting the seen flag, so it can fire on a later entry.
            Transform windowContainer = deImageColliderEvent.BottomColliderRef?.transform.parent?.parent?.parent;
            if (!windowContainer)
            {
                return;
            }

            RectTransform rectTransform = windowContainer.GetComponent<RectTransform>();
            // Marked as seen before the message is sent, so later Enter events on this collider
            // don't retrigger it.
            CavePersistenceRepository.Instance.SetHasSeenHallOfMirrorsJumpScare(true);
            AudioController.PlayOneShot(FMODEvents.Instance.hallOfMirrorsPizarroJumpScare);
            // The window's anchored position has its y negated and then the offset added; for
            // example (200, -150) becomes (200, 150) + (600, 50) = (800, 200).
            DEPizarroEvent.Sender.SendSimpleMessageEventWithCustomPosition(pizarroJumpscareDialogId, DEPizarroAnimation.IdleGlitched, WindowSpawningType.TopLeft, rectTransform.anchoredPosition * new Vector2(1,-1) + pizarroJumpScareOffset);
        }

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            // Finds the canvas by name and caches its world camera in mainCamera.
            Canvas windowsCanvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
            mainCamera = windowsCanvas.worldCamera;
            progressSystem = ProgressController.Instance;
            // Subscribing here and resetting the three flags means a replayed puzzle starts with
            // no walk in progress.
            DEImageColliderObserver.Instance.AddSubscriber(this);
            hasMazeStarted = false;
            isOnStartZone = false;
            hasMazeFinished = false;
        }

        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            // CompletePuzzle is not itself an iterator, so the unlock and the window close run as
            // soon as it is called, before the base enumerator is stepped.
            InputController.Instance.SetVirtualCursorImageLock(false);
            // Closes the open Pizarro window, if any, with the close-button animation.
            WindowController spiralPuzzleWindowController =
                DEWindowManager.Instance.GetWindow(DESoftwareType.Pizarro);
            if (spiralPuzzleWindowController)
            {
                spiralPuzzleWindowController.CloseWindow(closeAnimation: DEWindowCloseAnimation.CloseButtonAnimation,
                    skipWindowCallback: false, silentNoEventClose:false);
            }

            return base.CompletePuzzle(isDebug);
        }

        public override void Update()
        {
            if (!DEWindowManager.Instance.GetWindow(mazeEntranceFilePath))
            {
                return;
            }

            // First phase: the cursor is in the start zone without a Steps cursor. When the
            // pointer is on a maze color over an Image-tagged object, the StepsIdle cursor is
            // shown and the start sound plays. Because the cursor then changes, this phase stops
            // matching, so the sound plays once each time the zone is armed.
            if (isOnStartZone && InputController.Instance.GetVirtualCursorImage() != DECursor.StepsIdle &&
                InputController.Instance.GetVirtualCursorImage() != DECursor.Steps)
            {
                PointerEventData eventData = InputController.Instance.GetCurrentVirtualPointerData();
                List<RaycastResult> results = new();
                EventSystem.current.RaycastAll(eventData, results);
                ImageViewerController mazeImageController =
                    DEPuzzleHallOfMirrorsStep1.GetCurrentSelectedImageController(results);
                if (!mazeImageController || (mazeImageController &&
                                             !mazeImageController.GetImageFile().file.GetFilepath()
                                                 .Contains(MapFragmentPrefix)))
                {
                    // With no maze image under the pointer, nothing changes this frame.
                    return;
                }

                Image image = mazeImageController.GetImage();
                Color pixelColor = image.GetPixelColorAtPoint(image.rectTransform, eventData.position);
                if (validMazeColors.AreColorClose(pixelColor, 0.1f) && IsMouseOnImageBody(results))
                {
                    InputController.Instance.SetVirtualCursorImage(DECursor.StepsIdle);
                    AudioController.PlayOneShot(FMODEvents.Instance.hallOfMirrorsStartMaze);
                    AudioController.Instance.ToggleHighPassParameter(1f);
                }
            }
            else
            {
                // Second phase: the cursor is still in the start zone with a Steps cursor.
                // Drifting off the maze colors on a fragment image drops back to the default
                // cursor, which lets the first phase re-arm on the next frame. isOnStartZone stays
                // set.
                if (isOnStartZone && (InputController.Instance.GetVirtualCursorImage() ==
                                      DECursor.StepsIdle ||
                                      InputController.Instance.GetVirtualCursorImage() ==
                                      DECursor.Steps))
                {
                    PointerEventData afterImageEventData = InputController.Instance.GetCurrentVirtualPointerData();
                    List<RaycastResult> afterImageResults = new();
                    EventSystem.current.RaycastAll(afterImageEventData, afterImageResults);
                    ImageViewerController imageMazeImageController =
                        DEPuzzleHallOfMirrorsStep1.GetCurrentSelectedImageController(afterImageResults);
                    if (!imageMazeImageController || (imageMazeImageController &&
                                                      !imageMazeImageController.GetImageFile().file.GetFilepath()
                                                          .Contains(MapFragmentPrefix)))
                    {
                        return;
                    }

                    Image gradientImage = imageMazeImageController.GetImage();
                    Color gradientImageColor = gradientImage.GetPixelColorAtPoint(gradientImage.rectTransform,
                        afterImageEventData.position);
                    if (validMazeColors.AreColorClose(gradientImageColor, 0.1f))
                    {
                        return;
                    }

                    InputController.Instance.SetVirtualCursorImageLock(false);
                    InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                    AudioController.Instance.ToggleHighPassParameter(0f);
                    return;
                }


                // Third phase: walking. Stepping onto a non-maze color on the image body shakes
                // the image's window and restarts. Finish or red pixels count as on the path, and
                // hasMazeFinished stops restarts after completion.
                if (hasMazeStarted)
                {
                    PointerEventData eventData = InputController.Instance.GetCurrentVirtualPointerData();
                    List<RaycastResult> results = new();
                    EventSystem.current.RaycastAll(eventData, results);
                    ImageViewerController mazeImageController =
                        DEPuzzleHallOfMirrorsStep1.GetCurrentSelectedImageController(results);
                    if (!mazeImageController || (mazeImageController &&
                                                 !mazeImageController.GetImageFile().file.GetFilepath()
                                                     .Contains(MapFragmentPrefix)))
                    {
                        return;
                    }

                    Image image = mazeImageController.GetImage();
                    Color pixelColor = image.GetPixelColorAtPoint(image.rectTransform, eventData.position);
                    if (!validMazeColors.AreColorClose(pixelColor, 0.1f) && IsMouseOnImageBody(results) && !hasMazeFinished)
                    {
                        if (mazeImageController)
                        {
                            // The shake comes from the WindowController on the same object as the
                            // image viewer.
                            mazeImageController.gameObject.GetComponent<WindowController>().ShakeWindow();
                        }

                        RestartMaze();
                    }
                }
            }
        }

        private bool IsMouseOnImageBody(List<RaycastResult> raycastResults)
        {
            // True when any raycast hit carries the Image tag; false for an empty list.
            return raycastResults.Any(result => result.gameObject.CompareTag("Image"));
        }

        /// <summary>
        /// Clears only hasMazeStarted. isOnStartZone was already cleared when the walk began, so
        /// the player must re-enter the start collider to try again.
        /// </summary>
        private void RestartMaze()
        {
            InputController.Instance.SetVirtualCursorImageLock(false);
            InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            AudioController.Instance.ToggleHighPassParameter(0f);
            AudioController.PlayOneShot(FMODEvents.Instance.hallOfMirrorsIncorrectPath);
            hasMazeStarted = false;
        }

        public void TestPizarroJumpScare()
        {

        }
        
        #endregion
    }
}
