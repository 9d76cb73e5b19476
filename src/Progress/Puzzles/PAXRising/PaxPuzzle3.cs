/*
 * Runs a showcase maze puzzle driven by terminal commands and image-collider events. A command
 * with the argument absent adds three maze fragment files, once only. When every fragment overlaps
 * its matching slot by at least 90 percent, an image transition merges them and their windows
 * close. Leaving the start zone onto a maze-colored pixel starts a run: Update then samples the
 * pixel under the virtual cursor, and on an off-maze color over an image body it shakes the window
 * and moves the cursor back beside the start collider. Reaching the finish line reveals an image,
 * and the argument aleph completes the puzzle three seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Event;
using DEInput;
using Desktop;
using OS;
using OS.Daemon;
using Program;
using Progress.SaveData.ShowcaseDemo;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Windows;
using FMODEvents = Audio.FMODEvents;

namespace Progress.Puzzles.PAXRising
{
    namespace Progress.Puzzles.PAXRising
    {
        [CreateAssetMenu(fileName = "PaxPuzzle3", menuName = "DEPuzzle/Showcase/PaxPuzzle3")]
        public class PaxPuzzle3 : DEPuzzle, IDESubscriber<DEImageColliderEvent>, IDESubscriber<DETerminalEvent>
        {
            /// <summary>
            /// Update does nothing unless a window for this file is open.
            /// </summary>
            private const string MazeEntranceFilePath = "puzzle3/viewFromTheTop.img";

            private const string PizarroJumpScareColliderName = "PizarroJumpScare";
            private const string StartPointColliderName = "SecondStartLine";
            private const string FinishLineColliderName = "SecondFinishLine";
            private const string MazeFragmentSlot1 = "maze1Slot";
            private const string MazeFragmentSlot2 = "maze2Slot";
            private const string MazeFragmentSlot3 = "maze3Slot";
            /// <summary>
            /// Fragments pair with slots by number in IsCorrectImageOnSlot, so fragment file 3
            /// belongs in slot 1, file 1 in slot 2 and file 2 in slot 3.
            /// </summary>
            private const string MazeFragment1 = "puzzle3/mazeFragment3.img";
            private const string MazeFragment2 = "puzzle3/mazeFragment1.img";
            private const string MazeFragment3 = "puzzle3/mazeFragment2.img";
            private const string AlephArgument = "aleph";
            private const string AbsentArgument = "absent";

            private static readonly Color MazeColor = new Color32(11, 250, 244, 255); // darker light blue
            private static readonly Color StartSectionColor = new Color32(23, 200, 19, 255); // green
            private static readonly Color FinishSectionColor = new Color32(230, 57, 18, 255); // red

            /// <summary>
            /// Sampled pixels are compared against these with a 0.1 tolerance through
            /// AreColorClose; any other color counts as off the maze.
            /// </summary>
            private static readonly HashSet<Color> ValidMazeColors = new HashSet<Color>
            {
                MazeColor,
                StartSectionColor,
                FinishSectionColor,
            };

            public override List<DEUser> User => new List<DEUser> { DEUser.ShowcaseDemoUser };

            /// <summary>
            /// Registered in InitializePuzzle as extra Yell and Chant command parameters.
            /// </summary>
            [SerializeField] private List<string> yellCommandParameterIds;
            [SerializeField] private List<string> chantCommandParameterIds;
            /// <summary>
            /// All three are started together on the first absent argument.
            /// </summary>
            [SerializeField] private DEFileAddAction addMazePieceAction1;
            [SerializeField] private DEFileAddAction addMazePieceAction2;
            [SerializeField] private DEFileAddAction addMazePieceAction3;
            /// <summary>
            /// Executed when the cursor reaches the finish line during a run.
            /// </summary>
            [SerializeField] private DEImageTransitionAction revealAlephImageTransitionAction;
            /// <summary>
            /// Executed once all three fragments are placed; the fragment windows close after it.
            /// </summary>
            [SerializeField] private DEImageTransitionAction mergeMazeImageTransitionAction;
            /// <summary>
            /// Minimum seconds between pixel samples in Update; at 60 frames per second each frame
            /// adds about 0.0167, which already exceeds 0.01, so every frame samples.
            /// </summary>
            [SerializeField] private float sampleRaycastRate = 0.01f;

            /// <summary>
            /// The normalized overlap a fragment needs with its slot to count as placed.
            /// </summary>
            private readonly float intersectionThreshold = 0.9f;

            /// <summary>
            /// Stops the absent argument from adding the fragment files again within one
            /// initialization.
            /// </summary>
            private bool didYellAbsent;
            /// <summary>
            /// Time gathered toward the next sample; it is reset at the end of Update, but not when
            /// the cursor is over no image viewer.
            /// </summary>
            private float elapsedTime;
            /// <summary>
            /// True from a valid exit out of the start zone until the finish line, an off-maze
            /// pixel or an exit off the image.
            /// </summary>
            private bool hasMazeStarted;
            private bool hasTriggeredPizarroJumpscare;
            /// <summary>
            /// Set on entering the start collider; the next collider exit decides whether a run
            /// begins.
            /// </summary>
            private bool isOnStartZone;
            private bool hasMergedMazeFragments;
            /// <summary>
            /// Keyed by fragment file path; CheckFragments merges once every value is true.
            /// </summary>
            private Dictionary<string, bool> areMazeFragmentsInPosition = new ();
            /// <summary>
            /// Captured on entering the start zone; RestartMaze places the cursor relative to its
            /// bounds.
            /// </summary>
            private BoxCollider2D startCollider;

            public override void OnDestroy()
            {
                // Removes the subscriptions added in InitializePuzzle.
                DEImageColliderObserver.Instance.DeleteSubscriber(this);
                DETerminalObserver.Instance.DeleteSubscriber(this);
            }

            public void ReceiveMessage(DEImageColliderEvent deImageColliderEvent)
            {
                switch (deImageColliderEvent.ImageColliderEventType)
                {
                    // Branches are tested in order, so an event that matches the start or finish
                    // collider never reaches the fragment or jumpscare checks.
                    case DEImageColliderEventType.Start:
                        if (deImageColliderEvent.TopImageTag == "VirtualMouse" &&
                            deImageColliderEvent.BottomImageTag == StartPointColliderName)
                        {
                            Debug.Log("Got into StartZone");
                            // The as cast yields null if the collider is not a BoxCollider2D.
                            startCollider = deImageColliderEvent.BottomColliderRef as BoxCollider2D;
                            isOnStartZone = true;
                        }
                        else if (deImageColliderEvent.TopImageTag == "VirtualMouse" &&
                                 deImageColliderEvent.BottomImageTag == FinishLineColliderName && hasMazeStarted)
                        {
                            // Ending the run resets the cursor and the high-pass filter before the
                            // reveal transition starts.
                            hasMazeStarted = false;
                            InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                            AudioController.Instance.ToggleHighPassParameter(0);
                            DECoroutineRunner.Run(revealAlephImageTransitionAction.Execute());
                        }
                        // Fragment + Slot
                        else if (deImageColliderEvent.NormalizedOverlap >= intersectionThreshold &&
                                 IsCorrectImageOnSlot(deImageColliderEvent.TopImageFilePath, deImageColliderEvent.BottomImageTag))
                        {
                            // Start and Stay both mark placement, so a fragment dropped onto its
                            // slot counts at once, and one slid in later counts on its next Stay.
                            areMazeFragmentsInPosition[deImageColliderEvent.TopImageFilePath] = true;
                            CheckFragments();
                        }
                        // Mouse + Pizarro Jumpscare
                        else if (deImageColliderEvent.TopImageTag == "VirtualMouse" &&
                                 deImageColliderEvent.BottomImageTag == PizarroJumpScareColliderName && hasMazeStarted &&
                                 !hasTriggeredPizarroJumpscare)
                        {
                            // Shown at most once per initialization, and only while a run is in
                            // progress.
                            DEPizarroEvent.Sender.SendSimpleMessageEvent(
                                "ShowcaseDemoUser_Misc_PRT2",
                                DEPizarroAnimation.Glitching
                            );
                            hasTriggeredPizarroJumpscare = true;
                        }
                        break;
                    case DEImageColliderEventType.Stay:
                        // Fragment + Slot (Stays means the image is not tweening, so it is in position)
                        if (deImageColliderEvent.NormalizedOverlap >= intersectionThreshold &&
                            IsCorrectImageOnSlot(deImageColliderEvent.TopImageFilePath, deImageColliderEvent.BottomImageTag))
                        {
                            areMazeFragmentsInPosition[deImageColliderEvent.TopImageFilePath] = true;
                            CheckFragments();
                        }
                        break;
                    case DEImageColliderEventType.Exit:
                        // Fragment + Slot
                        if (IsCorrectImageOnSlot(deImageColliderEvent.TopImageFilePath, deImageColliderEvent.BottomImageTag))
                        {
                            // Any exit from the matching slot unmarks the fragment, whatever the
                            // overlap; once merged, CheckFragments will not start the merge again.
                            areMazeFragmentsInPosition[deImageColliderEvent.TopImageFilePath] = false;
                        }
                        // When you exit the Maze, we do not care if you entered or exited through the door
                        else if (isOnStartZone)
                        {
                            // Note: This is because we on Frame 1, which means the raycast is not done yet
                            // The event order of the collider events is not guaranteed
                            var pointerData = InputController.Instance.GetCurrentVirtualPointerData();
                            // The raycast finds what lies under the virtual pointer now, so the
                            // decision doesn't depend on the order of the collider events.
                            var raycastResults = new List<RaycastResult>();
                            EventSystem.current.RaycastAll(pointerData, raycastResults);
                            var imageViewerController = DEPuzzleHallOfMirrorsStep1.GetCurrentSelectedImageController(raycastResults);
                            // With no image viewer under the cursor, the exit left the image, so
                            // the run is cancelled and the cursor and filter are reset.
                            if (!imageViewerController)
                            {
                                isOnStartZone = false;
                                hasMazeStarted = false;
                                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                                AudioController.Instance.ToggleHighPassParameter(0);
                                break;
                            }

                            // Reads the image pixel under the pointer's screen position to decide
                            // whether the exit landed on the maze.
                            var image = imageViewerController.GetImage();
                            var maybeBackgroundColor =
                                Utils.DEColorExtensions.GetPixelColorAtPoint(image, image.rectTransform, pointerData.position);

                            // The only colors available in the Maze are: Gray, Light Blue, Green, Red
                            // Starting the maze is only allowed with light blue, green, red
                            if (ValidMazeColors.AreColorClose(maybeBackgroundColor, 0.1f))
                            {
                                Debug.Log("Starting Maze");
                                isOnStartZone = false;
                                hasMazeStarted = true;
                                InputController.Instance.SetVirtualCursorImage(DECursor.Steps);
                                AudioController.Instance.ToggleHighPassParameter(1);
                            }
                            else
                            {
                                // An exit onto a non-maze pixel also clears the start-zone flag,
                                // so the player must enter the start collider again.
                                isOnStartZone = false;
                                hasMazeStarted = false;
                                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                                AudioController.Instance.ToggleHighPassParameter(0);
                            }
                        }
                        break;
                }
            }

            public void ReceiveMessage(DETerminalEvent deEvent)
            {
                // Only sent commands with a non-blank argument count; the command type itself is
                // not checked.
                if (deEvent.EventType != DETerminalEventType.DidSendCommand
                    || string.IsNullOrWhiteSpace(deEvent.CommandArgument))
                {
                    return;
                }


                // Arguments match ignoring case, so ALEPH or Aleph finishes the puzzle too.
                if (string.Equals(deEvent.CommandArgument, AlephArgument, StringComparison.OrdinalIgnoreCase))
                {
                    // The countdown event, end sound, sound stop and analytics capture all happen
                    // at once; completion waits three seconds in TriggerCompletePuzzle.
                    DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FinishCountDown));
                    AudioController.PlayOneShot(FMODEvents.Instance.countdownEnd);
                    AudioController.Instance.StopAllSound();

                    // Send analytics
                    DaemonSystemDataController.CaptureData(DEDaemonMetric.CompletedShowcaseDemo, true);

                    DECoroutineRunner.Run(TriggerCompletePuzzle());
                }
                else if (string.Equals(deEvent.CommandArgument, AbsentArgument, StringComparison.OrdinalIgnoreCase))
                {
                    if (didYellAbsent)
                    {
                        return;
                    }

                    // The three file additions are started together rather than one after another.
                    DECoroutineRunner.Run(addMazePieceAction1.Execute());
                    DECoroutineRunner.Run(addMazePieceAction2.Execute());
                    DECoroutineRunner.Run(addMazePieceAction3.Execute());
                    AudioController.PlayOneShot(FMODEvents.Instance.yellAbsentJingle);
                    didYellAbsent = true;
                }
            }

            public override void InitializePuzzle()
            {
                base.InitializePuzzle();

                // Adds the serialized parameter ids as extra Yell and Chant options in the
                // showcase save data.
                ShowcaseDemoPersistenceRepository.Instance.AddCustomAvailableCommands(
                    new Dictionary<TerminalSO.TerminalCommandType, List<string>>
                    {
                        { TerminalSO.TerminalCommandType.Yell, yellCommandParameterIds },
                        { TerminalSO.TerminalCommandType.Chant, chantCommandParameterIds }
                    }
                );

                // Run flags and fragment placement are reset here, so reinitializing starts the
                // maze, fragments and absent command over.
                hasTriggeredPizarroJumpscare = false;
                DEImageColliderObserver.Instance.AddSubscriber(this);
                DETerminalObserver.Instance.AddSubscriber(this);
                hasMazeStarted = false;
                isOnStartZone = false;
                didYellAbsent = false;
                hasMergedMazeFragments = false;
                // Every fragment starts unplaced; the keys must match the TopImageFilePath values
                // that the collider events carry.
                areMazeFragmentsInPosition = new Dictionary<string, bool>
                {
                    { MazeFragment1, false },
                    { MazeFragment2, false },
                    { MazeFragment3, false }
                };
            }

            public override void Update()
            {
                // If we're not on the door image yet, skip
                if (!DEWindowManager.Instance.GetWindow(MazeEntranceFilePath))
                {
                    return;
                }

                // Example: with a 0.01 rate and 0.004-second frames, the sum reaches 0.008 on the
                // second frame and skips, then 0.012 on the third frame and samples.
                elapsedTime += Time.deltaTime;
                if (elapsedTime < sampleRaycastRate)
                {
                    return;
                }

                // If the maze has started, we monitor the mouse to check whether we are on a background or drawing
                if (hasMazeStarted)
                {
                    var pointerData = InputController.Instance.GetCurrentVirtualPointerData();
                    var raycastResults = new List<RaycastResult>();
                    EventSystem.current.RaycastAll(pointerData, raycastResults);
                    var imageViewerController = DEPuzzleHallOfMirrorsStep1.GetCurrentSelectedImageController(raycastResults);

                    // If there is no ImageViewerController, then we are in colliders from the Desktop, no further action is needed
                    if (imageViewerController == null)
                    {
                        // Returning here keeps elapsedTime, so the next frame samples again at
                        // once.
                        return;
                    }

                    // Check if we get the color of a valid maze
                    var image = imageViewerController.GetImage();
                    Color maybeBackgroundColor = Utils.DEColorExtensions.GetPixelColorAtPoint(image, image.rectTransform, pointerData.position);
                    // An off-maze color restarts the run only when some raycast hit is tagged
                    // Image.
                    if (!ValidMazeColors.AreColorClose(maybeBackgroundColor, 0.1f) && IsMouseOnImageBody(raycastResults))
                    {
                        imageViewerController?.gameObject.GetComponent<WindowController>().ShakeWindow();
                        RestartMaze();
                    }
                }

                elapsedTime = 0;
            }

            /// <summary>
            /// Waits three seconds after the aleph argument, then completes the puzzle and shows
            /// the closing message.
            /// </summary>
            private IEnumerator TriggerCompletePuzzle()
            {
                yield return new WaitForSeconds(3);
                ProgressController.Instance.SelfCompletePuzzle(this);
                DEPizarroEvent.Sender.SendSimpleMessageEvent(
                    "ShowcaseDemoUser_Cutscene_NoTimerEnd",
                    DEPizarroAnimation.PuzzleBeat);
            }

            /// <summary>
            /// hasMergedMazeFragments keeps the merge from starting again on later Stay events once
            /// every fragment is placed.
            /// </summary>
            private void CheckFragments()
            {
                if (!hasMergedMazeFragments && areMazeFragmentsInPosition.Values.All(value => value))
                {
                    hasMergedMazeFragments = true;
                    DECoroutineRunner.Run(MergingMazeFragments());
                }
            }

            private IEnumerator MergingMazeFragments()
            {
                yield return DECoroutineRunner.Run(mergeMazeImageTransitionAction.Execute());
                // Each fragment window must still be open here, because CloseWindow is called on
                // every result without a null check.
                var window1 = DEWindowManager.Instance.GetWindow(MazeFragment1);
                var window2 = DEWindowManager.Instance.GetWindow(MazeFragment2);
                var window3 = DEWindowManager.Instance.GetWindow(MazeFragment3);
                window1.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                window2.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                window3.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }

            private static bool IsFileMazeFragment(string filePath)
            {
                return filePath == MazeFragment1 ||
                       filePath == MazeFragment2 ||
                       filePath == MazeFragment3;
            }

            /// <summary>
            /// Pairs each fragment path with exactly one slot tag; any other pairing, including a
            /// fragment on the wrong slot, returns false.
            /// </summary>
            private static bool IsCorrectImageOnSlot(string topImageFileName, string bottomColliderTag)
            {
                return topImageFileName == MazeFragment1 && bottomColliderTag == MazeFragmentSlot1 ||
                       topImageFileName == MazeFragment2 && bottomColliderTag == MazeFragmentSlot2 ||
                       topImageFileName == MazeFragment3 && bottomColliderTag == MazeFragmentSlot3;
            }

            /// <summary>
            /// True if any raycast hit carries the Image tag.
            /// </summary>
            private static bool IsMouseOnImageBody(List<RaycastResult> raycastResults)
            {
                return raycastResults.Any(result => result.gameObject.CompareTag("Image"));
            }

            private void RestartMaze()
            {
                // Targets a point one collider width left of the start collider's center,
                // converted to screen space for the virtual cursor; a collider 2 wide centered at
                // x 5 gives x 3 before conversion.
                var worldToScreenPointOffset = new Vector3(-startCollider.size.x, 0, 0);
                var worldToScreenPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, startCollider.bounds.center + worldToScreenPointOffset);
                InputController.Instance.SetVirtualCursorPosition(new Vector2(worldToScreenPosition.x, worldToScreenPosition.y));
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
                AudioController.Instance.ToggleHighPassParameter(0);
                // Only the run flag is cleared here; isOnStartZone is already false, so a new run
                // needs a fresh entry into the start collider.
                hasMazeStarted = false;
            }
        }
    }
}
