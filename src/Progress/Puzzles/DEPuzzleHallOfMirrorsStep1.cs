/*
 * Runs a maze drawn on a map fragment image, played by moving the virtual pointer. Collider events
 * from DEImageColliderObserver start a run when the pointer leaves the start line onto a path
 * colour, and finish it when the pointer reaches a finish lane colour. Between those events,
 * Update samples the pixel under the pointer each frame and fails the run when the pointer is on
 * the maze image but off the path. The three flags are the only state: InitializePuzzle clears
 * them, and the cursor lock and high-pass audio follow whether a run is in progress.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using Desktop;
using DEInput;
using Event;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Progress.Puzzles
{
    /// <summary>
    /// The first maze of the Hall of Mirrors: walk the virtual mouse from the start line to the finish line of the map
    /// fragment without leaving the maze's path. The next steps reuse its look-up of the image under the pointer.
    /// </summary>
    [CreateAssetMenu(fileName = "T2HallOfMirrors_Step1",
        menuName = "DEPuzzle/Halibut/Temple/T2HallOfMirrors_Step1")]
    public class DEPuzzleHallOfMirrorsStep1 : DEPuzzle, IDESubscriber<DEImageColliderEvent>
    {
        /// <summary>
        /// Compared with BottomImageTag on collider events, so each must equal the collider's tag
        /// exactly.
        /// </summary>
        [SerializeField] private string startPointColliderName = "FirstStartLine";
        [SerializeField] private string finishLineColliderName = "FirstFinishLine";

        private const string MapFragmentPrefix = "mapFragment";
        /// <summary>
        /// Passed with every colour check to DEColorExtensions.AreColorClose.
        /// </summary>
        private const float ColorTolerance = 0.1f;
        /// <summary>
        /// Includes both finish lane colours, so the pointer on the red finish lane still counts as
        /// on the path and does not fail the run.
        /// </summary>
        private static readonly Color[] validMazeColors =
        {
            new Color32(11, 250, 244, 255), new Color32(23, 200, 19, 255), new Color32(242, 46, 5, 255), Color.red
        };
        private static readonly Color[] finishLaneColors = { new Color32(242, 46, 5, 255), Color.red };

        /// <summary>
        /// True from entering the start line until leaving it; only a leave with this set can start
        /// a run.
        /// </summary>
        private bool isOnStartZone;
        /// <summary>
        /// True while a run is being walked; Update checks the path only while it is set.
        /// </summary>
        private bool hasMazeStarted;
        /// <summary>
        /// Set once on completion; the finish case and Update both require it false, so the puzzle
        /// completes once.
        /// </summary>
        private bool hasMazeFinished;

        public override DEParentPuzzleId ParentPuzzleId => DEParentPuzzleId.T1HallOfMirrors;
        public override List<DEUser> User => new() { DEUser.Halibut };

        /// <summary>
        /// The image viewer window topmost under the pointer, or null when the pointer is over none.
        /// </summary>
        public static ImageViewerController GetCurrentSelectedImageController(List<RaycastResult> raycastResults)
        {
            foreach (RaycastResult raycastResult in raycastResults)
            {
                ImageViewerController imageViewerController = raycastResult.gameObject.GetComponentInParent<ImageViewerController>();
                if (imageViewerController)
                {
                    return imageViewerController;
                }
            }

            return null;
        }

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEImageColliderObserver.Instance.AddSubscriber(this);
            isOnStartZone = false;
            hasMazeStarted = false;
            hasMazeFinished = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEImageColliderObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEImageColliderEvent deImageColliderEvent)
        {
            // Only collisions where the virtual mouse is the moving image matter; any other pair
            // is ignored.
            if (deImageColliderEvent.TopImageTag != "VirtualMouse")
            {
                return;
            }

            bool isStartLine = deImageColliderEvent.BottomImageTag == startPointColliderName;
            switch (deImageColliderEvent.ImageColliderEventType)
            {
                case DEImageColliderEventType.Enter when isStartLine:
                    // Coming back onto the start line ends any run in progress, so the next run
                    // begins when the pointer leaves the line again.
                    isOnStartZone = true;
                    hasMazeStarted = false;
                    break;
                // Stay is matched as well as Enter, so the pixel test repeats while the pointer is
                // on the finish collider, until it lands on a finish lane colour.
                case DEImageColliderEventType.Enter or DEImageColliderEventType.Stay
                    when deImageColliderEvent.BottomImageTag == finishLineColliderName && hasMazeStarted && !hasMazeFinished:
                    if (IsPointerOnMazeColor(finishLaneColors, out _, out _))
                    {
                        hasMazeFinished = true;
                        SetMazeCursor(false);
                        AudioController.PlayOneShot(FMODEvents.Instance.hallOfMirrorsFinishMaze);
                        ProgressController.Instance.SelfCompletePuzzle(this);
                    }
                    break;
                case DEImageColliderEventType.Exit when isStartLine && isOnStartZone:
                    isOnStartZone = false;
                    // The run starts only if the pointer leaves onto a path colour. Leaving onto
                    // the background gives false, and the default, unlocked cursor.
                    hasMazeStarted = IsPointerOnMazeColor(validMazeColors, out _, out _);
                    SetMazeCursor(hasMazeStarted);
                    break;
            }
        }

        public override void Update()
        {
            // Returns unless a run is active and the pointer is on a map fragment's image body but
            // off every path colour. A pointer that has left the maze window entirely gives a null
            // controller, so it does not fail the run.
            if (!hasMazeStarted || hasMazeFinished || IsPointerOnMazeColor(validMazeColors, out ImageViewerController mazeImageController, out bool isOnImageBody)
                || !mazeImageController || !isOnImageBody)
            {
                return;
            }

            // Shakes the window that holds the maze image, found through a component on the
            // viewer's game object.
            mazeImageController.GetComponent<WindowController>().ShakeWindow();
            AudioController.PlayOneShot(FMODEvents.Instance.hallOfMirrorsIncorrectPath);
            // Ends the run, so the player has to return to the start line and leave it again.
            hasMazeStarted = false;
            SetMazeCursor(false);
        }

        private static bool IsPointerOnMazeColor(IEnumerable<Color> colors, out ImageViewerController mazeImageController, out bool isOnImageBody)
        {
            // Raycasts at the virtual pointer's position, not at the hardware mouse.
            PointerEventData eventData = InputController.Instance.GetCurrentVirtualPointerData();
            List<RaycastResult> results = new();
            EventSystem.current.RaycastAll(eventData, results);
            mazeImageController = GetCurrentSelectedImageController(results);
            // Computed from all hits before the map fragment filter, so it is true for any object
            // tagged "Image" under the pointer.
            isOnImageBody = results.Any(result => result.gameObject.CompareTag("Image"));
            // Any image file whose path contains "mapFragment" counts as a maze; every other image
            // viewer is treated like no maze.
            if (!mazeImageController || !mazeImageController.GetImageFile().file.GetFilepath().Contains(MapFragmentPrefix))
            {
                // Cleared so callers never see a viewer that is not a maze; Update then returns
                // early.
                mazeImageController = null;
                return false;
            }

            Image image = mazeImageController.GetImage();
            // Samples the image's pixel at the pointer's screen position, through the image's own
            // RectTransform.
            Color pixelColor = DEColorExtensions.GetPixelColorAtPoint(image, image.rectTransform, eventData.position);
            return DEColorExtensions.AreColorClose(colors, pixelColor, ColorTolerance);
        }

        private static void SetMazeCursor(bool isWalkingMaze)
        {
            // Unlocks before changing the image, then locks again only when a run is starting. The
            // steps cursor stays locked while walking, and the default cursor is left unlocked.
            InputController.Instance.SetVirtualCursorImageLock(false);
            InputController.Instance.SetVirtualCursorImage(isWalkingMaze ? DECursor.Steps : DECursor.Default);
            InputController.Instance.SetVirtualCursorImageLock(isWalkingMaze);
            // The high-pass parameter is 1 while walking and 0 otherwise.
            AudioController.Instance.ToggleHighPassParameter(isWalkingMaze ? 1f : 0f);
        }
    }
}
