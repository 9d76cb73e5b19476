/*
 * Drives a software virtual cursor over a UI canvas and dispatches Unity UI pointer events to
 * whatever lies under it. Each frame, Update syncs the virtual cursor to the system mouse and
 * moves any grabbed window along with it. It then raycasts at the cursor and sends drag or hover
 * events. Click, right-click and scroll callbacks on PlayerControls.Gameplay run their own
 * raycasts to send press and click events, select files, focus windows and open context menus.
 * Scene loads rebind the canvas, cursor and per-scene keyboard handlers, and window events show or
 * hide a tooltip. The handlers share state (clickedObject, selectedWindow, the drag flags,
 * selectedFiles), which ResetInputSystemState clears on refocus or unpause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using Event;
using FMOD.Studio;
using Files;
using Progress;
using Utils;
using Windows;
using Sirenix.Utilities;
using StartBIOS;
using DG.Tweening;
using OS;
using StartMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using Models;
using DebugMenu;
using FMODUnity;
using Program;
using SODefinitions.Cursor;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Audio;

namespace DEInput
{
    /// <summary>
    /// Receives DEWindowEvent messages through ReceiveMessage while enabled; OnEnable registers it
    /// with DEWindowObserver and OnDisable removes it.
    /// </summary>
    public class InputController : SceneBootstrappable, IDESubscriber<DEWindowEvent>
    {
        // ==================== SINGLETON ====================
        public static InputController Instance { get; private set; }

        /// <summary>
        /// Prefab instantiated under the window canvas when a ShowTooltip event arrives.
        /// </summary>
        [SerializeField] GameObject tooltipGO;
        /// <summary>
        /// Files currently selected, in selection order; SelectFile appends and
        /// CleanupSelectedFiles deselects and empties it. Index 0 is the file compared against for
        /// a double-click open.
        /// </summary>
        [SerializeField] List<SelectableFile> selectedFiles;
        [SerializeField] CursorLockMode systemCursorLockMode = CursorLockMode.None;

        /// <summary>
        /// Recomputed at the end of every OnSceneLoad from the loaded scene's type and whether a
        /// Next Rooms scene is active.
        /// </summary>
        [FormerlySerializedAs("isLoginScene")]
        [SerializeField] bool isDesktopScene;

        [Header("Mouse Config")]
        [SerializeField] bool showSystemCursor;

        /// <summary>
        /// Used in three places: the minimum hold time in seconds before IsCursorDragging accepts a
        /// drag, the squared-distance tolerance in SyncVirtualCursorToSystemMouse, and the volume
        /// of key-release sounds.
        /// </summary>
        [SerializeField] const float DraggingThreshold = 0.01f;

        /// <summary>
        /// Selectable chosen by CheckBaseUI on press; ClickEnded sends it pointerUp and, if the
        /// release lands on it again, pointerClick, then clears it.
        /// </summary>
        Selectable clickedObject;
        /// <summary>
        /// Copied from clickedObject once HandleDrag confirms a drag; HandleEndDrag sends it
        /// endDrag when no window is grabbed, then clears it.
        /// </summary>
        Selectable draggingObject;
        /// <summary>
        /// The Selectable that last received pointerEnter from HoverBaseUI.
        /// </summary>
        Selectable hoverObject;

        SelectableFile lastSelectedFile;

        /// <summary>
        /// Ensures beginDrag is sent only once per drag; cleared by HandleEndDrag and
        /// ResetInputSystemState.
        /// </summary>
        bool hasEmittedBeginDrag;
        bool isDragging;
        bool isInputInteractable;
        bool isCutsceneMode;

        /// <summary>
        /// True from ClickStarted until ClickEnded; while set, Update accumulates
        /// timeHoldingClickInSeconds and runs HandleDrag.
        /// </summary>
        bool isLeftClickHold;
        /// <summary>
        /// Scaled Time.time of the last single click on a file, used for the file double-click
        /// test.
        /// </summary>
        float lastClickTimestamp;
        float timeHoldingClickInSeconds;

        Vector2 lastFrameMouseMovement;
        /// <summary>
        /// Offset from the cursor to the grabbed window's anchored position, fixed at grab time so
        /// the window keeps the same point under the cursor.
        /// </summary>
        Vector2 zMouseOffset;

        /// <summary>
        /// Last seen screen size; OnScreenResolutionChange compares against it and does nothing
        /// when the size is unchanged.
        /// </summary>
        int lastKnownScreenWidth;
        int lastKnownScreenHeight;

        /// <summary>
        /// Created in Awake, before OnEnable enables it, so OnEnable's Enable call has an object to
        /// act on.
        /// </summary>
        public PlayerControls PlayerControls;
        ContextMenuController contextMenuController;
        MenuButtonController currentSelectedMenuButton;
        WindowController selectedWindowController;
        VirtualMouseController virtualCursorController;

        /// <summary>
        /// While true, SetVirtualCursorImage leaves the cursor image unchanged.
        /// </summary>
        bool isVirtualCursorImageLock;

        RectTransform virtualCursor;
        Canvas windowCanvas;
        RectTransform windowCanvasRect;
        StartMenuController currentStartMenu;

        /// <summary>
        /// At most one tooltip exists; ShowTooltip is ignored while this is set.
        /// </summary>
        GameObject activeTooltip;
        /// <summary>
        /// List menu last shown or opened from a menu button; DisableContextMenus deactivates it
        /// but keeps the reference.
        /// </summary>
        GameObject currentListMenuGameObject;
        /// <summary>
        /// Window being moved by its handle; Update positions it each frame until ClickEnded or a
        /// reset clears it.
        /// </summary>
        GameObject selectedWindow;

        /// <summary>
        /// Key-hold tracking: while a key is down, Update adds frame time and, after each full
        /// HoldingKeyboardKeySamplingRate seconds, sends a KeyboardInput OS event and restarts the
        /// count.
        /// </summary>
        bool isPressingKeyboardKey;
        bool isNextRoomsOpen;
        const float HoldingKeyboardKeySamplingRate = 1f;
        float timeSinceLastKeyboardKeyHold;

        /// <summary>
        /// Frame on which the application lost focus; click handlers ignore input on that frame and
        /// the next. Starting at -100 keeps the check from blocking early frames: at frame 0, 0 -
        /// (-100) = 100 &gt; 1.
        /// </summary>
        private int frameFocusLost = -100;

        /// <summary>
        /// Cursor position in anchored space: origin at the canvas top-left, y negative downward.
        /// It starts at the screen centre, so on 1920x1080 it is (960, -540).
        /// </summary>
        private Vector2 mousePosition = new(Screen.width * .5f, -Screen.height * .5f);
        /// <summary>
        /// Compared in squared form with the mouse delta, so only movement longer than 0.5 (squared
        /// length over 0.25) sends a MouseMove OS event.
        /// </summary>
        const float MouseMoveDismissalThreshold = 0.5f;
        /// <summary>
        /// Distance the real mouse must move away from a position set by SetVirtualCursorPosition
        /// before the cursor follows the system mouse again.
        /// </summary>
        const float ResyncThreshold = 2f;
        bool isVirtualCursorManuallyControlled;

        /// <summary>
        /// Shared by Update and the click, right-click and scroll handlers; each clears it before
        /// raycasting, so its contents only hold for the handler that filled it.
        /// </summary>
        private readonly List<RaycastResult> cachedRaycastResults = new();

        /// <summary>
        /// Keeps SetupMouseControlBindings from subscribing the click and scroll handlers more than
        /// once.
        /// </summary>
        bool hasSetUpMouseBindings;

        Camera mainCamera;
        /// <summary>
        /// Reused across calls so fields such as clickCount carry over between clicks;
        /// ResetInputSystemState nulls it so the next request builds a fresh one.
        /// </summary>
        PointerEventData currentPointerEventData;
        /// <summary>
        /// Unscaled time of the last left press, used by ClickStarted to count repeated clicks.
        /// </summary>
        float lastClickTime = 0f;
        /// <summary>
        /// Shared window: both the pointer clickCount check and the file double-click check use 0.5
        /// seconds.
        /// </summary>
        const float DoubleClickTime = 0.5f;

        /// <summary>
        /// Sound of the last key press; it is stopped with a fade-out before the next key-press
        /// sound starts.
        /// </summary>
        EventInstance currentKeyboardInstance;

        // Keys whose keyboard sounds are skipped while the Next Rooms window is focused.
        private static readonly HashSet<Key> NextRoomsReservedKeys = new()
        {
            Key.W, Key.A, Key.S, Key.D, Key.E,
            Key.UpArrow, Key.DownArrow, Key.LeftArrow, Key.RightArrow,
        };

        // ==================== SCENE LIFECYCLE ====================
        public override DESceneType[] GetTargetScenes()
        {
            // Registers the controller for the global scene set.
            return new[] { DESceneType.Global };
        }

        /// <summary>
        /// Does no setup work; binding happens in Awake, Start and the scene-load callback.
        /// </summary>
        public override Cysharp.Threading.Tasks.UniTask Initialize()
        {
            // Cheap: no allocations, no coroutines started.
            return Cysharp.Threading.Tasks.UniTask.CompletedTask;
        }

        void Awake()
        {
            // Keeps one persistent controller: a second copy destroys its GameObject, and the
            // first becomes Instance and survives scene loads.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
                // Because the object outlives scenes, scene references such as the canvas, camera
                // and cursor are re-resolved in OnSceneLoad.
                DontDestroyOnLoad(gameObject);
            }

            PlayerControls = new PlayerControls();
            PlayerControls.PSOD.Disable();
            timeSinceLastKeyboardKeyHold = 0;

            // The demo restart binding is only attached in showcase builds.
            if (BuildType.IsShowcase) PlayerControls.Gameplay.DemoRestart.performed += RestartDemo;

            selectedFiles = new List<SelectableFile>();
            isInputInteractable = true;
            isVirtualCursorImageLock = false;
            lastKnownScreenWidth = Screen.width;
            lastKnownScreenHeight = Screen.height;
        }

        void Start()
        {
            // The system cursor is hidden because the virtual cursor stands in for it.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.None;

            // Start binds for the scene that is already active; later scenes go through
            // OnSceneLoad.
            ConfigureInputModule();

            var activeScene = SceneManager.GetActiveScene();
            TryBindWindowCanvas(activeScene);

            if (DesktopExplorerUtils.IsDesktopScene(activeScene))
            {
                TryBindContextMenuController();
            }

            SetupMouseControlBindings();
            BindVirtualCursorInScene();
        }

        /// <summary>
        /// Looks up the canvas named WindowCanvas and caches its RectTransform and world camera.
        /// Screensavers and cutscenes whose name lacks FSS are skipped, and when nothing is found
        /// the previous references stay as they were.
        /// </summary>
        void TryBindWindowCanvas(Scene scene)
        {
            var sceneType = DesktopExplorerUtils.GetSceneType(scene);
            if (sceneType == DESceneType.Screensaver || (DesktopExplorerUtils.IsCutscene(scene) && !scene.name.Contains("FSS"))) return;

            var canvasGO = GameObject.Find("WindowCanvas");
            if (!canvasGO) return;

            this.windowCanvas = canvasGO.GetComponent<Canvas>();
            this.windowCanvasRect = this.windowCanvas.GetComponent<RectTransform>();
            this.mainCamera = this.windowCanvas.worldCamera;
        }

        /// <summary>
        /// Takes the first ContextMenuController under the canvas, including inactive children, and
        /// only logs a warning when none exists.
        /// </summary>
        void TryBindContextMenuController()
        {
            if (!windowCanvas) return;

            var candidates = windowCanvas.GetComponentsInChildren<ContextMenuController>(true);
            this.contextMenuController = candidates.FirstOrDefault();

            if (!contextMenuController)
            {
                Debug.LogWarning("InputController - no ContextMenuController found under windowCanvas.");
            }
        }

        /// <summary>
        /// Per-frame pointer pass. It tracks key holds, syncs or binds the cursor, and moves a
        /// grabbed window. It then raycasts at the cursor and either advances a drag, ends a
        /// released drag, or sends hover events filtered by window stacking order.
        /// </summary>
        void Update()
        {
            // A bound cursor whose object is inactive stops the whole frame, including the
            // key-hold tracking below.
            if (virtualCursor && !virtualCursor.gameObject.activeInHierarchy) { return; }

            // The raw delta is read before syncing; it gates the MouseMove event and every drag
            // check this frame.
            var mouseMovement = Mouse.current.delta.ReadValue();

            // Track keyboard hold timing for the OS
            if (isPressingKeyboardKey || (Keyboard.current != null && Keyboard.current.anyKey.isPressed))
            {
                timeSinceLastKeyboardKeyHold += Time.deltaTime;
                if (timeSinceLastKeyboardKeyHold >= HoldingKeyboardKeySamplingRate)
                {
                    DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.KeyboardInput));
                    timeSinceLastKeyboardKeyHold = 0;
                }
            }

            // if we didn't find some way to set a cursor,
            // get out of here we can't interact with anything
            if (virtualCursor)
            {
                // Keep custom cursor locked to the real system mouse only if needed.
                // We can detect mouse movement/position difference whenever moving from desktop
                // to full screen scene. This makes sure we only set virtual cursor position
                // if it needs to update its position and not cause jitters.
                SyncVirtualCursorToSystemMouse();
                if (mouseMovement.sqrMagnitude > MouseMoveDismissalThreshold * MouseMoveDismissalThreshold)
                {
                    SendMouseEvent(DEOSEventType.MouseMove);
                }
            }
            else
            {
                // Without a VirtualCursor-tagged object nothing can be hit-tested, so the frame
                // ends. A successful bind continues this frame without syncing.
                bool didBind = this.BindVirtualCursorInScene();
                if (!didBind) return;
            }

            var pointerData = GetCurrentVirtualPointerData();

            // First, find the window being dragged. If we don't do this first, then our hovered selectable (if there is one) will override it
            // which will cause windows to not be draggable if you are dragging them directly over another window
            if (selectedWindow)
            {
                // The grabbed window follows the cursor every frame. The drag event here needs
                // IsCursorDragging, which is false once isDragging is set, so at most one drag
                // event comes from this spot per grab.
                selectedWindow.GetComponent<RectTransform>().anchoredPosition = mousePosition + zMouseOffset;
                if (IsCursorDragging(mouseMovement))
                {
                    ExecuteEvents.Execute(selectedWindow.gameObject, pointerData, ExecuteEvents.dragHandler);
                }
            }

            // find all the things we are hovering over
            cachedRaycastResults.Clear();
            // RaycastAll sorts the hits front-most first, so index 0 is the topmost element under
            // the cursor.
            EventSystem.current.RaycastAll(pointerData, cachedRaycastResults);

            // With nothing under the cursor the frame ends before HoverBaseUI, so hoverObject
            // keeps its value until something is hit again.
            if (cachedRaycastResults.Count == 0) return;

            pointerData.pointerPressRaycast = cachedRaycastResults[0];
            pointerData.pointerCurrentRaycast = cachedRaycastResults[0];

            // DRAGGING
            // detects if the cursor is dragging (the user held down on the mouse so we set things up for potential dragging).
            // and then we confirm that we actually wanted to drag and not just click
            if (HasCursorStartedDragging(mouseMovement)) { HandleBeginDrag(pointerData); }

            if (isLeftClickHold)
            {
                timeHoldingClickInSeconds += Time.deltaTime;
                if (clickedObject)
                {
                    HandleDrag(pointerData, mouseMovement);
                }
            }
            else
            {
                // ClickEnded only ends window drags, so a drag of any other object is ended here
                // on the first frame after release, and hover is skipped that frame.
                if (isDragging && draggingObject)
                {
                    HandleEndDrag(pointerData);
                    return;
                }
                else
                {
                    if (!isInputInteractable) return;
                    if (!DEWindowManager.Instance) return;

                    // Find returns a default RaycastResult whose gameObject is null when no hit is
                    // tagged SoftwareWindow, so hitProgram is null in that case.
                    var hitProgram = GetSoftwareWindowHitFromLayer(cachedRaycastResults);
                    var currentFocusedWindow = DEWindowManager.Instance.GetCurrentFocusedWindow();
                    var hottestProgram = hitProgram ? hitProgram.GetComponent<WindowController>() : null;

                    if (hottestProgram)
                    {
                        selectedWindowController = hottestProgram;

                        // Hover only reaches elements at or above the window's sorting order. For
                        // example, with the window at order 5, hits at order 3 behind it are
                        // dropped, so things under a window do not light up.
                        if (hottestProgram != currentFocusedWindow)
                        {
                            var results = cachedRaycastResults.Where(result => result.sortingOrder >= hottestProgram.GetWindowOrderInLayer()).ToList();
                            HoverBaseUI(pointerData, results);
                            return;
                        }
                        else
                        {
                            var results = cachedRaycastResults.Where(result => currentFocusedWindow && result.sortingOrder >= currentFocusedWindow.GetWindowOrderInLayer()).ToList();
                            HoverBaseUI(pointerData, results);
                            return;
                        }
                    }
                }

                // Reached when no window was hit, so every hit is considered for hover.
                HoverBaseUI(pointerData, cachedRaycastResults);
            }
        }

        void OnEnable()
        {
            PlayerControls.Enable();
            // Window events reach ReceiveMessage only while the component is enabled.
            DEWindowObserver.Instance.AddSubscriber(this, false);

            // Scene callbacks are attached per enable and removed in OnDisable, so they do not
            // stack.
            SceneManager.sceneLoaded += OnSceneLoad;
            SceneManager.sceneUnloaded += OnSceneUnload;
        }

        void OnDisable()
        {
            PlayerControls?.Disable();

            SceneManager.sceneLoaded -= OnSceneLoad;
            SceneManager.sceneUnloaded -= OnSceneUnload;

            DEWindowObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Regaining focus hides the system cursor and flushes stale mouse state. Losing it shows
        /// the system cursor and records the frame so clicks arriving on that frame and the next
        /// are ignored. For example, focus lost at frame 500 blocks clicks on frames 500 and 501,
        /// and frame 502 passes.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.None;

                FlushAndResetInputState();
            }
            else
            {
                Cursor.visible = true;
                frameFocusLost = Time.frameCount;
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                FlushAndResetInputState();
            }
        }

        /// <summary>
        /// The Gameplay map is disabled while the mouse device is reset and the input system
        /// updated, so the reset's button releases do not reach the Click handlers. The map is then
        /// re-enabled and the controller's own drag and click state is cleared.
        /// </summary>
        void FlushAndResetInputState()
        {
            PlayerControls.Gameplay.Disable();
            if (Mouse.current != null)
            {
                InputSystem.ResetDevice(Mouse.current);
            }

            InputSystem.Update();

            PlayerControls.Gameplay.Enable();

            ResetInputSystemState();
        }

        /// <summary>
        /// Maps the system mouse into the canvas's anchored space. Outside the canvas the virtual
        /// cursor is pinned to the edge and the system cursor is shown. Inside, the virtual cursor
        /// follows the mouse unless SetVirtualCursorPosition placed it and the mouse has not yet
        /// moved ResyncThreshold away.
        /// </summary>
        void SyncVirtualCursorToSystemMouse()
        {
            if (!windowCanvas)
            {
                // Logs on every frame until a canvas is bound.
                Debug.Log("canvas not bound yet (e.g. entered directly into this scene)");
                return;
            }

            var systemMousePosition = Mouse.current.position.ReadValue();

            // Ensure we have the correct rect transform and camera (handles resolution changes)
            windowCanvasRect = windowCanvas.GetComponent<RectTransform>();
            // Overlay canvases need a null camera for this conversion; the result is relative to
            // the canvas pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                windowCanvasRect,
                systemMousePosition,
                windowCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : mainCamera,
                out var localPoint
            );
            var sizeDelta = windowCanvasRect.sizeDelta;
            var pivot = windowCanvasRect.pivot;

            // Convert UI-local point (origin at canvas center) to anchored-position space (origin at TOP-LEFT, Y negative downward)
            var anchoredPosition = localPoint + new Vector2(sizeDelta.x * pivot.x, -sizeDelta.y * (1f - pivot.y));
            var expectedMousePosition = ClampPositionToCanvas(anchoredPosition);

            var sqrDistance = (anchoredPosition - expectedMousePosition).sqrMagnitude;
            // The mouse counts as inside when clamping barely moves the point. For example, (2000,
            // -100) on a 1920-wide canvas clamps to (1920, -100); the squared distance is 6400,
            // well over 0.01, so it is outside.
            var mouseIsWithinScreenBounds = sqrDistance <= DraggingThreshold;
            Cursor.visible = !mouseIsWithinScreenBounds;

            // If the mouse has moved out of the screen into the virtual cursor/window manager space
            if (!mouseIsWithinScreenBounds)
            {
                // While outside, the manual-control flag is left untouched, so it still applies
                // when the mouse comes back in.
                virtualCursor.anchoredPosition = expectedMousePosition;
                mousePosition = expectedMousePosition;
                return;
            }

            // If we got moved using SetVirtualCursorPosition, we want to stay put there.
            // Either we move inside of the screen space itself or until we move away from our current spot by a certain amount
            if (isVirtualCursorManuallyControlled)
            {
                // This would need to be tweaked on high resolution displays
                // Probably need to use the Screen size somehow to determine what movement managers are needed.
                var distance = Vector2.Distance(virtualCursor.anchoredPosition, anchoredPosition);
                if (distance > ResyncThreshold)
                    isVirtualCursorManuallyControlled = false;
            }

            // We shouldn't change mouse position if we're setting it manually through SetVirtualCursorPosition
            if (!isVirtualCursorManuallyControlled)
            {
                virtualCursor.anchoredPosition = anchoredPosition;
                mousePosition = anchoredPosition;
            }
        }

        /// <summary>
        /// Keeps x in [0, width] and y in [-height, 0], matching the top-left origin with y
        /// negative downward.
        /// </summary>
        Vector2 ClampPositionToCanvas(Vector2 position)
        {
            var size = windowCanvasRect.sizeDelta;

            // allowed anchoredPosition bounds (top-left origin)
            var minPosition = new Vector2(0f, -size.y);
            var maxPosition = new Vector2(size.x, 0f);

            var p = position;
            p.x = Mathf.Clamp(p.x, minPosition.x, maxPosition.x);
            p.y = Mathf.Clamp(p.y, minPosition.y, maxPosition.y);
            return p;
        }

        /**
        * Clean up any state that could persist between scene transitions or refocus events.
        * This ensures we don't get "stuck" in dragging, clicking, or windows still following the cursor.
        */
        void ResetInputSystemState()
        {
            // The mouse device is reset again here, in addition to the reset done by
            // FlushAndResetInputState before it calls this method.
            if (Mouse.current != null)
            {
                InputSystem.ResetDevice(Mouse.current);
            }

            // Reset all interaction state
            isLeftClickHold = false;
            // hoverObject is not cleared, and hasEmittedBeginDrag is only cleared when a drag was
            // in progress.
            timeHoldingClickInSeconds = 0f;

            if (clickedObject)
            {
                clickedObject = null;
            }

            if (isDragging)
            {
                isDragging = false;
                hasEmittedBeginDrag = false;
                draggingObject = null;
            }

            if (selectedWindow)
            {
                selectedWindow = null;
            }

            // Dropping the cached pointer data also drops its click count.
            currentPointerEventData = null;
        }

        /// <summary>
        /// Meant to be called from outside whenever the display may have changed; it does nothing
        /// unless the width or height differs from the last one seen.
        /// </summary>
        public void OnScreenResolutionChange()
        {
            if (Screen.width == lastKnownScreenWidth && Screen.height == lastKnownScreenHeight) return;

            Debug.Log($"[InputController] Screen resolution changed from " +
                      $"{lastKnownScreenWidth}x{lastKnownScreenHeight} to {Screen.width}x{Screen.height}. " +
                      $"Resetting Input System mouse device.");

            lastKnownScreenWidth = Screen.width;
            lastKnownScreenHeight = Screen.height;

            if (Mouse.current != null)
            {
                InputSystem.ResetDevice(Mouse.current);
                // The update right after the reset processes it immediately instead of waiting for
                // the next input frame.
                InputSystem.Update();
            }

            if (windowCanvas)
            {
                windowCanvasRect = windowCanvas.GetComponent<RectTransform>();
            }
        }

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            switch (windowEvent.WindowEventType)
            {
                case DEWindowEventType.ShowTooltip:
                    // A tooltip is refused while one exists or while a list menu reference is set;
                    // the list menu check looks only at the reference, not whether the menu is
                    // active.
                    if (windowCanvas && !activeTooltip && !currentListMenuGameObject)
                    {
                        // The tooltip is offset by multiples of the cursor size: five widths right
                        // and three heights down. A 32x32 cursor gives (+160, -96).
                        var slightMouseOffset = virtualCursor.sizeDelta;

                        var offsetX = slightMouseOffset.x * 5;
                        var offsetY = slightMouseOffset.y * -3;
                        activeTooltip = Instantiate(tooltipGO,
                            new Vector3(mousePosition.x + offsetX,
                                mousePosition.y + offsetY, 100f),
                            Quaternion.identity, windowCanvas.transform);
                        activeTooltip.GetComponent<TooltipController>().RenderToolTip(windowEvent.Filepath);
                    }
                    else if (!windowCanvas)
                    {
                        Debug.LogWarning("Couldn't find Desktop canvas to put tooltip");
                    }

                    break;
                case DEWindowEventType.HideTooltip:
                    if (activeTooltip)
                    {
                        Destroy(activeTooltip);
                        activeTooltip = null;
                    }

                    break;
                case DEWindowEventType.WindowClose:
                    // Closing any window clears the whole file selection.
                    CleanupSelectedFiles();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Binds the cursor if needed; the mouse handlers themselves are only subscribed the first
        /// time.
        /// </summary>
        public void EnableMouseInput()
        {
            if (!virtualCursor) this.BindVirtualCursorInScene();
            SetupMouseControlBindings();
        }

        /// <summary>
        /// Rebinds canvas and camera, points the UI input module at no actions again, and removes
        /// the scene-specific handlers before adding those for the new scene type, so handlers
        /// never pile up across loads.
        /// </summary>
        private void OnSceneLoad(Scene scene, LoadSceneMode sceneMode)
        {
            TryBindWindowCanvas(scene);
            if (windowCanvas)
            {
                windowCanvasRect = windowCanvas.GetComponent<RectTransform>();
                mainCamera = windowCanvas.worldCamera;
            }

            ConfigureInputModule();
            CleanupSceneControlBindings();
            SetupMouseControlBindings();

            switch (DesktopExplorerUtils.GetSceneType(scene))
            {
                case DESceneType.LanguagePicker:
                    // route around making the desktop cursor (for the most part)
                    // load the virtual cursor that exists on the LanguagePicker scene
                    this.BindVirtualCursorInScene();
                    break;
                case DESceneType.TitleScreen:
                    var titleScreenCursorController = GameObject.Find("BIOSController").GetComponent<TitleScreenController>();
                    break;
                case DESceneType.Desktop:
                    this.BindVirtualCursorInScene();
                    // Unlike TryBindContextMenuController, this searches only active children and
                    // expects at least one to exist.
                    var contextMenuControllers = windowCanvas.GetComponentsInChildren<ContextMenuController>();
                    contextMenuController = contextMenuControllers.First();

                    // The mouse back and forward buttons only play click sounds.
                    PlayerControls.Gameplay.NavigationBack.performed += MouseNavigationBack;
                    PlayerControls.Gameplay.NavigationForward.performed += MouseNavigationForward;
                    PlayerControls.Gameplay.NavigationBack.canceled += MouseNavigationEnded;
                    PlayerControls.Gameplay.NavigationForward.canceled += MouseNavigationEnded;

                    PlayerControls.Gameplay.KeyboardInput.performed += KeyboardInput;
                    PlayerControls.Gameplay.KeyboardInput.canceled += KeyboardInput;

                    // The cursor bound just above is given the current desktop cursor look.
                    LoadCurrentDesktopCursor();

                    break;
                case DESceneType.Screensaver:
                    PlayerControls.Gameplay.KeyboardInput.performed += KeyboardInput;
                    PlayerControls.Gameplay.KeyboardInput.canceled += KeyboardInput;
                    break;
                case DESceneType.Cutscene:
                    if (scene.name.Contains("FSS"))
                    {
                        BindVirtualCursorInScene();
                        LoadCurrentDesktopCursor();
                    }
                    break;
                case DESceneType.Login:
                    PlayerControls.Gameplay.KeyboardInput.performed += KeyboardInput;
                    PlayerControls.Gameplay.KeyboardInput.canceled += KeyboardInput;
                    break;
                case DESceneType.AdminTower:
                    PlayerControls.Gameplay.KeyboardInput.performed += KeyboardInput;
                    PlayerControls.Gameplay.KeyboardInput.canceled += KeyboardInput;
                    break;
                case DESceneType.NextRooms:
                    PlayerControls.Gameplay.KeyboardInput.performed += KeyboardInput;
                    PlayerControls.Gameplay.KeyboardInput.canceled += KeyboardInput;
                    break;
            }

            var newSceneType = DesktopExplorerUtils.GetSceneType(scene);
            // Additive loads keep the flag true while any Next Rooms scene is still loaded, even
            // when the scene just loaded is of another type.
            isNextRoomsOpen = newSceneType == DESceneType.NextRooms || DESceneUtils.AnySceneTypeActive(DESceneType.NextRooms, null);
            isDesktopScene = DesktopExplorerUtils.IsDesktopScene(scene) || isNextRoomsOpen;
        }

        private void OnSceneUnload(Scene scene)
        {
            // Only unloading a Next Rooms scene changes the flag; the unloaded scene is passed to
            // the check.
            if (DesktopExplorerUtils.GetSceneType(scene) != DESceneType.NextRooms) return;
            isNextRoomsOpen = DESceneUtils.AnySceneTypeActive(DESceneType.NextRooms, scene);
        }

        /// <summary>True when the currently focused window is the Next Rooms mall.</summary>
        private bool IsNextRoomsFocused()
        {
            // The window manager's focused window must be of software type Mall.
            if (!isNextRoomsOpen) return false;
            if (!DEWindowManager.Instance) return false;
            var focused = DEWindowManager.Instance.GetCurrentFocusedWindow();
            return focused && focused.softwareType == DESoftwareType.Mall;
        }

        private void ConfigureInputModule()
        {
            // Without an active EventSystem there is no module to configure.
            if (!EventSystem.current) return;
            var newInputModule = EventSystem.current.GetComponent<InputSystemUIInputModule>();
            if (newInputModule)
            {
                // point our input module (in current Event System) to use GameInput instead of creating a new one. We need the input controls to be in one place otherwise
                // we get the error: The same binding is present multiple times in the set of enabled controls.
                // This happens because the UI Input Module creates a new instance of the GameInput. This instance is used on the Event System Game Object OR a new Event System that is created.
                // However, we also want our controls to be disabled/enabled whenever the player walks or interacts with the computer.
                // Eventually we will remove the need to use the UI Input Module and have a centralized input controller.
                // If we just want to simulate mouse clicks without having different input schemes,
                // we can do that without using a UI Input Module e.g. use onButtonClicked()
                newInputModule.point = InputActionReference.Create(null);
                newInputModule.leftClick = InputActionReference.Create(null);
                newInputModule.middleClick = InputActionReference.Create(null);
                newInputModule.rightClick = InputActionReference.Create(null);
                newInputModule.scrollWheel = InputActionReference.Create(null);
            }
        }

        /// <summary>
        /// These handlers stay subscribed for the object's life; CleanupSceneControlBindings leaves
        /// them alone.
        /// </summary>
        private void SetupMouseControlBindings()
        {
            if (hasSetUpMouseBindings) return;
            this.PlayerControls.Gameplay.Click.performed += ClickStarted;
            this.PlayerControls.Gameplay.Click.canceled += ClickEnded;
            this.PlayerControls.Gameplay.RightClick.performed += RightClickStarted;
            this.PlayerControls.Gameplay.RightClick.canceled += RightClickEnded;
            this.PlayerControls.Gameplay.MouseScroll.performed += OnScroll;

            hasSetUpMouseBindings = true;
        }

        /// <summary>
        /// True on a moving frame after HandleDrag has set isDragging, and only until beginDrag has
        /// been sent.
        /// </summary>
        private bool HasCursorStartedDragging(Vector2 mouseMovement)
        {
            return mouseMovement != Vector2.zero && isDragging && clickedObject &&
                   IsDraggable(clickedObject) && !hasEmittedBeginDrag && isInputInteractable;
        }

        /// <summary>
        /// Needs the button held at least DraggingThreshold seconds with the mouse moving. At 60
        /// fps one held frame adds about 0.0167 s, so the first moving frame after a press usually
        /// qualifies.
        /// </summary>
        private bool IsCursorDragging(Vector2 mouseMovement)
        {
            return mouseMovement != Vector2.zero && timeHoldingClickInSeconds >= DraggingThreshold &&
                   IsDraggable(clickedObject) && !isDragging && isInputInteractable;
        }

        /// <summary>
        /// The first two tests look at clickedObject and the last at the argument; callers pass
        /// clickedObject, so all three concern the same object.
        /// </summary>
        private bool IsDraggable(Selectable selectable)
        {
            return clickedObject is IDragHandler || clickedObject.CompareTag("WindowHandle") ||
                   selectable.TryGetComponent(typeof(WindowResizeHandler), out var _);
        }

        /// <summary>
        /// Takes a screen-space point, converts it to a world position on the canvas, and clamps
        /// the result in anchored space. The manual-control flag then keeps
        /// SyncVirtualCursorToSystemMouse from pulling the cursor back until the real mouse moves
        /// away.
        /// </summary>
        public void SetVirtualCursorPosition(Vector2 newPosition)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(windowCanvasRect, newPosition, mainCamera, out var worldPosition);
            virtualCursor.position = worldPosition;

            var clampedPosition = ClampPositionToCanvas(virtualCursor.anchoredPosition);
            virtualCursor.anchoredPosition = clampedPosition;
            mousePosition = clampedPosition;
            this.isVirtualCursorManuallyControlled = true;
        }

        /// <summary>
        /// Projects the cursor's world position to screen pixels through mainCamera. The button is
        /// reset to Left on each call, which undoes the Right set by a previous right click.
        /// </summary>
        public PointerEventData GetCurrentVirtualPointerData()
        {
            var screenPos = RectTransformUtility.WorldToScreenPoint(mainCamera, virtualCursor.position);

            currentPointerEventData ??= new PointerEventData(EventSystem.current);
            currentPointerEventData.position = screenPos;
            currentPointerEventData.button = PointerEventData.InputButton.Left;

            return currentPointerEventData;
        }

        // Cached accessor for other scripts that need to push programs via the canvas.
        public ContextMenuController GetContextMenuController() => contextMenuController;

        /// Returns false if not in a scene that has a resettable virtual cursor instance
        /// e.g. loading into Title Screen from the Start button (at the top of the transition scene stack)
        /// We don't need to auto find context menu controller here, because if we have a Virtual Cursor Controller instance,
        /// there's a WindowCanvas instance and ContextMenuController is BEFORE VirtualCursorController in the hierarchy
        private bool BindVirtualCursorInScene()
        {
            var virtualCursorGO = GameObject.FindWithTag("VirtualCursor");
            if (!virtualCursorGO) return false;

            // The GameObject is looked up by tag a second time here; the cursor is placed at the
            // remembered mousePosition.
            virtualCursor = GameObject.FindWithTag("VirtualCursor").GetComponent<RectTransform>();
            virtualCursor.anchoredPosition = mousePosition; // Explicit set is needed cause the activation sets it back to zero.
            virtualCursorController = virtualCursorGO.gameObject.GetComponent<VirtualMouseController>();

            // The system cursor's visibility follows showSystemCursor once a virtual cursor is
            // bound.
            Cursor.visible = showSystemCursor;

            return true;
        }

        public void ResetVirtualCursor()
        {
            BindVirtualCursorInScene();
        }

        /// <summary>
        /// Binds a given controller directly instead of looking it up by tag.
        /// </summary>
        public void UpdateVirtualCursorInScene(VirtualMouseController virtualMouseController)
        {
            virtualCursor = virtualMouseController.gameObject.GetComponent<RectTransform>();
            virtualCursor.anchoredPosition = mousePosition; // Explicit set is needed cause the activation sets it back to zero.
            virtualCursorController = virtualMouseController;
        }

        public void CleanupVirtualCursorControllerInstance()
        {
            virtualCursorController = null;
        }

        /// <summary>
        /// Replaces the selection; the last file in the list becomes lastSelectedFile, and an empty
        /// list just clears the selection.
        /// </summary>
        public void SetSelectedFiles(List<SelectableFile> files)
        {
            CleanupSelectedFiles();

            foreach (var file in files)
            {
                SelectFile(file);
            }
        }

        /// <summary>
        /// Returns the live list, so callers see later changes.
        /// </summary>
        public List<SelectableFile> GetSelectedFiles()
        {
            return selectedFiles;
        }

        public SelectableFile GetLastSelectedFile()
        {
            return lastSelectedFile;
        }

        /// <summary>
        /// Sends a mouse OS event. For moves, with no grabbed window, or when the selected window's
        /// path is not valid, the event carries clickedObject. Otherwise the event carries that
        /// window's file data, read asynchronously. The path is read before the await, so
        /// ClickEnded clearing selectedWindowController right after the call does not change which
        /// file is read.
        /// </summary>
        private async void SendMouseEvent(DEOSEventType eventType)
        {
            if (eventType == DEOSEventType.MouseMove || !selectedWindow ||
                !DesktopExplorerUtils.IsValidFilepath(selectedWindowController?.Filepath))
            {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(eventType, clickedObject));
                return;
            }

            try
            {
                if (!selectedWindowController)
                {
                    return;
                }

                var fileData =
                    await FileIO.ReadFileFromFilePath(selectedWindowController!.Filepath, DEUser.NotSet);

                // After the await, the event is dropped if focus was lost meanwhile or within the
                // last frame.
                if (!Application.isFocused || Time.frameCount - frameFocusLost <= 1) return;
                DEOSObserver.Instance.SendMessage(new DEOSEvent(eventType, fileData.data));
            }
            catch
            {
                // A failed read falls back to the clickedObject event under the same focus check.
                if (!Application.isFocused || Time.frameCount - frameFocusLost <= 1) return;
                DEOSObserver.Instance.SendMessage(new DEOSEvent(eventType, clickedObject));
            }
        }

        /// <summary>
        /// Fills the pointer data as a fresh press on the topmost hit. It then sends pointerDown
        /// and initializePotentialDrag to the first hit carrying a Selectable and records it as
        /// clickedObject. An empty list changes nothing, and clickCount is set to 1 here, replacing
        /// the count computed in ClickStarted.
        /// </summary>
        private void CheckBaseUI(PointerEventData eventData, List<RaycastResult> results)
        {
            if (results.Count < 1) return;
            var topResult = results.First();

            eventData.pointerEnter = topResult.gameObject;
            eventData.pointerPress = topResult.gameObject;
            eventData.pointerDrag = topResult.gameObject;
            eventData.eligibleForClick = true;
            eventData.pointerPressRaycast = topResult;
            eventData.pointerCurrentRaycast = topResult;
            eventData.pressPosition = eventData.position;
            eventData.clickTime = Time.unscaledTime;
            eventData.clickCount = 1;

            var selectableBaseUIInPath = results
                .Select(result => result.gameObject.GetComponent<Selectable>()).Where(selectable => selectable);

            foreach (var selectable in selectableBaseUIInPath)
            {
                ExecuteEvents.Execute(selectable.gameObject, eventData, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(selectable.gameObject, eventData, ExecuteEvents.initializePotentialDrag);
                clickedObject = selectable;
                break;
            }
        }

        /// <summary>
        /// Finds the front-most hit with a Selectable. The same object as before gets pointerMove;
        /// a different one makes the old hover get pointerExit and the new one pointerEnter. When
        /// no hit has a Selectable, the old hover gets pointerExit and is cleared.
        /// </summary>
        private void HoverBaseUI(PointerEventData eventData, List<RaycastResult> results)
        {
            var anyHover = false;

            foreach (var result in results)
            {
                var selectable = result.gameObject.GetComponent<Selectable>();

                if (selectable)
                {
                    anyHover = true;

                    if (hoverObject == selectable)
                    {
                        ExecuteEvents.Execute(hoverObject.gameObject, eventData, ExecuteEvents.pointerMoveHandler);
                        return;
                    }

                    if (hoverObject)
                    {
                        ExecuteEvents.Execute(hoverObject.gameObject, eventData, ExecuteEvents.pointerExitHandler);
                    }

                    ExecuteEvents.Execute(selectable.gameObject, eventData, ExecuteEvents.pointerEnterHandler);
                    hoverObject = selectable;
                    break;
                }
            }

            if (!hoverObject || anyHover) return;
            ExecuteEvents.Execute(hoverObject.gameObject, eventData, ExecuteEvents.pointerExitHandler);
            hoverObject = null;
        }

        public Selectable GetCurrentHoveredObject()
        {
            return hoverObject;
        }

        private void SelectFile(SelectableFile fileToSelect)
        {
            selectedFiles.Add(fileToSelect);
            fileToSelect.SelectFile();
            lastSelectedFile = fileToSelect;
        }

        public void CleanupSelectedFiles()
        {
            foreach (var file in selectedFiles)
            {
                file?.DeselectFile();
            }

            selectedFiles.Clear();
        }

        /// <summary>
        /// Returns the first hit on the named layer, or null, since Find yields a default result
        /// whose gameObject is null when nothing matches.
        /// </summary>
        private GameObject GetObjectHitFromLayer(List<RaycastResult> orderedRayCastResults, string layerName)
        {
            return orderedRayCastResults
                .Find(x => x.gameObject.layer == LayerMask.NameToLayer(layerName)).gameObject;
        }

        private GameObject GetObjectHitWithName(List<RaycastResult> orderedRayCastResults, string name)
        {
            return orderedRayCastResults.Find(x => x.gameObject.name.Contains(name)).gameObject;
        }

        /// <summary>
        /// Looks only at the very top hit and returns it only when it is tagged
        /// OOBSoftwareComponent.
        /// </summary>
        private static GameObject GetTopmostOutOfBoundsComponent(List<RaycastResult> orderedRaycastResults)
        {
            if (orderedRaycastResults == null || orderedRaycastResults.Count == 0) return null;

            var topMostHit = orderedRaycastResults[0].gameObject;
            return topMostHit.CompareTag("OOBSoftwareComponent") ? topMostHit : null;
        }

        /// <summary>
        /// First hit tagged SoftwareWindow, or null when there is none.
        /// </summary>
        private GameObject GetSoftwareWindowHitFromLayer(List<RaycastResult> orderedRayCastResults)
        {
            return orderedRayCastResults.Find(x => x.gameObject.CompareTag("SoftwareWindow")).gameObject;
        }

        /// <summary>
        /// Deactivates the menu but keeps the reference, which still blocks tooltips.
        /// </summary>
        public void DisableContextMenus()
        {
            if (currentListMenuGameObject)
            {
                currentListMenuGameObject.SetActive(false);
            }
        }

        public void SetListMenu(GameObject listMenuGO)
        {
            currentListMenuGameObject = listMenuGO;
        }

        /// <summary>
        /// Called after file views are rebuilt, so selections and menus are dropped.
        /// </summary>
        public void DidReloadFileRendering()
        {
            CleanupSelectedFiles();
            DisableContextMenus();
        }

        public Canvas GetMainCanvas()
        {
            return windowCanvas;
        }

        /// <summary>
        /// Only an active start menu is dismissed.
        /// </summary>
        public void DismissStartMenu()
        {
            if (!currentStartMenu || !currentStartMenu.gameObject.activeInHierarchy) return;
            currentStartMenu.Dismiss();
        }

        /// <summary>
        /// Walks up from the handle's parent, not the handle itself, and returns the first ancestor
        /// tagged SoftwareWindow, or null at the root.
        /// </summary>
        private GameObject GetProgramFromHandle(GameObject handle)
        {
            var trsf = handle.transform;
            while (trsf.parent)
            {
                trsf = trsf.parent;
                if (trsf.gameObject.CompareTag("SoftwareWindow"))
                {
                    return trsf.gameObject;
                }
            }

            return null;
        }

        public void SetStartMenuReference(StartMenuController startMenu)
        {
            currentStartMenu = startMenu;
        }

        private void LoadCurrentDesktopCursor()
        {
            virtualCursorController?.LoadCurrentDesktopCursor();
        }

        public void SetVirtualCursorImageLock(bool lockVirtualCursorImage)
        {
            isVirtualCursorImageLock = lockVirtualCursorImage;
        }

        /// <summary>
        /// While input is disabled, only Disabled is accepted outside cutscenes; in cutscene mode
        /// Disabled, CutsceneDialog and Default pass. For example, Default with input off and no
        /// cutscene is dropped at the first check.
        /// </summary>
        public void SetVirtualCursorImage(DECursor cursor)
        {
            if (!isInputInteractable)
            {
                if (cursor != DECursor.Disabled && !isCutsceneMode) return;
                if (cursor != DECursor.Disabled && cursor != DECursor.CutsceneDialog && cursor != DECursor.Default) return;
            }
            // Rebind virtual cursor if we don't have a controller instance
            if (!virtualCursorController) BindVirtualCursorInScene();

            // Use a lock for when we have the arrow pointing over a UI element (hovering start menu, etc.)
            // so that we don't flicker between different cursors.
            if (isVirtualCursorImageLock) return;

            virtualCursorController?.SetVirtualCursorImage(cursor);
        }

        /// <summary>
        /// This and the following cursor pass-throughs rebind by tag first when no controller is
        /// cached.
        /// </summary>
        public void HideVirtualCursor()
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            virtualCursorController?.HideVirtualCursor();
        }

        public void ShowVirtualCursor()
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            virtualCursorController?.ShowVirtualCursor();
        }

        public void SetVirtualColorTint(Color color)
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            virtualCursorController?.SetVirtualColorTint(color);
        }

        public void ResetVirtualColorTint()
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            virtualCursorController?.ResetVirtualColorTint();
        }

        public CursorSO GetVirtualCursorConfig(DECursor cursor)
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            return virtualCursorController?.GetCursorFromLibrary(cursor);
        }
        
        public void SetVirtualCursorTrail(bool isTrailEnabled)
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            virtualCursorController?.SetVirtualCursorTrail(isTrailEnabled);
        }

        public DECursor GetVirtualCursorImage()
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            return virtualCursorController.GetVirtualCursorImage();
        }

        public Sprite GetVirtualCursorSprite()
        {
            if (!virtualCursorController) BindVirtualCursorInScene();
            return virtualCursorController.GetVirtualCursorSprite();
        }

        /// <summary>
        /// Removes only the per-scene navigation and keyboard handlers; removing a handler that was
        /// never added has no effect in C#.
        /// </summary>
        private void CleanupSceneControlBindings()
        {
            this.PlayerControls.Gameplay.NavigationBack.performed -= MouseNavigationBack;
            this.PlayerControls.Gameplay.NavigationForward.performed -= MouseNavigationForward;
            this.PlayerControls.Gameplay.NavigationBack.canceled -= MouseNavigationEnded;
            this.PlayerControls.Gameplay.NavigationForward.canceled -= MouseNavigationEnded;

            this.PlayerControls.Gameplay.KeyboardInput.performed -= KeyboardInput;
            this.PlayerControls.Gameplay.KeyboardInput.canceled -= KeyboardInput;
        }

        /// <summary>
        /// When the press was on a window handle, beginDrag goes to the grabbed window rather than
        /// the handle.
        /// </summary>
        private void HandleBeginDrag(PointerEventData eventData)
        {
            if (clickedObject.CompareTag("WindowHandle") && selectedWindow)
            {
                ExecuteEvents.Execute(selectedWindow.gameObject, eventData, ExecuteEvents.beginDragHandler);
            }
            else
            {
                ExecuteEvents.Execute(clickedObject.gameObject, eventData, ExecuteEvents.beginDragHandler);
            }

            hasEmittedBeginDrag = true;
        }

        /// <summary>
        /// The first qualifying frame only marks the drag and records the object; drag events go
        /// out on later frames, to the grabbed window if there is one, otherwise to the dragged
        /// object.
        /// </summary>
        private void HandleDrag(PointerEventData eventData, Vector2 mouseMovement)
        {
            if (IsCursorDragging(mouseMovement))
            {
                isDragging = true;
                draggingObject = clickedObject;
            }
            else
            {
                if (!isDragging) return;
                if (selectedWindow)
                {
                    ExecuteEvents.Execute(selectedWindow.gameObject, eventData, ExecuteEvents.dragHandler);
                }
                else if (draggingObject)
                {
                    ExecuteEvents.Execute(draggingObject.gameObject, eventData, ExecuteEvents.dragHandler);
                }
            }
        }

        private void HandleEndDrag(PointerEventData eventData)
        {
            // Flags are cleared before the endDrag event, so a handler that checks them sees the
            // drag as over.
            isDragging = false;
            hasEmittedBeginDrag = false;

            if (selectedWindow)
            {
                ExecuteEvents.Execute(selectedWindow.gameObject, eventData, ExecuteEvents.endDragHandler);
            }
            else if (draggingObject)
            {
                ExecuteEvents.Execute(draggingObject.gameObject, eventData, ExecuteEvents.endDragHandler);
            }

            draggingObject = null;
        }

        /// <summary>
        /// Left-press pipeline. After focus and cursor checks, it emits the OS MouseDown event and
        /// starts the hold, then raycasts. It routes the press to blocking overlays, menus, window
        /// handles, files and window focus before the base UI press.
        /// </summary>
        private void ClickStarted(InputAction.CallbackContext context)
        {
            if (!Application.isFocused) return;
            if (Time.frameCount - frameFocusLost <= 1) return;
            if (!virtualCursor) return;

            // The OS event, sound and hold flag come before the raycast and the interactability
            // check, so they happen even when nothing is hit or input is disabled.
            SendMouseEvent(DEOSEventType.MouseDown);
            AudioController.PlayOneShot(FMODEvents.Instance.mouseDownClick, 0.1f);

            virtualCursorController?.Press();
            isLeftClickHold = true;

            var pointerData = GetCurrentVirtualPointerData();
            // Presses less than 0.5 s apart in unscaled time raise the count: presses at 10.0 and
            // 10.3 give 2, while 10.0 and 10.6 reset to 1.
            if (Time.unscaledTime - lastClickTime < DoubleClickTime)
                pointerData.clickCount++;
            else
                pointerData.clickCount = 1;

            lastClickTime = Time.unscaledTime;
            pointerData.clickTime = Time.unscaledTime;
            pointerData.pressPosition = pointerData.position;
            pointerData.delta = Vector2.zero;

            cachedRaycastResults.Clear();
            EventSystem.current.RaycastAll(pointerData, cachedRaycastResults);
            if (cachedRaycastResults.Count <= 0) return;

            var firstHitObject = cachedRaycastResults[0].gameObject;

            // An element under a DEAlwaysInteractable parent still takes clicks while input is
            // disabled.
            var hitAlwaysInteractable = firstHitObject.GetComponentInParent<DEAlwaysInteractable>() != null;
            if (!isInputInteractable && !hitAlwaysInteractable) return;

            // ---- BLOCKING HIT CHECK ----
            if (firstHitObject.layer == LayerMask.NameToLayer("Blocking"))
            {
                firstHitObject.GetComponent<BlockingScreenController>()?.HandleBlockingClick();
                return;
            }

            // DEWindowManager doesn't always exist (e.g. loading into Title Screen from the Start button)
            // This check gets skipped in a lot of cases since we need input for BIOS and Start Menu.
            // If either exist, we can safely retrieve the instance and check for the focused window
            if (!DEWindowManager.Instance)
            {
                // Without a window manager, only the base UI press runs.
                CheckBaseUI(pointerData, cachedRaycastResults);
                return;
            }

            var currentFocusWindow = DEWindowManager.Instance.GetCurrentFocusedWindow();
            pointerData.pointerPressRaycast = cachedRaycastResults[0];

            // ---- BASE UI/SPECIAL CASE UI LAYER CHECK ----

            // Check layers (we still need to run base UI process even if we template hit check here)
            var hitMenuButton = GetObjectHitFromLayer(cachedRaycastResults, "MenuButton");
            var hitContextMenu = GetObjectHitFromLayer(cachedRaycastResults, "ContextMenu");
            var hitStartMenuRow = GetObjectHitFromLayer(cachedRaycastResults, "StartMenuRow");

            // A hit on a context menu or start menu row goes straight to the base UI so the menu
            // can handle it. Any other click dismisses the start menu and hides context menus
            // before going on.
            if (!hitContextMenu)
            {
                if (!hitStartMenuRow)
                {
                    DismissStartMenu();
                }
                else
                {
                    CheckBaseUI(pointerData, cachedRaycastResults);
                    return;
                }

                DisableContextMenus();
            }
            else
            {
                CheckBaseUI(pointerData, cachedRaycastResults);
                return;
            }

            // Cache list menu game object
            if (hitMenuButton)
            {
                // Remembering the menu button's list menu lets a later click elsewhere hide it
                // through DisableContextMenus.
                currentSelectedMenuButton = hitMenuButton.GetComponent<MenuButtonController>();
                currentListMenuGameObject = currentSelectedMenuButton.listMenuGameObject;
            }

            // ---- WINDOW UI LAYER CHECK ----
            var hitProgram = GetSoftwareWindowHitFromLayer(cachedRaycastResults);

            // Special case software windows like Debug Menu
            var hitOOBComponent = GetTopmostOutOfBoundsComponent(cachedRaycastResults);
            // An out-of-bounds component on top takes priority, and its window is found through
            // its parents; otherwise the SoftwareWindow hit supplies the controller.
            var oobWindowController = hitOOBComponent
                ? hitOOBComponent.GetComponentInParent<WindowController>()
                : (hitProgram ? hitProgram.GetComponent<WindowController>() : null);

            // Only deselect when we click somewhere that AREN'T EITHER a file to drag, a context menu, the top menu bar, or a file hit breakpoint
            // (they are the only other places where we should be able to select a file)
            var hitFile = cachedRaycastResults.First().gameObject.layer == LayerMask.NameToLayer("File") ? cachedRaycastResults.First().gameObject : null;
            if (!hitFile && !hitContextMenu && !hitMenuButton && cachedRaycastResults.First().gameObject.layer != LayerMask.NameToLayer("SelectableDependant"))
            {
                CleanupSelectedFiles();
            }
            // ---- HANDLE DIFFERING TYPES OF WINDOW INTERACTIONS ----

            // ---- WINDOW HANDLE INTERACTION ----
            var hitProgramHandle = GetObjectHitFromLayer(cachedRaycastResults, "ProgramHandle");
            // A window is grabbed only when its handle belongs to the debug menu or a draggable
            // window, and only when that window is the front-most SoftwareWindow hit, so handles
            // showing through from behind are ignored.
            if (hitProgramHandle && isInputInteractable)
            {
                var obj = GetProgramFromHandle(hitProgramHandle);
                if (obj.name == "DebugMenuWindow(Clone)" || (oobWindowController && oobWindowController.IsWindowDraggable()))
                {
                    if (obj == hitProgram)
                    {
                        selectedWindow = obj;
                        // With the window at (400, -200) and the cursor at (450, -210), the offset
                        // is (-50, 10), and Update keeps the window at cursor plus that offset.
                        zMouseOffset = selectedWindow.GetComponent<RectTransform>().anchoredPosition -
                                       mousePosition;
                    }
                }
            }

            // ---- FILE INTERACTION ----
            if (hitFile)
            {
                var file = hitFile.GetComponentInParent<SelectableFile>();

                // double clicked
                if (lastClickTimestamp + DoubleClickTime > Time.time && file != null && selectedFiles.Count > 0 && selectedFiles[0] == file)
                {
                    file.OpenFile();
                }
                // single selection
                else
                {
                    lastClickTimestamp = Time.time;

                    if (file)
                    {
                        CleanupSelectedFiles();
                        SelectFile(file);

                        // A single click selects only this file and reports its file data to the
                        // OS.
                        DEOSEvent.Sender.SendFileClickedEvent(file.GetSelectableFileDEFile().data);
                    }
                    else if (!file)
                    {
                        CleanupSelectedFiles();
                    }
                }
            }

            // if we have a possible window to interact with (it could be via a dependant layer)
            if (oobWindowController)
            {
                selectedWindowController = oobWindowController;
                // Clicking an unfocused window passes only the hits at exactly its sorting order
                // to the base UI, then focuses it unless it is closing. A focused window passes
                // hits at or above its order.
                if (oobWindowController != currentFocusWindow)
                {
                    var results = cachedRaycastResults
                        .Where(result => result.sortingOrder == oobWindowController.GetWindowOrderInLayer()).ToList();
                    CheckBaseUI(pointerData, results);
                    if (!oobWindowController.isClosing) // Don't focus window on close
                    {
                        oobWindowController.FocusWindow(true);
                    }
                }
                else
                {
                    var results = cachedRaycastResults
                        .Where(result => currentFocusWindow && result.sortingOrder >= currentFocusWindow.GetWindowOrderInLayer()).ToList();
                    CheckBaseUI(pointerData, results);
                }
            }
            else
            {
                // With no window involved, all hits are eligible for the press.
                CheckBaseUI(pointerData, cachedRaycastResults);
            }
        }

        /// <summary>
        /// Left-release pipeline. It ends the hold, drops a grabbed window after keeping it inside
        /// the canvas, and sends pointerUp to the pressed element. It then sends pointerClick only
        /// if the release still lands on that element.
        /// </summary>
        private void ClickEnded(InputAction.CallbackContext context)
        {
            if (!Application.isFocused) return;
            if (Time.frameCount - frameFocusLost <= 1) return;
            if (!virtualCursor) return;

            AudioController.PlayOneShot(FMODEvents.Instance.mouseUpClick, 0.1f);

            virtualCursorController?.Release();
            // With input disabled, the hold and pressed element are cleared without pointerUp, the
            // OS MouseUp event, or touching a grabbed window or drag.
            if (!isInputInteractable)
            {
                isLeftClickHold = false;
                timeHoldingClickInSeconds = 0f;
                clickedObject = null;
                return;
            }
            SendMouseEvent(DEOSEventType.MouseUp);
            isLeftClickHold = false;
            selectedWindowController = null;

            timeHoldingClickInSeconds = 0f;

            if (!virtualCursor) return;
            var pointerData = GetCurrentVirtualPointerData();

            if (selectedWindow)
            {
                // Dropped windows are kept within the desktop canvas bounds, except the debug
                // menu.
                if (!selectedWindow.GetComponent<DebugMenuController>())
                {
                    DesktopExplorerUtils.ValidateRectTransformWithinDesktopCanvasBounds(
                        selectedWindow.GetComponent<RectTransform>(), windowCanvas);
                }

                // Window drags end here on release; other drags end in the next Update.
                if (isDragging)
                {
                    HandleEndDrag(pointerData);
                }

                selectedWindow = null;
            }

            // If we're currently hovering a base UI element, only simulate an actual click if we release the mouse while still hovering that element.
            // This prevents selecting something whose location changed during the click (e.g., scrolling), avoiding accidental selections.

            if (clickedObject)
            {
                ExecuteEvents.Execute(clickedObject.gameObject, pointerData, ExecuteEvents.pointerUpHandler);
                cachedRaycastResults.Clear();
                EventSystem.current.RaycastAll(pointerData, cachedRaycastResults);

                var pass = false;
                if (cachedRaycastResults.Count > 0)
                {
                    foreach (var result in cachedRaycastResults)
                    {
                        var newSelectable = result.gameObject.GetComponent<Selectable>();
                        if (!newSelectable) newSelectable = result.gameObject.GetComponentInParent<Selectable>();

                        // A hit counts when it or one of its parents carries the originally
                        // pressed Selectable.
                        if (newSelectable != clickedObject) continue;
                        pass = true;
                        break;
                    }
                }

                if (pass)
                {
                    ExecuteEvents.Execute(clickedObject.gameObject, pointerData, ExecuteEvents.pointerClickHandler);
                }

                clickedObject = null;
            }
        }

        /// <summary>
        /// Right-press pipeline: it hides open context menus, sends a right-button down and click
        /// to the first Selectable hit, and, when the top hit is a file, selects it and opens the
        /// context menu at the cursor.
        /// </summary>
        private void RightClickStarted(InputAction.CallbackContext context)
        {
            if (!Application.isFocused) return;
            if (Time.frameCount - frameFocusLost <= 1) return;
            if (!virtualCursor) return;

            virtualCursorController?.Press();
            AudioController.PlayOneShot(FMODEvents.Instance.mouseDownClick, 0.1f);
            // The press sound and cursor animation run even when input is disabled.
            if (!isInputInteractable) return;

            var pointerData = GetCurrentVirtualPointerData();

            DisableContextMenus();

            cachedRaycastResults.Clear();
            EventSystem.current.RaycastAll(pointerData, cachedRaycastResults);

            if (cachedRaycastResults.Count == 0) return;

            var firstHitObject = cachedRaycastResults.First().gameObject;

            var selectableBaseUIInPath = cachedRaycastResults
                .Select(result => result.gameObject.GetComponent<Selectable>()).Where(selectable => selectable);

            // Do base UI hover click first (mainly for desktop) before constituting more logic
            foreach (var selectable in selectableBaseUIInPath)
            {
                // The button stays Right on the shared pointer data until the next
                // GetCurrentVirtualPointerData call resets it to Left.
                pointerData.button = PointerEventData.InputButton.Right;
                pointerData.pointerPress = selectable.gameObject;
                pointerData.pointerCurrentRaycast = cachedRaycastResults.First();
                ExecuteEvents.Execute(selectable.gameObject, pointerData, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(selectable.gameObject, pointerData, ExecuteEvents.pointerClickHandler);

                // Only do context menu functionality if we hit a file that we want to be selectable
                if (firstHitObject.layer == LayerMask.NameToLayer("File"))
                {
                    // Only a File-layer top hit continues to the context menu; any other
                    // Selectable ends the handler after its click.
                    break;
                }
                
                return;
            }

            // If we correctly hit a file, unlock destroy tooltip, deselect all files,
            // select the new one, and show the context menu at virtual cursor position
            if (!firstHitObject || firstHitObject.layer != LayerMask.NameToLayer("File")) return;
            if (activeTooltip)
            {
                Destroy(activeTooltip);
                activeTooltip = null;
            }

            var file = firstHitObject.GetComponentInParent<SelectableFile>();
            if (!file.IsInteractable) return;
            // Right-clicking a file that is already selected keeps the multi-selection; otherwise
            // it becomes the only selection and its window is focused.
            if (!selectedFiles.Contains(file))
            {
                CleanupSelectedFiles();
                SelectFile(file);
                
                var window = file.GetFileContainer().Window;
                if (window)
                {
                    window.FocusWindow(false);
                }
            }

            // Context menu instance may be null if game re-loads into a scene (e.g. loading into Desktop from BIOS screen)
            if (!contextMenuController)
            {
                TryBindContextMenuController();
                if (!contextMenuController) return;
            }
            
            // The menu is stored as the current list menu, so later clicks hide it and tooltips
            // stay suppressed.
            currentListMenuGameObject = contextMenuController.ShowContextMenu(mousePosition);
        }

        private void RightClickEnded(InputAction.CallbackContext context)
        {
            if (!Application.isFocused) return;
            if (!virtualCursor) return;
            virtualCursorController?.Release();
            AudioController.PlayOneShot(FMODEvents.Instance.mouseUpClick, 0.1f);
        }

        private void OnScroll(InputAction.CallbackContext context)
        {
            // Every scroll, including a horizontal-only one, calls DeselectFile on each selected
            // file before the checks below; the list itself is not emptied.
            if (!Application.isFocused) return;
            foreach (var file in selectedFiles)
            {
                file.DeselectFile();
            }

            var scrollMovement = context.ReadValue<Vector2>();
            // Only vertical scroll is forwarded.
            if (scrollMovement.y == 0) return;

            var pointerData = GetCurrentVirtualPointerData();

            cachedRaycastResults.Clear();
            EventSystem.current.RaycastAll(pointerData, cachedRaycastResults);

            if (cachedRaycastResults.Count == 0) return;

            // Walks the hits front to back; the first one inside a ScrollRect, checked first, or
            // inside a TMP input field gets the scroll event, and nothing further is sent.
            foreach (var result in cachedRaycastResults)
            {
                var scrollZone = result.gameObject.GetComponentInParent<ScrollRect>();
                if (scrollZone)
                {
                    var scrollData = new PointerEventData(EventSystem.current)
                    {
                        position = pointerData.position,
                        scrollDelta = scrollMovement
                    };
                    ExecuteEvents.Execute(scrollZone.gameObject, scrollData, ExecuteEvents.scrollHandler);
                    return;
                }

                var textInputZone = result.gameObject.GetComponentInParent<TMPro.TMP_InputField>();
                if (!textInputZone) continue;
                var scrollTextInputData = new PointerEventData(EventSystem.current)
                {
                    position = pointerData.position,
                    scrollDelta = scrollMovement
                };
                ExecuteEvents.Execute(textInputZone.gameObject, scrollTextInputData, ExecuteEvents.scrollHandler);
                return;
            }
        }

        /// <summary>
        /// Cutscene mode also turns input off; while it is on, SetVirtualCursorImage accepts the
        /// cutscene cursor images.
        /// </summary>
        public void SetCutsceneInput(bool isCutscene)
        {
            this.isCutsceneMode = isCutscene;
            SetInputInteractable(!isCutscene);
        }

        /// <summary>
        /// Also drops any grabbed window and switches the cursor to Default or Disabled, subject to
        /// the image lock.
        /// </summary>
        public void SetInputInteractable(bool isInteractable)
        {
            this.isInputInteractable = isInteractable;
            selectedWindow = null;
            SetVirtualCursorImage(isInteractable ? DECursor.Default : DECursor.Disabled);
        }

        public bool GetInputInteractivity()
        {
            return this.isInputInteractable;
        }

        private void MouseNavigationBack(InputAction.CallbackContext context)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.mouseDownClick, 0.1f);
        }

        private void MouseNavigationForward(InputAction.CallbackContext context)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.mouseDownClick, 0.1f);
        }

        private void MouseNavigationEnded(InputAction.CallbackContext context)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.mouseUpClick, 0.1f);
        }

        /// <summary>
        /// Bound to both performed and canceled, so it runs on key press and release. Each call
        /// scans every key for presses and releases this frame and plays the matching sounds. It
        /// then refreshes the held-key flag, restarts the hold timer and sends a KeyboardInput OS
        /// event.
        /// </summary>
        private void KeyboardInput(InputAction.CallbackContext context)
        {
            if (!Application.isFocused) return;
            var keyboard = Keyboard.current;
            if (keyboard == null) return;

            var audioController = AudioController.Instance;
            var fmodEvents = FMODEvents.Instance;

            if (!audioController || !fmodEvents) return;
            // While the screensaver shows, keys play no sounds and only notify the OS.
            if (OS.ControlPanelController.Instance && OS.ControlPanelController.Instance.isScreenSaverShowing)
            {
                isPressingKeyboardKey = false;
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.KeyboardInput));
                return;
            }

            // When the Next Rooms mall has focus, WASD, E and the arrow keys play no keyboard
            // sounds.
            var suppressNextRoomsKeys = IsNextRoomsFocused();

            foreach (var key in keyboard.allKeys.Where(key => key != null)
                         .Where(key => !suppressNextRoomsKeys || !NextRoomsReservedKeys.Contains(key.keyCode)))
            {
                if (key.wasPressedThisFrame)
                {
                    // The previous key-press sound fades out so rapid typing does not stack
                    // sounds.
                    currentKeyboardInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    currentKeyboardInstance = audioController.PlayOneShotEvent(key.keyCode == Key.Space
                        ? fmodEvents.spaceBarDown
                        : fmodEvents.keyboardDown);
                }
                else if (key.wasReleasedThisFrame)
                {
                    // Release sounds are one-shots played at DraggingThreshold as the volume.
                    AudioController.PlayOneShot(key.keyCode == Key.Space
                        ? fmodEvents.spaceBarUp
                        : fmodEvents.keyboardUp, DraggingThreshold);
                }
            }

            isPressingKeyboardKey = keyboard.anyKey.isPressed;

            // Reset hold timer on any new key action so it doesn't instantly trigger
            timeSinceLastKeyboardKeyHold = 0f;

            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.KeyboardInput));
        }

        /// <summary>
        /// Turns input back on, restarts the build and save data, then loads the intro sequence.
        /// </summary>
        public void RestartDemo(InputAction.CallbackContext context)
        {
            isInputInteractable = true;
            OSBootstrapper.Instance.RestartBuildAndSaveData();
            DESceneUtils.LoadScene(DEScene.IntroSequence);
        }
    }
}
