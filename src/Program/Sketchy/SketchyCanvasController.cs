/*
 * Turns pointer input into pixels on a Texture2D shown by a RawImage. Pen, eraser and airbrush
 * strokes are painted each frame in Update between ClickStarted and ClickEnded, while fills and
 * shape stamps are applied at once on the click. Every finished stroke, fill or stamp pushes a
 * full-pixel snapshot onto a capped list, and Undo and Redo walk that list by index. A mode set
 * from outside changes the rules: broken-circuit strokes are checked against a mask and a list of
 * remaining colors, mannequin and nonogram fills are limited by masks and reset from a saved PNG,
 * nonogram completion compares the canvas to the mask, and dirty-window changes are broadcast as
 * raw texture data. The tool is copied from the toolbox only when the pointer enters the canvas,
 * and the surface size is read in Start, so the texture, mode, file and mask setters need to run
 * before drawing starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using DEInput;
using Desktop;
using Event;
using Models;
using Progress;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using SODefinitions.Cursor;
using StringConstants;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Windows;
using Random = UnityEngine.Random;

namespace Program.Sketchy
{
    public class SketchyCanvasController : SerializedMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Radius in pixels of each dot painted by DrawCircle; half of it becomes
        /// minDistanceToDraw, the step used to fill gaps between pointer samples.
        /// </summary>
        [SerializeField]
        public int strokeWidth;
        private const float PER_CHANNEL_TOLERANCE = 5f / 255f; // Closer RGB channels
        /// <summary>
        /// Passed to AreColorCloseManhattan in the broken-circuit checks; 15/255 expresses 15 steps
        /// of an 8-bit channel on Unity's 0 to 1 color scale.
        /// </summary>
        private const float MANHATTAN_TOLERANCE = 15f / 255f; // Allow slight deviation

        /// <summary>
        /// Edge lengths in pixels for shape stamps; GetStampSizeForShape returns the small and
        /// large values directly and 48 for medium or unknown sizes.
        /// </summary>
        private const int STAMP_SIZE_SMALL = 24;
        private const int STAMP_SIZE_MEDIUM = 48;
        private const int STAMP_SIZE_LARGE = 64;
        
        // Fallback to medium size if config not found
        private const int stamp_FALLBACK_SIZE = 48;

        /// <summary>
        /// Width in pixels of the border that DrawCircle clamps into and that FillArea's scans stop
        /// at; StampTexture ignores it and only skips pixels outside the texture.
        /// </summary>
        [SerializeField]
        private int canvasPadding = 2;

        [SerializeField]
        public Color strokeColor;

        [SerializeField]
        private RectTransform drawSurfaceRectTransform;

        /// <summary>
        /// Chance that a single paint attempt under the airbrush is skipped: an attempt paints only
        /// when Random.value exceeds it, so 0.30 paints about 70% of attempts.
        /// </summary>
        [SerializeField]
        private float airBrushRandomizedProbability = 0.30f;

        [SerializeField]
        private RawImage canvasImage;

        [SerializeField]
        private WindowController windowControllerRef;

        [SerializeField]
        private SketchyToolboxController sketchyToolboxController;

        [SerializeField]
        private SketchyController sketchyController;

        /// <summary>
        /// Stamp texture per shape; ClickStarted indexes it directly, so a selected shape with no
        /// entry, None included, makes the Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        [HeaderAttribute("Shapes References")]
        [OdinSerialize]
        [SerializeField]
        private Dictionary<DESketchyShapeType, Texture2D> shapeDictionary = new Dictionary<DESketchyShapeType, Texture2D>();

        /// <summary>
        /// Texture every tool writes into; it is created in Start or supplied by SetDrawingTexture,
        /// and SetPixel changes only show once Apply is called.
        /// </summary>
        private Texture2D drawSurfaceTexture;
        /// <summary>
        /// Size of the draw surface rect read in Start; DrawCircle clamps against these and
        /// ClickStarted uses the height to turn local y into a row, while GetDrawSurfaceDimensions
        /// prefers the texture's own size once a texture exists.
        /// </summary>
        private float drawSurfaceWidth;
        private float drawSurfaceHeight;
        /// <summary>
        /// True only between a ClickStarted that arms a stroke and the ClickEnded that ends it;
        /// Update does nothing to the texture while it is false.
        /// </summary>
        private bool isDrawing;
        private Vector2 localPointerPosition;
        /// <summary>
        /// Screen position of the previous frame's sample; Vector2.zero means no sample yet, so a
        /// pointer exactly at the screen origin is also treated as a fresh start.
        /// </summary>
        private Vector2 lastMousePosition;
        /// <summary>
        /// Half the stroke width, set in Start; gaps over twice this value are filled with
        /// interpolated dots spaced about this far apart.
        /// </summary>
        private float minDistanceToDraw;

        private DEInput.InputController inputController;
        private PlayerControls playerControls;
        /// <summary>
        /// Stays true unless SetDrawingTexture runs before Start, in which case Start keeps the
        /// supplied texture instead of creating and clearing a blank one.
        /// </summary>
        private bool isNewCanvas = true;

        private Material cachedStandardMaterial;
        
        /// <summary>
        /// Pointer data from the input controller, refreshed in Update and in each click handler;
        /// only its screen position is read.
        /// </summary>
        private PointerEventData virtualMousePosition;
        private Camera mainCamera;

        /// <summary>
        /// Tool and shape copied from the toolbox in SetCanvasToolCursor, so a change in the
        /// toolbox takes effect the next time the pointer enters the canvas; the Shape click path
        /// also refreshes the shape.
        /// </summary>
        private DESketchyTool currentSelectedTool;
        private DESketchyShapeType currentSelectedShape;
        public bool updateCursorColor;

        [HeaderAttribute("Undo & Redo Settings")]
        [SerializeField]
        private int maxAmountOfStrokesInCache = 30;
        /// <summary>
        /// Full-pixel snapshots in order; index 0 is the state undo cannot go past,
        /// currentSnapshotIndex points at the snapshot the canvas shows, and entries after it are
        /// what Redo can reach.
        /// </summary>
        private List<DESketchySnapshot> sketchySnapshots;
        private DESketchySnapshot currentSnapshot;

        private int currentSnapshotIndex;
        /// <summary>
        /// Set once a freehand frame painted or a fill or stamp click ran; ClickEnded records a
        /// snapshot and marks unsaved changes only when it is set, then clears it.
        /// </summary>
        private bool didDraw;
        
        private DESketchyMode sketchyMode;
        private DESketchy currentSketchyFile;

        /// <summary>
        /// Local-space start and end of the current freehand stroke, stored in the snapshot and
        /// used by IsValidBrokenCircuitsStroke to check that the stroke joins two mask points of
        /// its color.
        /// </summary>
        private Vector2 currentStrokeInitialPoint;
        private Vector2 currentStrokeFinalPoint;
        private bool shouldCaptureInitialPoint;
        /// <summary>
        /// Mask read for the broken-circuit checks, the mannequin fill limits and the nonogram
        /// completion comparison.
        /// </summary>
        private Texture2D maskTexture;
        private Texture2D defaultMaskTexture;

        [HeaderAttribute("Broken Circuits Settings")]
        List<Color> brokenCircuitsColors = new List<Color>();
        List<Color> brokenCircuitsColorsOriginal = new List<Color>();
        /// <summary>
        /// Set just before ClickEnded undoes a rejected broken-circuit stroke so that Undo does not
        /// add a color back; Undo clears it after its checks.
        /// </summary>
        private bool didComeFromIncorrectCircuit;

        [HeaderAttribute("Audio Settings")]
        [SerializeField]
        private bool isAudioEnabled = false;
        
        /// <summary>
        /// True while the stroke's sound is playing; it limits playback to one event per stroke,
        /// and ClickEnded and OnDestroy stop the event held in audioEventInstance.
        /// </summary>
        private bool isAudioPlaying;
        private FMOD.Studio.EventInstance audioEventInstance;

        [HeaderAttribute("Nonogram Mask Texture")]
        private Texture2D nonogramMaskTexture;
        
        /// <summary>
        /// True only for one fixed mural file path; it exempts that file from the dirty-window
        /// rules on undo, redo and the eraser sound.
        /// </summary>
        private bool isSketchyFileMural;
        
        
        //--- MonoBehaviour
        private void Awake()
        {
            // Input callbacks are attached here and removed in OnDestroy; the pairs must stay
            // matched or a destroyed canvas would keep receiving clicks and undo keys.
            inputController = InputController.Instance;
            playerControls = inputController.PlayerControls;
            playerControls.Gameplay.Click.performed += ClickStarted;
            playerControls.Gameplay.Click.canceled += ClickEnded;
            playerControls.Sketchy.Undo.performed += Undo;
            playerControls.Sketchy.Redo.performed += Redo;
        }
        
        private void OnDestroy()
        {
            playerControls.Gameplay.Click.performed -= ClickStarted;
            playerControls.Gameplay.Click.canceled -= ClickEnded;
            playerControls.Sketchy.Undo.performed -= Undo;
            playerControls.Sketchy.Redo.performed -= Redo;
            
            // Resets the cursor and stops any stroke sound still playing so neither outlives the
            // canvas.
            inputController.SetVirtualCursorImage(DECursor.Default);
            AudioController.Instance.StopOneShotEvent(audioEventInstance);
        }
        
        private void Start()
        {
            // The world camera of the canvas named WindowCanvas is used for every screen-to-rect
            // conversion below; if that object is absent, GetComponent is called on null and
            // throws.
            var canvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
            mainCamera = canvas.worldCamera;
            
            // Forcing a layout pass makes the rect report its final size before the width and
            // height are read.
            Canvas.ForceUpdateCanvases();
            drawSurfaceWidth = drawSurfaceRectTransform.rect.width;
            drawSurfaceHeight = drawSurfaceRectTransform.rect.height;

            currentSelectedTool = DESketchyTool.None;
            lastMousePosition = Vector2.zero;
            // With strokeWidth 8 this gives 4, so interpolation starts once the pointer moves more
            // than 8 screen units in a frame.
            minDistanceToDraw = strokeWidth / 2f;

            if (isNewCanvas)
            {
                // The texture is sized from the rect with truncation, uses RGBA32 and no mipmaps,
                // and point filtering keeps painted pixels hard-edged when the RawImage scales it.
                drawSurfaceTexture = new Texture2D((int)drawSurfaceWidth, (int)drawSurfaceHeight, TextureFormat.RGBA32, false, false);
                drawSurfaceTexture.filterMode = FilterMode.Point;
                canvasImage.texture = drawSurfaceTexture;
                
                // ResetTexture is async void; in modes that read a PNG it may finish after Start
                // returns, and its own ResetSnapshots then replaces the list built below.
                ResetTexture();
            }

            sketchySnapshots = new List<DESketchySnapshot>();
            currentSnapshot = new DESketchySnapshot();
            // The first snapshot holds the starting pixels with zero stroke points, so undo can
            // always return to the state the canvas opened with.
            currentSnapshot.SetColorSnapshot(Vector2Int.zero, Vector2Int.zero, drawSurfaceTexture.GetPixels32(), currentSelectedTool, strokeColor);
            
            sketchySnapshots.Add(currentSnapshot);
            currentSnapshotIndex = 0;
        }

        public void SetDrawingTexture(Texture2D texture)
        {
            // Must be called before Start for the supplied texture to be kept; the flag stops
            // Start from replacing it with a blank one.
            drawSurfaceTexture = texture;
            canvasImage.texture = drawSurfaceTexture;
            isNewCanvas = false;
        }
        
        public Vector2 GetDrawSurfaceDimensions()
        {
            // Once a texture exists its size wins, since a supplied texture may differ from the
            // rect; before that the rect size read in Start is returned.
            if (drawSurfaceTexture)
            {
                return new Vector2(drawSurfaceTexture.width, drawSurfaceTexture.height);
            }

            return new Vector2(drawSurfaceWidth, drawSurfaceHeight);
        }

        private void Update()
        {
            // Nothing is read or painted while the window is unfocused or input is disabled, so in
            // those states a held button neither draws nor ends the stroke here.
            if(windowControllerRef.IsWindowOnFocus() == false || !inputController.GetInputInteractivity())
                return;

            virtualMousePosition = inputController.GetCurrentVirtualPointerData();

            Selectable hoveredObject = inputController.GetCurrentHoveredObject();

            // no need to run this code if it isn't drawing!
            if (isDrawing == false)
                return;

            // This should stop drawing when the mouse detects something outside of the drawing surface.
            if (RectTransformUtility.RectangleContainsScreenPoint(drawSurfaceRectTransform, virtualMousePosition.position, mainCamera) == false)
            {
                // Leaving the surface ends the stroke as a release would, recording a snapshot if
                // anything was drawn; a default context is passed because ClickEnded does not read
                // it.
                ClickEnded(new InputAction.CallbackContext());
                return;
            }

            // This should stop drawing if it's inside the drawing surface but it's also inside a ListMenu.
            if (hoveredObject != null && hoveredObject.CompareTag(StringConstants.Tags.ListMenuRow))
                return;

            // Only the three freehand tools paint per frame; Fill and Shape act in ClickStarted,
            // and any other tool passes through the switch without effect.
            switch (currentSelectedTool)
            {
                // the means that we'll just draw at the cursor!
                case DESketchyTool.Pen:
                // DrawCircle treats Eraser like Pen and paints strokeColor; only AirBrush changes
                // how pixels are chosen.
                case DESketchyTool.Eraser:
                case DESketchyTool.AirBrush:
                    // we need to keep track of the last position:
                    if (lastMousePosition == Vector2.zero)
                    {
                        // First sample of a stroke: using the current position as the previous one
                        // makes the distance zero, so no interpolation runs, and the start point
                        // is captured below.
                        lastMousePosition = virtualMousePosition.position;
                        shouldCaptureInitialPoint = true;
                    }

                    // Calculate the distance between the current and last mouse positions
                    float distance = Vector2.Distance(virtualMousePosition.position, lastMousePosition);
                    
                    // converting position of cursor to local position of image.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(drawSurfaceRectTransform, virtualMousePosition.position, mainCamera, out localPointerPosition);

                    if (shouldCaptureInitialPoint)
                    {
                        // The start point is taken in local rect space, the same space as the
                        // final point, so IsValidBrokenCircuitsStroke can compare them against the
                        // mask.
                        currentStrokeInitialPoint = localPointerPosition;  
                        shouldCaptureInitialPoint = false;
                    }
                    
                    // In broken-circuit mode DrawCircle can end the stroke itself by calling
                    // ClickEnded, which clears both isDrawing and didDraw; hadDrawn keeps the
                    // value from before that call so pixels set before the abort are still
                    // applied.
                    bool hadDrawn = didDraw;
                    DrawCircle(localPointerPosition, currentSelectedTool);
                    if (!isDrawing && hadDrawn)
                    {
                        drawSurfaceTexture.Apply();
                        break;
                    }
                    // Reached on a normal frame and also when an abort happens on the stroke's
                    // first frame, since hadDrawn is then false; in both cases the next ClickEnded
                    // records a snapshot.
                    didDraw = true;


                    // Sound starts once per stroke and is chosen by tool; the dirty-window eraser
                    // uses its own loop except on the mural file.
                    if (!isAudioPlaying && isAudioEnabled)
                    {
                        isAudioPlaying = true;
                        if (currentSelectedTool == DESketchyTool.AirBrush)
                        {
                            audioEventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.sketchyAirBrush);
                        }
                        else if (currentSelectedTool == DESketchyTool.Eraser)
                        {
                            if (sketchyMode == DESketchyMode.DirtyWindow && !isSketchyFileMural)
                            {
                                audioEventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.nr_petStoreCleanGlassLoop);
                            }
                            else
                            {
                                audioEventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.sketchyEraserTool);
                            }
                        }
                        else if (currentSelectedTool == DESketchyTool.Pen)
                        {
                            audioEventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.sketchyPaintBrush);
                        }
                    }

                    // When the pointer moved more than two steps since the last frame, dots are
                    // laid along the screen-space segment so fast moves leave no gaps. With a step
                    // of 4 and a distance of 18, totalDotsLerp is 4.5 and the dots fall at t =
                    // 0.22, 0.44, 0.67, 0.89 and 1.11; Vector2.Lerp clamps the last one to the
                    // current position.
                    if (distance > minDistanceToDraw * 2)
                    {
                        float totalDotsLerp = distance / minDistanceToDraw;
                        int currentDotIndex = 1;
                        float currentDotLerp = 0f;

                        // isDrawing is checked again on each pass because a dot can abort the
                        // stroke in broken-circuit mode; the loop then stops without painting
                        // further dots.
                        while (currentDotLerp < 1 && isDrawing)
                        {
                            currentDotLerp = currentDotIndex / totalDotsLerp;

                            Vector2 dotLocation = Vector2.Lerp(lastMousePosition, virtualMousePosition.position, currentDotLerp);
                            RectTransformUtility.ScreenPointToLocalPointInRectangle(drawSurfaceRectTransform, dotLocation, mainCamera, out localPointerPosition);
                            DrawCircle(localPointerPosition, currentSelectedTool);

                            currentDotIndex++;
                        }

                        // After an abort the pixels painted so far are uploaded and the position
                        // bookkeeping below is skipped, since ClickEnded already reset it.
                        if (!isDrawing)
                        {
                            drawSurfaceTexture.Apply();
                            break;
                        }
                    }

                    // localPointerPosition is the current pointer in local space either way, since
                    // the last interpolated dot is clamped to t = 1; it becomes the stroke's end
                    // point for validation.
                    lastMousePosition = virtualMousePosition.position;
                    currentStrokeFinalPoint = localPointerPosition;
                    // One Apply per frame uploads every SetPixel made above; without it the
                    // RawImage keeps showing the old pixels.
                    drawSurfaceTexture.Apply();
                    break;
            }
        }

        /// <summary>
        /// Copies the toolbox selection into this canvas and picks a matching cursor; called from
        /// OnPointerEnter, so this is where tool changes reach the drawing code.
        /// </summary>
        private void SetCanvasToolCursor()
        {
            DESketchyTool currentSelectedToolFromToolbox = sketchyToolboxController.GetCurrentSelectedTool();
            DESketchyShapeType currentSelectedShapeFromToolbox = sketchyToolboxController.GetCurrentSelectedShape();

            currentSelectedTool = currentSelectedToolFromToolbox;
            currentSelectedShape = currentSelectedShapeFromToolbox;
            updateCursorColor = false;

            switch (currentSelectedTool)
            {
                case DESketchyTool.Pen:
                    inputController.SetVirtualCursorImage(DECursor.Pen);
                    break;
                case DESketchyTool.Eraser:
                    inputController.SetVirtualCursorImage(DECursor.Eraser);
                    break;
                case DESketchyTool.AirBrush:
                    inputController.SetVirtualCursorImage(DECursor.AirBrush);
                    break;
                case DESketchyTool.Fill:
                    inputController.SetVirtualCursorImage(DECursor.Fill);
                    break;
                case DESketchyTool.Shape:
                    switch (currentSelectedShape)
                    {
                        case DESketchyShapeType.None:
                            inputController.SetVirtualCursorImage(DECursor.Default);
                            break;
                        // Shape cursors are tinted with the current stroke color to preview the
                        // stamp; the other tool cursors leave the tint as it was, and only the
                        // outer default branch resets it.
                        case DESketchyShapeType.Square:
                            inputController.SetVirtualCursorImage(DECursor.SquareShape);
                            inputController.SetVirtualColorTint(strokeColor);
                            break;
                        case DESketchyShapeType.Triangle:
                            inputController.SetVirtualCursorImage(DECursor.TriangleShape);
                            inputController.SetVirtualColorTint(strokeColor);
                            break;
                        case DESketchyShapeType.Trapezoid:
                            inputController.SetVirtualCursorImage(DECursor.TrapezoidShape);
                            inputController.SetVirtualColorTint(strokeColor);
                            break;
                        case DESketchyShapeType.Star:
                            inputController.SetVirtualCursorImage(DECursor.StarShape);
                            inputController.SetVirtualColorTint(strokeColor);
                            break;
                        default:
                            inputController.SetVirtualCursorImage(DECursor.Default);
                            break;
                    }
                    break;
                default:
                    inputController.SetVirtualCursorImage(DECursor.Default);
                    inputController.ResetVirtualColorTint();
                    break;
            }
        }

        /// <summary>
        /// Paints a square of strokeWidth pixels around a point given relative to the texture
        /// centre, offsetting by half the rect size; the loop runs from -w/2 up to but excluding
        /// w/2, so width 5 covers offsets -2 to 1.
        /// </summary>
        private void DrawSquare(Vector2 point)
        {
            for (int x = -(strokeWidth / 2); x < strokeWidth / 2; x++)
            {
                for (int y = -(strokeWidth / 2); y < strokeWidth / 2; y++)
                {
                    drawSurfaceTexture.SetPixel((int)(point.x + (drawSurfaceWidth / 2) + x), (int)(point.y + (drawSurfaceHeight / 2) + y), strokeColor);
                }
            }
        }
        
        /// <summary>
        /// Paints every integer offset within strokeWidth of the point, so the dot has radius
        /// strokeWidth. Each offset is written at four mirrored positions; because the loops
        /// already cover all signs, a pixel is visited several times, which under the airbrush
        /// gives it several independent chances to be painted.
        /// </summary>
        private void DrawCircle(Vector2 initialPoint, DESketchyTool sketchyTool)
        {
            bool isAirbrush = sketchyTool == DESketchyTool.AirBrush;
            for (int x = -strokeWidth; x <= strokeWidth; x++)
            {
                for (int y = -strokeWidth; y <= strokeWidth; y++)
                {
                    if (x * x + y * y <= strokeWidth * strokeWidth) // Circle equation
                    {
                        // Calculates the new coordinates for each point that defines the stroke width + doubles the numbers getting its inverted value.
                        int positiveXToPaint = (int)initialPoint.x + x;
                        int negativeXToPaint = (int)initialPoint.x - x;
                        int positiveYToPaint = (int)initialPoint.y + y;
                        int negativeYToPaint = (int)initialPoint.y - y;
                        
                        if (!isAirbrush || Random.value > airBrushRandomizedProbability)
                        {
                            // Coordinates are clamped into the padded border rather than skipped,
                            // so a dot near the edge piles onto the border line. y is negated,
                            // clamped by magnitude and negated back: local y -30 with height 400
                            // and padding 2 gives clamp(30, 2, 398) = 30 and row -30, so rows
                            // always fall between -(height - padding) and -padding and reach the
                            // texture through its wrap mode.
                            int xToPaintIndex = (int)Mathf.Clamp(positiveXToPaint, canvasPadding, drawSurfaceWidth - canvasPadding);
                            int yToPaintIndex = (int)(-1 * Mathf.Clamp(-1 * positiveYToPaint, canvasPadding, drawSurfaceHeight - canvasPadding));
                            
                            // broken circuits validation
                            if (sketchyMode == DESketchyMode.BrokenCircuits)
                            {
                                var pixelColorFromTextureToPaint = drawSurfaceTexture.GetPixel(xToPaintIndex, yToPaintIndex);
                                var pixelColorForMaskTexture = maskTexture.GetPixel(xToPaintIndex, yToPaintIndex);

                                if (!pixelColorFromTextureToPaint.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE) 
                                    && pixelColorFromTextureToPaint != Color.clear ||
                                    pixelColorForMaskTexture != Color.black && !pixelColorForMaskTexture.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE))
                                {
                                    // Ending the stroke here returns from the whole dot, so later
                                    // offsets of this dot are never painted, and the caller then
                                    // sees isDrawing false.
                                    ClickEnded(new InputAction.CallbackContext());
                                    return;
                                }
                            }
                            
                            drawSurfaceTexture.SetPixel(xToPaintIndex, yToPaintIndex, strokeColor);
                        }

                        // Mirrored write across both axes, with its own airbrush roll and
                        // broken-circuit check.
                        if (!isAirbrush || Random.value > airBrushRandomizedProbability)
                        {
                            int xToPaintIndex = (int)Mathf.Clamp(negativeXToPaint, canvasPadding, drawSurfaceWidth - canvasPadding);
                            int yToPaintIndex = (int)(-1 * Mathf.Clamp(-1 * negativeYToPaint, canvasPadding, drawSurfaceHeight - canvasPadding));
                            // broken circuits validation
                            if (sketchyMode == DESketchyMode.BrokenCircuits)
                            {
                                var pixelColorFromTextureToPaint = drawSurfaceTexture.GetPixel(xToPaintIndex, yToPaintIndex);
                                var pixelColorForMaskTexture = maskTexture.GetPixel(xToPaintIndex, yToPaintIndex);
                                if (!pixelColorFromTextureToPaint.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE) 
                                    && pixelColorFromTextureToPaint != Color.clear ||
                                    pixelColorForMaskTexture != Color.black && !pixelColorForMaskTexture.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE))
                                {
                                    ClickEnded(new InputAction.CallbackContext());
                                    return;
                                }
                            }
                            
                            drawSurfaceTexture.SetPixel(xToPaintIndex, yToPaintIndex, strokeColor);
                        }

                        if (!isAirbrush || Random.value > airBrushRandomizedProbability)
                        {
                            // Half positive ver-hor and half negative ver-hor
                            int xToPaintIndex = (int)Mathf.Clamp(positiveXToPaint, canvasPadding, drawSurfaceWidth - canvasPadding);
                            int yToPaintIndex = (int)(-1 * Mathf.Clamp(-1 * negativeYToPaint, canvasPadding, drawSurfaceHeight - canvasPadding));
                            // broken circuits validation
                            if (sketchyMode == DESketchyMode.BrokenCircuits)
                            {
                                var pixelColorFromTextureToPaint = drawSurfaceTexture.GetPixel(xToPaintIndex, yToPaintIndex);
                                var pixelColorForMaskTexture = maskTexture.GetPixel(xToPaintIndex, yToPaintIndex);
                                if (!pixelColorFromTextureToPaint.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE) 
                                    && pixelColorFromTextureToPaint != Color.clear ||
                                    pixelColorForMaskTexture != Color.black && !pixelColorForMaskTexture.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE))
                                {
                                    ClickEnded(new InputAction.CallbackContext());
                                    return;
                                }
                            }
                            
                            drawSurfaceTexture.SetPixel(xToPaintIndex, yToPaintIndex, strokeColor);
                        }

                        if (!isAirbrush || Random.value > airBrushRandomizedProbability)
                        {
                            // Half negative ver-hor and half positive ver-hor (inverted!)
                            int xToPaintIndex = (int)Mathf.Clamp(negativeXToPaint, canvasPadding, drawSurfaceWidth - canvasPadding);
                            int yToPaintIndex = (int)(-1 * Mathf.Clamp(-1 * positiveYToPaint, canvasPadding, drawSurfaceHeight - canvasPadding));
                            // broken circuits validation
                            if (sketchyMode == DESketchyMode.BrokenCircuits)
                            {
                                var pixelColorFromTextureToPaint = drawSurfaceTexture.GetPixel(xToPaintIndex, yToPaintIndex);
                                var pixelColorForMaskTexture = maskTexture.GetPixel(xToPaintIndex, yToPaintIndex);
                                if (!pixelColorFromTextureToPaint.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE) 
                                    && pixelColorFromTextureToPaint != Color.clear ||
                                    pixelColorForMaskTexture != Color.black && !pixelColorForMaskTexture.AreColorCloseManhattan(strokeColor, MANHATTAN_TOLERANCE))
                                {
                                    ClickEnded(new InputAction.CallbackContext());
                                    return;
                                }
                            }
                            
                            drawSurfaceTexture.SetPixel(xToPaintIndex, yToPaintIndex, strokeColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scanline flood fill over a copy of the pixels: each popped seed expands left and right
        /// across the run matching targetColor exactly, recolors it and pushes matching pixels in
        /// rows py - 1 and py + 1. Exact equality means a pixel differing by one channel step stops
        /// the fill. The array is written back and applied once at the end.
        /// </summary>
        private void FillArea(Vector2Int initialPosition, Color targetColor, Color replacementColor)
        {
            int x = initialPosition.x;
            int y = initialPosition.y;
            
            // Without this, recolored pixels would still match the target and keep being pushed,
            // so the fill would never end.
            if (targetColor == replacementColor)
                return;

            int width = drawSurfaceTexture.width;
            int height = drawSurfaceTexture.height;
            
            // Seeds must lie at or beyond the padding on the low side and inside the texture on
            // the high side, while the run scan below uses width - padding as its right limit.
            bool IsInside(int px, int py) => px >= canvasPadding && px < width && py >= canvasPadding && py < height;

            // GetPixels returns rows from bottom to top, so index py * width + px addresses column
            // px of row py.
            var pixels = drawSurfaceTexture.GetPixels();
            var stack = new Stack<Vector2Int>();
            stack.Push(new Vector2Int(x, y));

            while (stack.Count > 0)
            {
                Vector2Int point = stack.Pop();
                int px = point.x;
                int py = point.y;

                if (!IsInside(px, py))
                    continue;

                // Seeds already recolored by another run no longer match and are skipped, so
                // duplicate entries on the stack cost only a check.
                int index = py * width + px;
                if (pixels[index] != targetColor)
                    continue;

                // Scan to the left bound
                int left = px;
                while (left >= canvasPadding && pixels[py * width + left] == targetColor) left--;
                left++;

                // Scan to the right bound
                int right = px;
                while (right < width - canvasPadding && pixels[py * width + right] == targetColor) right++;

                // Fill between left and right, and push neighbors
                for (int i = left; i < right; i++)
                {
                    int idx = py * width + i;
                    pixels[idx] = replacementColor;

                    // Push above
                    if (py > canvasPadding && pixels[(py - 1) * width + i] == targetColor)
                        stack.Push(new Vector2Int(i, py - 1));

                    // Push below
                    if (py < height - canvasPadding && pixels[(py + 1) * width + i] == targetColor)
                        stack.Push(new Vector2Int(i, py + 1));
                }
            }

            drawSurfaceTexture.SetPixels(pixels);
            drawSurfaceTexture.Apply();
        }

        /// <summary>
        /// Centres a square of targetSize pixels on the position and writes strokeColor wherever
        /// the stamp, sampled across the square, has any alpha. Pixels outside the texture are
        /// skipped, not clamped. Example: size 48 at (100, 100) covers columns and rows 76 to 123.
        /// </summary>
        private void StampTexture(Vector2Int initialPosition, Texture2D stamp, int targetSize)
        {
            int initialX = initialPosition.x;
            int initialY = initialPosition.y;
            Color[] pixels = drawSurfaceTexture.GetPixels();
            int width = drawSurfaceTexture.width;
            int height = drawSurfaceTexture.height;
            
            int startX = initialX - targetSize / 2;
            int startY = initialY - targetSize / 2;

            for (int y = 0; y < targetSize; y++)
            {
                for (int x = 0; x < targetSize; x++)
                {
                    int currentX = startX + x;
                    int currentY = startY + y;

                    if (currentX < 0 || currentX >= width || currentY < 0 || currentY >= height)
                        continue;

                    // u and v run from 0 to (size - 1) / size, so the stamp is scaled to the
                    // target size whatever its own resolution; with bilinear sampling, edge pixels
                    // with a small blended alpha still count.
                    float u = (float)x / targetSize;
                    float v = (float)y / targetSize;
                    
                    Color maskColor = stamp.GetPixelBilinear(u, v);
                    
                    if (maskColor.a > 0f)
                    {
                        int index = currentY * width + currentX;
                        pixels[index] = strokeColor;
                    }
                }
            }
            
            drawSurfaceTexture.SetPixels(pixels);
            drawSurfaceTexture.Apply();
        }

        /// <summary>
        /// Maps a shape type to its corresponding stamp size from the DECursor configuration.
        /// Falls back to default size if the cursor config is not found.
        /// </summary>
        private int GetStampSizeForShape(DESketchyShapeType shape)
        {
            // Shapes without a cursor of their own fall back to the default cursor's config and
            // size.
            DECursor cursor = shape switch
            {
                DESketchyShapeType.Square => DECursor.SquareShape,
                DESketchyShapeType.Triangle => DECursor.TriangleShape,
                DESketchyShapeType.Trapezoid => DECursor.TrapezoidShape,
                DESketchyShapeType.Star => DECursor.StarShape,
                _ => DECursor.Default
            };
            
            CursorSO cursorConfig = inputController.GetVirtualCursorConfig(cursor);
            
            if (cursorConfig == null)
                return stamp_FALLBACK_SIZE;
            
            // Medium yields 48 through the fallback constant, so the result is always 24, 48 or
            // 64.
            return cursorConfig.CursorSize switch
            {
                DECursorSize.SketchyShapeSmall => STAMP_SIZE_SMALL,
                DECursorSize.SketchyShapeMedium => stamp_FALLBACK_SIZE,
                DECursorSize.SketchyShapeLarge => STAMP_SIZE_LARGE,
                _ => stamp_FALLBACK_SIZE
            };
        }

        /// <summary>
        /// Press handler: freehand tools only arm isDrawing for Update, while Fill and Shape paint
        /// at once and set didDraw so the release records a snapshot. Presses outside the surface
        /// or over a list-menu row are ignored.
        /// </summary>
        private void ClickStarted(InputAction.CallbackContext context)
        {
            if (!inputController.GetInputInteractivity())
                return;
            
            virtualMousePosition = inputController.GetCurrentVirtualPointerData();
            
            // We need to stop this function if the user is not inside the drawing surface.
            if (RectTransformUtility.RectangleContainsScreenPoint(drawSurfaceRectTransform, virtualMousePosition.position, mainCamera) == false)
                return;
            
            // Check if the object hovered is a ListMenu List Row and stop it.
            Selectable hoveredObject = inputController.GetCurrentHoveredObject();
            if (hoveredObject != null && hoveredObject.CompareTag(StringConstants.Tags.ListMenuRow))
                return;

            // Any tool other than Fill and Shape, None included, arms a stroke; Update then paints
            // only for the three freehand tools.
            if (windowControllerRef.IsWindowOnFocus() && currentSelectedTool != DESketchyTool.Fill && currentSelectedTool != DESketchyTool.Shape)
            {
                isDrawing = true;
            }
            else if (windowControllerRef.IsWindowOnFocus())
            {
                // Set before the mode checks, so a fill rejected by the mannequin or nonogram mask
                // still leads to a snapshot and an unsaved-change mark on release.
                didDraw = true;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(drawSurfaceRectTransform, virtualMousePosition.position, mainCamera, out localPointerPosition);

                if (currentSelectedTool == DESketchyTool.Fill)
                {
                    AudioController.PlayOneShot(FMODEvents.Instance.sketchyFillTool);
                    // The local y is added to the surface height to get a texture row: with height
                    // 400, local (120.7, -30.2) becomes (120, 369).
                    var position = new Vector2Int((int)localPointerPosition.x, (int)(drawSurfaceHeight - -1 * localPointerPosition.y));
                    
                    // The pixel under the click becomes the fill's target color.
                    var pixelColor = drawSurfaceTexture.GetPixel(position.x, position.y);
                    Debug.Log($"[Sketchy] CurrentPixelColor: {pixelColor}");
                    // Mannequin fills are saved to the file's PNG at once and announced, nonogram
                    // fills need a seed on a pure white or black mask pixel, and other modes fill
                    // anywhere.
                    if (sketchyMode == DESketchyMode.Mannequin && IsValidMannequinPoint(position))
                    {
                        FillArea(position, pixelColor, strokeColor);
                        SaveTextureToPNG(currentSketchyFile.texturePath);
                        DESketchyEvent.Sender.SendMannequinUpdate();
                    }
                    else if (sketchyMode == DESketchyMode.Nonogram && IsValidNonogramPoint(position))
                    {
                        FillArea(position, pixelColor, strokeColor);
                    }
                    else if (sketchyMode != DESketchyMode.Mannequin && sketchyMode != DESketchyMode.Nonogram)
                    {
                        FillArea(position, pixelColor, strokeColor);
                    }
                }
                else if (currentSelectedTool == DESketchyTool.Shape)
                {
                    // update the current selected shape before stamping it.
                    currentSelectedShape = sketchyToolboxController.GetCurrentSelectedShape();
                    Texture2D currentShapeStamp = shapeDictionary[currentSelectedShape];
                    var position = new Vector2Int((int)localPointerPosition.x, (int)(drawSurfaceHeight - -1 * localPointerPosition.y));
                    
                    int stampSize = GetStampSizeForShape(currentSelectedShape);
                    
                    AudioController.PlayOneShot(FMODEvents.Instance.sketchyStampTool);
                    StampTexture(position, currentShapeStamp, stampSize);
                }
            }
        }

        /// <summary>
        /// Release handler and the common way every path ends a stroke. When something was drawn it
        /// stops the stroke sound, pushes a snapshot, runs the mode checks and marks unsaved
        /// changes; the flags are reset in every case, so a call with nothing in progress only
        /// clears them.
        /// </summary>
        private void ClickEnded(InputAction.CallbackContext context)
        {
            // While input is disabled the release is ignored entirely, so isDrawing and didDraw
            // keep their values until a later call.
            if (!inputController.GetInputInteractivity())
                return;
            
            virtualMousePosition = inputController.GetCurrentVirtualPointerData();

            if (didDraw)
            {
                if (isAudioPlaying)
                {
                    isAudioPlaying = false;
                    AudioController.Instance.StopOneShotEvent(audioEventInstance);
                }

                // Each snapshot holds a new copy of the whole pixel array, so memory grows with
                // canvas size times maxAmountOfStrokesInCache.
                currentSnapshot = new DESketchySnapshot();
                currentSnapshot.SetColorSnapshot(currentStrokeInitialPoint, currentStrokeFinalPoint ,drawSurfaceTexture.GetPixels32(), currentSelectedTool, strokeColor);
                
                if (currentSnapshotIndex < sketchySnapshots.Count - 1)
                {
                    // drawing after an undo discards the snapshots that could have been redone.
                    var amountOfSnapshotsToRemove = sketchySnapshots.Count - 1 - currentSnapshotIndex;
                    // With 5 snapshots and index 2, the 2 entries at 3 and 4 are removed, and the
                    // new one is then added at 3.
                    sketchySnapshots.RemoveRange(currentSnapshotIndex + 1, amountOfSnapshotsToRemove);
                }
                
                sketchySnapshots.Add(currentSnapshot);
                currentSnapshotIndex = sketchySnapshots.Count - 1;

                // With the default cap of 30, adding a 31st snapshot at index 30 drops the oldest
                // and leaves index 29, still pointing at the new snapshot.
                while (sketchySnapshots.Count > maxAmountOfStrokesInCache)
                {
                    // this is really important to shift the values one index to the left on the snapshot list,
                    // that way, the `currentSnapshotIndex` will allow the user to restore the position correctly.
                    sketchySnapshots.RemoveAt(0);
                    currentSnapshotIndex--;
                }
                
                if (sketchyMode == DESketchyMode.BrokenCircuits)
                {
                    // The last list entry is the snapshot just added, so tagging it records which
                    // color this stroke completed; Undo and Redo use that tag to put the color
                    // back or take it out again.
                    if (IsValidBrokenCircuitsStroke(currentSnapshot))
                    {
                        // we want to exclude the stroke that has been completed to prevent the user
                        // from drawing the same circuit again.
                        brokenCircuitsColors.Remove(currentSnapshot.selectedColor);
                        sketchySnapshots.Last().SetBrokenCircuitsColor(currentSnapshot.selectedColor);
                        // The puzzle finishes when no colors remain; otherwise a success sound
                        // plays.
                        if (brokenCircuitsColors.Any() == false)
                        {
                            DESketchyEvent.Sender.SendFinishBrokenCircuits(windowControllerRef.Filepath);
                        }
                        else
                        {
                            AudioController.PlayOneShot(FMODEvents.Instance.nr_janitorClosetBrokenCircuitsGoodInput);
                        }
                    }
                    else
                    {
                        AudioController.PlayOneShot(FMODEvents.Instance.nr_janitorClosetBrokenCircuitsBadInput);
                        // we want to make sure that if the stroke isn't valid, the field `brokenCircuitsColors` stays exactly as it
                        // was before starting the circuit with an invalid point.
                        didComeFromIncorrectCircuit = true;
                        // The rejected stroke is undone at once; its snapshot stays after the
                        // current index as an untagged redo entry, so redoing it removes no color.
                        Undo(new InputAction.CallbackContext());
                        windowControllerRef.ShakeWindow();
                    }
                }

                if (sketchyMode == DESketchyMode.Nonogram)
                {
                    // Completion needs every pixel of the canvas to equal the mask exactly,
                    // channel by channel.
                    if (ArePixelsEqual(drawSurfaceTexture, maskTexture))
                    {
                        DESketchyEvent.Sender.SendFinishPicross(windowControllerRef.Filepath);
                    }
                }
                
                // EndStroke runs before didDraw is cleared below, and its own check depends on
                // that.
                EndStroke();
            }
            
            didDraw = false;
            // Clearing the previous position makes the next stroke start fresh instead of being
            // joined to this one by interpolated dots.
            lastMousePosition = Vector2.zero;
            isDrawing = false;
        }
        
        
        
        /// <summary>
        /// Marks the file as having unsaved changes when something was drawn.
        /// </summary>
        private void EndStroke()
        {
            if (didDraw)
            {
                sketchyController.hasUnsavedChanges = true;
                sketchyController.UpdateTitleAsterisk();
            }
        }
        
        
        /// <summary>
        /// Checks whether there are unsaved changes if the current file has at least 1 stroke
        /// </summary>
        private async UniTask<bool> CheckForUnsavedChanges()
        {
            // Closing goes ahead without a prompt when only the base snapshot exists and nothing
            // is marked unsaved; otherwise the method waits on the confirmation dialog, resolving
            // true from the first callback and false from the second.
            if (sketchySnapshots.Count <= 1 && !sketchyController.hasUnsavedChanges)
                return true;
            
            var tcs = new UniTaskCompletionSource<bool>();
            
            DENotificationEvent.Sender.SendConfirmAction("UnsavedChangesTitle", "UnsavedChangesBody", AlertSprite.Warning,
                () => tcs.TrySetResult(true),
                () => tcs.TrySetResult(false)
            );

            return await tcs.Task;
        }

        public bool IsDrawing()
        {
            return isDrawing;
        }

        public bool DidDraw()
        {
            return didDraw;
        }

        public Unity.Collections.NativeArray<byte> GetRawData()
        {
            return drawSurfaceTexture.GetRawTextureData<byte>();
        }

        /// <summary>
        /// Buttons go through the same handlers as the key bindings, including the focus, mode and
        /// shift checks.
        /// </summary>
        public void UndoThroughButton()
        {
            Undo(new InputAction.CallbackContext());
        }

        public void RedoThroughButton()
        {
            Redo(new InputAction.CallbackContext());
        }
        
        /// <summary>
        /// Steps back one snapshot and copies its pixels onto the canvas; the snapshots stay in the
        /// list, so Redo can move forward again until a new stroke truncates them.
        /// </summary>
        private void Undo(InputAction.CallbackContext context)
        {
            if(windowControllerRef.IsWindowOnFocus() == false) return;
            // Dirty-window files other than the mural have no undo or redo.
            if (sketchyMode == DESketchyMode.DirtyWindow && !isSketchyFileMural) return;

            // Holding either shift key cancels the undo.
            if (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed)
                return;
            
            // Index 0 is the base state, so there is nothing earlier to restore.
            if (!sketchySnapshots.Any() || currentSnapshotIndex == 0)
                return;

            if (currentSnapshotIndex < sketchySnapshots.Count)
            {
                // The snapshot being left is the one whose completed circuit color, if tagged,
                // goes back into the remaining list.
                var lastStroke = sketchySnapshots[currentSnapshotIndex];
                
                // if you just did an incorrect stroke, dont go back to color that was colored in the wrong stroke.
                if (sketchyMode == DESketchyMode.BrokenCircuits && !didComeFromIncorrectCircuit && lastStroke.brokenCircuitsColor != Color.clear)
                {
                    // we want to allow the player to color it again to complete the puzzle.
                    brokenCircuitsColors.Add(lastStroke.brokenCircuitsColor);
                }
            }
            
            currentSnapshotIndex -= 1;
            var currentSnapshot = sketchySnapshots[currentSnapshotIndex];
            
            // A null entry puts the index back and leaves the canvas unchanged.
            if (currentSnapshot == null)
            {
                currentSnapshotIndex += 1;
                return;
            }
            
            // reset the flag after the proper validations.
            didComeFromIncorrectCircuit = false;

            drawSurfaceTexture.SetPixels32(currentSnapshot.colors);
            drawSurfaceTexture.Apply();
        }
        
        /// <summary>
        /// Moves forward one snapshot if one exists and shows it; in broken-circuit mode a tagged
        /// snapshot removes its color again, mirroring Undo.
        /// </summary>
        private void Redo(InputAction.CallbackContext context)
        {
            if(windowControllerRef.IsWindowOnFocus() == false) return;
            if (sketchyMode == DESketchyMode.DirtyWindow && !isSketchyFileMural) return;

            currentSnapshotIndex += 1;
            if (currentSnapshotIndex >= sketchySnapshots.Count)
            {
                currentSnapshotIndex -= 1;
                return;
            }
            
            var lastStroke = sketchySnapshots[currentSnapshotIndex];
            
            if (sketchyMode == DESketchyMode.BrokenCircuits && lastStroke.brokenCircuitsColor != Color.clear)
            {
                // we want to remove the color here just because it's a redo, which means that this particular stroke
                // is not the one that was wrong.
                brokenCircuitsColors.Remove(lastStroke.brokenCircuitsColor);
            }

            drawSurfaceTexture.SetPixels32(lastStroke.colors);
            drawSurfaceTexture.Apply();
        }

        /// <summary>
        /// A stroke completes a circuit only if its color is still pending, its start and end are
        /// at least 41 units apart in local space, and the mask at both ends has matching colors
        /// close to the stroke color. Example: a stroke from (10, 10) to (40, 30) is about 36 apart
        /// and is rejected before the mask is read.
        /// </summary>
        private bool IsValidBrokenCircuitsStroke(DESketchySnapshot lastStroke)
        {
            if (!brokenCircuitsColors.Contains(lastStroke.selectedColor))
                return false;
            
            if (Vector2.Distance(lastStroke.initialPoint, lastStroke.finalPoint) < 41)
                return false;

            var colorFromInitialMaskTexturePoint = maskTexture.GetPixel(lastStroke.initialPoint.x, lastStroke.initialPoint.y);
            var colorFromFinalMaskTexturePoint = maskTexture.GetPixel(lastStroke.finalPoint.x, lastStroke.finalPoint.y);
            
            return colorFromFinalMaskTexturePoint.AreColorCloseManhattan(colorFromInitialMaskTexturePoint, MANHATTAN_TOLERANCE) && 
                   colorFromInitialMaskTexturePoint.AreColorCloseManhattan(lastStroke.selectedColor, MANHATTAN_TOLERANCE);
        }

        /// <summary>
        /// Both lists are copied, so the caller's list is left untouched and resets can restore the
        /// full set.
        /// </summary>
        public void SetBrokenCircuitsColors(List<Color> circuitsColors)
        {
            brokenCircuitsColorsOriginal = new List<Color>(circuitsColors);
            brokenCircuitsColors = new List<Color>(circuitsColors);
        }
        
        /// <summary>
        /// Drops all history and makes the current pixels the new base snapshot at index 0, so undo
        /// cannot go past this point.
        /// </summary>
        public void ResetSnapshots()
        {
            
            sketchySnapshots?.Clear();
            sketchySnapshots = new List<DESketchySnapshot>();
            currentSnapshot = new DESketchySnapshot();
            currentSnapshot.SetColorSnapshot(Vector2Int.zero, Vector2Int.zero, drawSurfaceTexture.GetPixels32(), currentSelectedTool, strokeColor);
            
            sketchySnapshots.Add(currentSnapshot);
            currentSnapshotIndex = 0;
        }
        
        // Reset back to the default asset that was created.
        public async void ResetTexture()
        {
            await ClearTexturePixels();
            // we need to clear the dots again!
            if (sketchyMode == DESketchyMode.BrokenCircuits)
            {
                brokenCircuitsColors = new List<Color>(brokenCircuitsColorsOriginal);
            }
            // ClearTexturePixels only sets pixels, so Apply is needed here for the change to show.
            drawSurfaceTexture.Apply();
            ResetSnapshots();
            
            if (sketchyMode == DESketchyMode.DirtyWindow)
            {
                // Dirty-window listeners receive the raw bytes and size of the cleared canvas.
                DESketchyEvent.Sender.SendDirtyWindowUpdate(currentSketchyFile.file.GetFilepath(), GetRawData(), Vector2Int.RoundToInt(GetDrawSurfaceDimensions()));
            }
        }

        /// <summary>
        /// Clears the canvas like ResetTexture but records the cleared state as a new snapshot
        /// after the current one, so undo can return to the drawing. Redo entries past the current
        /// index are dropped first, and at most one old snapshot is trimmed. Example: with 4
        /// snapshots at index 1, entries 2 and 3 are removed and the cleared snapshot is added at
        /// index 2.
        /// </summary>
        public async void ClearAll()
        {
            await ClearTexturePixels();
            // we need to clear the dots again!
            if (sketchyMode == DESketchyMode.BrokenCircuits)
            {
                brokenCircuitsColors = new List<Color>(brokenCircuitsColorsOriginal);
            }
            drawSurfaceTexture.Apply();
            
            if (sketchyMode == DESketchyMode.DirtyWindow)
            {
                DESketchyEvent.Sender.SendDirtyWindowUpdate(currentSketchyFile.file.GetFilepath(), GetRawData(), Vector2Int.RoundToInt(GetDrawSurfaceDimensions()));
            }

            if (currentSnapshotIndex < sketchySnapshots.Count - 1)
            {
                var amountOfSnapshotsToRemove = sketchySnapshots.Count - 1 - currentSnapshotIndex;
                // Count minus the amount equals currentSnapshotIndex + 1, the same range
                // ClickEnded removes.
                sketchySnapshots.RemoveRange(sketchySnapshots.Count - amountOfSnapshotsToRemove, amountOfSnapshotsToRemove);
            }
            
            
            // This forms this snapshot -> SM stands for Snapshot Main
            // Start (Random Texture) -> SM1 -> ClickEnded -> ClearAll -> SM1 -> ResetTexture -> SM1 -> ResetSnapshot -> SM -> (Loses CTR+Z capability to see SM1).
            // next time you can only restore until SM1.
            // Without this processing:
            // Start (Random Texture) -> SM1 -> ClickEnded -> ClearAll -> ResetTexture -> ResetSnapshot -> SM -> (Loses CTR+Z/CTR+Shift+Z capability to see SM1).
            // the next time you can't CTR+Z because there isn't any Snapshot in place.
            currentSnapshot = new DESketchySnapshot();
            currentSnapshot.SetColorSnapshot(Vector2Int.zero, Vector2Int.zero, drawSurfaceTexture.GetPixels32(), currentSelectedTool, strokeColor);
            currentSnapshotIndex++;
            
            sketchySnapshots.Add(currentSnapshot);

            if (sketchySnapshots.Count > maxAmountOfStrokesInCache)
            {
                // this is really important to shift the values one index to the left on the snapshot list,
                // that way, the `currentSnapshotIndex` will allow the user to restore the position correctly.
                sketchySnapshots.RemoveAt(0);
                currentSnapshotIndex = Mathf.Max(0, currentSnapshotIndex - 1);
            }
            
            // Menu buttons are reset only after the window reports its menus ready; the title
            // asterisk is refreshed from the controller's current flag, which this method does not
            // change.
            await windowControllerRef.AreMenusReady;
            windowControllerRef.ResetMenuButtons();

            sketchyController.UpdateTitleAsterisk();
        }

        /// <summary>
        /// Writes the starting pixels into the texture without applying them: mannequin and
        /// nonogram files reload their original PNG from the user's data folder, and every other
        /// mode turns all pixels transparent.
        /// </summary>
        private async UniTask ClearTexturePixels()
        {
            switch (sketchyMode)
            {
                case DESketchyMode.Mannequin:
                case DESketchyMode.Nonogram:
                {
                    var currentUser = SaveDataManager.Instance.GetCurrentUser();
                    // The path is the persistent data path, the game data folder, the user id, the
                    // sketchy folder, then the original texture name plus .png, the same layout
                    // SaveTextureToPNG writes to.
                    var filepath = Path.Combine(new[] { UnityEngine.Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, currentUser.ToString(), StringConstants.FileSysConstants.SketchyDataPath, currentSketchyFile.originalTexture+".png" });

                    byte[] dataRaw = await File.ReadAllBytesAsync(filepath);
                    var dimensions = GetDrawSurfaceDimensions();
                    var tex = new Texture2D((int)dimensions.x, (int)dimensions.y, TextureFormat.RGBA32, false, false);
                    tex.filterMode = FilterMode.Point;
                    
                    // LoadImage replaces the temporary texture's size and contents with the
                    // decoded image; on failure an error is logged and the canvas keeps its
                    // current pixels, while callers still apply and continue.
                    if (!ImageConversion.LoadImage(tex, dataRaw))
                    {
                        Debug.LogError("Failed to load image data into texture.");
                        return;
                    }
                    
                    // The decoded pixel count has to match the canvas for SetPixels32 to accept
                    // it.
                    drawSurfaceTexture.SetPixels32(tex.GetPixels32());
                    break;
                }
                default:
                {
                    var currentColor = (Color32)Color.clear;
                    var colors = drawSurfaceTexture.GetPixels32();

                    for (var i = 0; i < colors.Length; i++)
                    {
                        colors[i] = currentColor;
                    }
                    
                    drawSurfaceTexture.SetPixels32(colors);
                    break;
                }
            }
        }

        /// <summary>
        /// Encodes the texture synchronously and overwrites the named PNG in the user's sketchy
        /// folder.
        /// </summary>
        public void SaveTextureToPNG(string fileName)
        {
            byte[] textureBytes = drawSurfaceTexture.EncodeToPNG();
            var currentUser = SaveDataManager.Instance.GetCurrentUser();

            File.WriteAllBytes(Path.Combine(new[] { UnityEngine.Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, currentUser.ToString(), StringConstants.FileSysConstants.SketchyDataPath, $"{fileName}.png" }),
                textureBytes);
        }

        public void SetSketchyMode(DESketchyMode sktMode)
        {
            sketchyMode = sktMode;

            // Only NoteOnComputer mode installs the unsaved-changes prompt before the window
            // closes; the null check skips it when no window controller is assigned.
            if (sketchyMode == DESketchyMode.NoteOnComputer && windowControllerRef)
            {
                windowControllerRef.OnBeforeCloseCheck = CheckForUnsavedChanges;
            }
        }

        public DESketchyMode GetSketchyMode()
        {
            return sketchyMode;
        }

        public void SetCurrentSketchyFile(DESketchy sketchyFile)
        {
            currentSketchyFile = sketchyFile;
            // Exact, case-sensitive string comparison against one fixed path.
            isSketchyFileMural = currentSketchyFile.file.GetFilepath() == "mallSecondFloor/mural.skt";
        }
        
        public void SetMaskTexture(Texture2D textureSpriteTexture)
        {
            maskTexture = textureSpriteTexture;
        }
        
        public void SetDefaultMaskTexture(Texture2D textureSpriteTexture)
        {
            defaultMaskTexture = textureSpriteTexture;
        }
        
        /// <summary>
        /// A fill seed is valid inside the mask and on any mask pixel other than exact black;
        /// out-of-range seeds log an error and are rejected.
        /// </summary>
        bool IsValidMannequinPoint(Vector2Int fillPosition)
        {
            if (fillPosition.x < 0 || fillPosition.x >= maskTexture.width ||
                fillPosition.y < 0 || fillPosition.y >= maskTexture.height)
            {
                Debug.LogError("Position out of bounds!");
                return false;
            }

            var pixelColorFromMaskTexture = maskTexture.GetPixel(fillPosition.x, fillPosition.y);
            
            if (pixelColorFromMaskTexture == Color.black)
                return false;
            
            return true;
        }
        
        public void SetNonogramMaskTexture(Texture2D nonogramTexture)
        {
            nonogramMaskTexture = nonogramTexture;
        }
        
        /// <summary>
        /// Only seeds on exact white or exact black mask pixels are accepted, so blended or colored
        /// mask pixels reject the fill.
        /// </summary>
        bool IsValidNonogramPoint(Vector2Int fillPosition)
        {
            if (fillPosition.x < 0 || fillPosition.x >= nonogramMaskTexture.width ||
                fillPosition.y < 0 || fillPosition.y >= nonogramMaskTexture.height)
            {
                Debug.LogError("Position out of bounds!");
                return false;
            }

            var pixelColorFromMaskTexture = nonogramMaskTexture.GetPixel(fillPosition.x, fillPosition.y);
            
            return pixelColorFromMaskTexture == Color.white || pixelColorFromMaskTexture == Color.black;
        }
        
        /// <summary>
        /// Compares the two pixel arrays exactly; textures with different pixel counts are never
        /// equal, and the first differing channel ends the scan.
        /// </summary>
        bool ArePixelsEqual(Texture2D textureA, Texture2D textureB)
        {
            Color32[] pixelsA = textureA.GetPixels32();
            Color32[] pixelsB = textureB.GetPixels32();

            if (pixelsA.Length != pixelsB.Length)
            {
                return false;
            }

            for (int i = 0; i < pixelsA.Length; i++)
            {
                // Compare the RGBA values of each pixel.
                if (pixelsA[i].r != pixelsB[i].r || pixelsA[i].g != pixelsB[i].g || pixelsA[i].b != pixelsB[i].b || pixelsA[i].a != pixelsB[i].a)
                {
                    return false;
                }
            }

            // If the loop completes without finding any differences, the textures are identical.
            return true;
        }

        /// <summary>
        /// Percentage of positions whose RGBA values match exactly, so 750 matches out of 1000
        /// gives 75; different pixel counts give 0, and two empty textures give NaN from 0 divided
        /// by 0.
        /// </summary>
        float GetImageSimilarityPercentage(Texture2D textureA, Texture2D textureB)
        {
            Color32[] pixelsA = textureA.GetPixels32();
            Color32[] pixelsB = textureB.GetPixels32();

            if (pixelsA.Length != pixelsB.Length)
            {
                return 0f;
            }

            int matchedPixels = 0;
            int totalPixels = pixelsA.Length;

            for (int i = 0; i < totalPixels; i++)
            {
                // Check if the RGBA values of the pixels match.
                if (pixelsA[i].r == pixelsB[i].r && pixelsA[i].g == pixelsB[i].g &&
                    pixelsA[i].b == pixelsB[i].b && pixelsA[i].a == pixelsB[i].a)
                {
                    matchedPixels++;
                }
            }
            
            return ((float)matchedPixels / totalPixels) * 100f;
        }

        /// <summary>
        /// The cursor and tool update only when this canvas is the topmost element under the
        /// pointer, so entering behind an overlapping element changes nothing.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (DesktopExplorerUtils.IsTopmostUIElement(eventData, gameObject) == false)
                return;
            
            SetCanvasToolCursor();
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving mid-stroke ends it as a release would; with the window focused, Update would
            // also end it on the next frame once the pointer is off the surface.
            if(isDrawing == true)
                ClickEnded(new InputAction.CallbackContext());
            
            inputController.SetVirtualCursorImage(DECursor.Default);
        }
    }
}
