/*
 * Runs one desktop-style window from spawn to destruction. Awake builds the window's chrome from
 * serialized flags and lists: the buttons, the menu bar (asynchronously) and the toolbar. A
 * spawner then supplies a WindowRecipe and calls FinalizeFirstTimeSpawning, which positions the
 * window and makes it interactable. Focus goes through FocusWindow, which registers with
 * DEWindowManager, focuses the taskbar tab, raises the window among its siblings and notifies the
 * SoftwareController. Minimize and restore are DOTween sequences that shrink toward the taskbar
 * tab and grow back to the stored geometry. CloseWindow runs close actions and callbacks, closes
 * dependent windows, hands focus on, removes the tab and destroys the object after an optional
 * animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Event;
using JetBrains.Annotations;
using OS.UI;
using Progress;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using SODefinitions;
using SODefinitions.Themes;
using Taskbar;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Windows
{
    /// <summary>
    /// Receives DEThemeEvent messages through ReceiveMessage, which forwards each theme to
    /// ApplyTheme, so repainting follows theme changes while the ThemeHandler created in Awake is
    /// active.
    /// </summary>
    public class WindowController : DEScreenObject, IThemeable, IDESubscriber<DEThemeEvent>
    {
        /// <summary>
        /// Seconds that Start waits before checking that the window became interactable, in
        /// CheckIfInteractableAfterDelay.
        /// </summary>
        private const float WaitForWindowFinalizedRendering = 1f; //time to wait for elements in the window to render in a timeline scenario.

        /// <summary>
        /// FocusWindow switches this between Cutscene and Normal, and SetUpBlockingScreenWindow
        /// sets Blocking, which IsBlockingWindow reports.
        /// </summary>
        [FormerlySerializedAs("mode")] public WindowMode windowMode;

        [Header("Windows Controller")] [SerializeField]
        private bool isRezisable;

        [SerializeField] private bool isMinimizable;

		/// <summary>
		/// When true, SetCanvasOrderInLayer ignores the order it is given and places the window in
		/// a band above 100. SetWindowRecipe can turn it on but not off.
		/// </summary>
		[SerializeField] public bool isStayOnTopWindow;
		
        /// <summary>
        /// Number of stay-on-top windows reported by DEWindowManager when Awake ran; it stays 0 if
        /// the flag is only turned on later by a recipe.
        /// </summary>
        private int stayOnTopPositionOnSpawn;
        
        [SerializeField] private bool hasFooter;

        /// <summary>
        /// Gates every taskbar-tab call: title updates, tab focus in FocusWindow, tab refresh in
        /// UpdateWindowData and tab removal in CloseWindow.
        /// </summary>
        [SerializeField] public bool hasTaskbarTab;

        [SerializeField] private bool hasIcon;

        [SerializeField] private bool hasCustomToolbar;

        [SerializeField] private bool uniqueInstance;

        /// <summary>
        /// Each Menu becomes one menu-bar button in AddMenus; an empty list hides the menu bar
        /// container.
        /// </summary>
        [SerializeField] private List<Menu> menus;

        /// <summary>
        /// Each entry becomes a toolbar element in AddToolbars, unless hasCustomToolbar is set.
        /// </summary>
        [SerializeField] private List<ToolbarAction> toolbarComponents;

        /// <summary>
        /// Null when no path is given; it identifies the window in open, minimize, focus and close
        /// events, and in the deletion of one-time close actions.
        /// </summary>
        [CanBeNull] public string Filepath { get; private set; }

        public bool IsUniqueInstance => uniqueInstance;

        [SerializeField] public Program.DESoftwareType softwareType;

        [Header("Game Objects")] [SerializeField]
        private GameObject appWindow;

        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private GameObject minimizeButton;

        [SerializeField] private GameObject closeButton;

        [SerializeField] private GameObject menuBarContainer;

        [SerializeField] private GameObject menuGameObject;

        [SerializeField] private GameObject toolbarArea;

        [SerializeField] private GameObject toolbarContainer;

        [SerializeField] private GameObject toolbarButton;

        [SerializeField] private GameObject toolbarAddressBar;

        [SerializeField] private GameObject windowIconGameObject;

        /// <summary>
        /// Its sortingOrder sets this window's draw order against other canvases and is written by
        /// SetCanvasOrderInLayer and SetManualSortingOrder.
        /// </summary>
        [SerializeField] public Canvas localWindowCanvas;

        [SerializeField] public TMP_Text windowTitle;

        [SerializeField] public TMPTextGlitchController titleGlitchController;

        [SerializeField] private Image windowIcon;

        [SerializeField] private Sprite iconSprite;

        [SerializeField] private Image windowHandle;

        [SerializeField] private Image backgroundImage;

        [SerializeField] private Image bodyBackgroundImage;

        [SerializeField] private Image borderImage;

        [SerializeField] private AboutSO AboutSo; // Reference to the AboutSO

        [Header("Footer References")] [SerializeField]
        private GameObject footerContainer;

        [SerializeField] private GameObject resizeButton;
        [SerializeField] private GameObject toolbarDividerPrefab;
        /// <summary>
        /// Holds the current shake tween so ShakeWindow and both close animations can kill it
        /// before starting their own tweens.
        /// </summary>
        private Tweener tweenerRef;
        [Header("Animation Controls")] [SerializeField]
        private float closeAnimationDuration;
        
        [SerializeField] private float minimizeAnimationDuration;
        
        [SerializeField] private float restoreAnimationDuration;

        /// <summary>
        /// Set on entry to CloseWindow so that repeated close requests during the animation return
        /// immediately.
        /// </summary>
        public bool isClosing;
        /// <summary>
        /// Passed as DOShakePosition's fadeOut argument; false keeps the shake at full strength for
        /// its whole duration.
        /// </summary>
        private readonly bool shakeFadeOut = false;
        private const float SPIN_CLOSE_DURATION = 1.2f;     // full spin + shrink time
        private const float SPIN_CLOSE_ROTATION = 480f;      // degrees to spin on Z (can exceed 360)
        private const Ease SPIN_CLOSE_SCALE_EASE = Ease.InBack;  // ease used for scale shrink in spin close
        private const Ease SPIN_CLOSE_ROTATE_EASE = Ease.InQuad;     // ease used for rotation in spin close
        /// <summary>
        /// Kept so that minimize and restore presses can detect a running animation and kill the
        /// previous sequence before a new one starts.
        /// </summary>
        private Sequence minimizeSequence;
        private Sequence restoreSequence;
        /// <summary>
        /// Set when a minimize or restore begins and cleared in that animation's OnComplete; while
        /// set, further presses of the same kind return early.
        /// </summary>
        private bool isMinimizing;
        private bool isRestoring;
        /// <summary>
        /// File-action asset whose actions run as coroutines when the window closes; one-time
        /// actions are removed for Filepath afterwards.
        /// </summary>
        private SODefinitions.FileActions.FileActionsSO closeActions;
        private DETheme currentDETheme;
        /// <summary>
        /// Tab returned by CreateTab; used for the title glitch, enabling the tab and refreshing
        /// the tab's controller reference.
        /// </summary>
        private TabController currentTabController;
        /// <summary>
        /// Restore targets: first captured in Awake, then recaptured at the start of every
        /// minimize, so a restore returns to the last unminimized geometry.
        /// </summary>
        private Vector3 lastWindowPos;
        private Vector2 lastWindowSize;
        private Vector2 lastAnchoredPos;
        private MenuBarController menuBarController;
        /// <summary>
        /// Receives lifecycle notifications (focus, minimize, maximize, disable, destroy); null is
        /// allowed, since every call uses ?.
        /// </summary>
        public Program.SoftwareController softwareController;
        private TaskbarController taskBarController;
        private ThemeHandler themeHandler;
        private RectTransform windowRectTransform;
        /// <summary>
        /// Tab set by SetTabController; OnMinimizedTabPress restores toward it and re-enables it.
        /// </summary>
        private TabController windowTabController;

        public bool isTitleGlitching;

        [SerializeField] private bool isDraggable = true;

        [SerializeField] private bool isClosable = true;
        
        public List<GameObject> toolbarActions = new List<GameObject>();

        /// <summary>
        /// Awaited only by the close-button path, OnClosePress; returning false cancels that close.
        /// Direct CloseWindow calls do not consult it.
        /// </summary>
        public Func<UniTask<bool>> OnBeforeCloseCheck;

        private WindowRecipe recipe;

        /// <summary>
        /// Multicast delegate built from the recipe and AddCloseWindowCallback; CloseWindow invokes
        /// it at most once and then clears it.
        /// </summary>
        private Action closeWindowCallback;

        public Program.DESoftwareType DependsOnWindow { get; set; }

        private readonly float shakeDuration = 0.5f;         // Shake Duration
        private readonly Ease shakeEase = Ease.Linear;        // Shake Ease
        private readonly float shakeStrength = 15f;            // Shake Strength

        /// <summary>
        /// Maps submenuActionID to its row, filled by AddMenus. The setters index it directly, so
        /// an ID that is not present throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, ListMenuRowController> submenuActionDictionary =
            new Dictionary<string, ListMenuRowController>();

        /// <summary>
        /// Windows that CloseWindow closes together with this one; each entry removes itself when
        /// it closes on its own.
        /// </summary>
        private List<WindowController> dependentWindows = new List<WindowController>();

        public override FocusableType FocusableType => FocusableType.Window;
        
        public bool IsBlockingWindow => windowMode == WindowMode.Blocking;

        /// <summary>
        /// Stay-on-top windows sort by spawn count plus 100, with TwoButtonDialog one higher. For
        /// example, a dialog spawned while 2 stay-on-top windows existed gets 2 + 100 + 1 = 103.
        /// Other windows take the order they are given.
        /// </summary>
        public override void SetCanvasOrderInLayer(int sortOrder)
        {
            if (isStayOnTopWindow)
            {
                localWindowCanvas.sortingOrder =
                    stayOnTopPositionOnSpawn + 100 + (softwareType == Program.DESoftwareType.TwoButtonDialog ? 1 : 0);
            }
            else
            {
                localWindowCanvas.sortingOrder = sortOrder;
            }
        }

        /// <summary>
        /// Writes the order directly, bypassing the stay-on-top rule in SetCanvasOrderInLayer.
        /// </summary>
        public void SetManualSortingOrder(int sortOrder) => localWindowCanvas.sortingOrder = sortOrder;

        //asynchronous task to be awaited. Await `AreMenusReady` to ensure the menu UI buttons are created and useable.
        private readonly UniTaskCompletionSource menusReadySource = new UniTaskCompletionSource();
        /// <summary>
        /// Caches the RectTransform first, because the geometry snapshot and the later tweens all
        /// use it. Then it starts theme handling, looks up the taskbar and shows or hides each
        /// chrome element according to its serialized flag.
        /// </summary>
        private void Awake()
        {
            if (isStayOnTopWindow)
            {
                // Read before any recipe is applied, so only the serialized flag leads to a spawn
                // position here.
                stayOnTopPositionOnSpawn = DEWindowManager.Instance.GetStayOnTopWindowCount();
            }

            windowRectTransform = GetComponent<RectTransform>();
            // The initial geometry serves as the restore target until the first minimize
            // overwrites it.
            lastWindowSize = windowRectTransform.sizeDelta;
            lastWindowPos = windowRectTransform.localPosition;
            lastAnchoredPos = windowRectTransform.anchoredPosition;
            dependentWindows = new List<WindowController>();
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            // Finds the taskbar by object name; if it is absent, taskBarController stays null, and
            // CloseWindow retries the lookup.
            var go = GameObject.Find("Taskbar");
            if (go) taskBarController = go.GetComponent<TaskbarController>();
            if (hasIcon) windowIcon.sprite = iconSprite;
            if (minimizeButton) minimizeButton.SetActive(isMinimizable);
            if (closeButton) closeButton.SetActive(isClosable);
            if (resizeButton) resizeButton?.SetActive(isRezisable);
            if (footerContainer) footerContainer.SetActive(hasFooter);
            if (menuBarContainer)
            {
                // The bar is hidden when there are no menus, but AddMenus still runs, so
                // AreMenusReady still completes.
                menuBarContainer.SetActive(menus.Count > 0);
                menuBarController = menuBarContainer.GetComponent<MenuBarController>();
                // AddMenus awaits localization, so the buttons can appear after Awake returns;
                // code that needs them awaits AreMenusReady.
                AddMenus().Forget(); // <- fire-and-forget, no warning


            }
            // Windows with a custom toolbar skip this step; the container is shown only if at
            // least one component is configured.
            if (toolbarContainer && !hasCustomToolbar)
            {
                toolbarContainer.SetActive(toolbarComponents.Count > 0);
                AddToolbars();
            }
            if (windowIconGameObject)
            {
                windowIconGameObject.SetActive(hasIcon);
            }
        }

        private void Start()
        {
            // Diagnostic only: it checks whether FinalizeFirstTimeSpawning was called within the
            // delay.
            StartCoroutine(CheckIfInteractableAfterDelay(WaitForWindowFinalizedRendering));
        }

        /// <summary>
        /// After the delay, logs an error if the CanvasGroup is still not interactable, because
        /// FinalizeFirstTimeSpawning's first run is what turns that on. It changes no state.
        /// </summary>
        private IEnumerator CheckIfInteractableAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (canvasGroup)
            {
                if (!canvasGroup.interactable)
                {
                    Debug.LogError(gameObject.name +
                                   " is still not interactable after a second of spawning, verify if FinalizeFirstTimeSpawning is called after loading window content!!!");
                }
            }
            else
            {
                Debug.LogWarning(gameObject.name + "'s CanvasGroup reference is null.");
            }
        }

        private void OnDisable()
        {
            softwareController?.DidCallOnDisable();
        }

        private void OnDestroy()
        {
            // The controller reference is dropped after its notification and the theme handler is
            // cleaned up.
            softwareController?.DidCallOnDestroy();
            softwareController = null;
            themeHandler.Cleanup();
        }

        public WindowRecipe GetWindowRecipe()
        {
            return recipe;
        }

        public void SetTabController(TabController tabController)
        {
            this.windowTabController = tabController;
        }

        /// <summary>
        /// Stores the theme for later SetHandleColor calls. The handle uses the active color only
        /// if this window is the one currently focused in DEWindowManager.
        /// </summary>
        public void ApplyTheme(DETheme deTheme)
        {
            currentDETheme = deTheme;
            if (backgroundImage) backgroundImage.color = deTheme.DefaultBg;
            if (bodyBackgroundImage) bodyBackgroundImage.color = deTheme.DefaultBg;
            var isFocused = DEWindowManager.Instance.GetCurrentFocusedWindow() == this; //Checks window for border color.
            var newColor = isFocused ? deTheme.PrimaryActive : deTheme.SecondaryInactive;
            windowHandle.color = newColor;
            var windowCloseButtonController = closeButton.GetComponent<DEWindowButtonController>();
            if (windowCloseButtonController) windowCloseButtonController.ApplyTheme(deTheme);
            var windowMinimizeButtonController = minimizeButton.GetComponent<DEWindowButtonController>();
            if (windowMinimizeButtonController) windowMinimizeButtonController.ApplyTheme(deTheme);
        }

        /// <summary>
        /// A recipe can only turn stay-on-top on. Its close callback is appended, so applying a
        /// recipe twice registers that callback twice.
        /// </summary>
        public void SetWindowRecipe(WindowRecipe winRecipe)
        {
            recipe = winRecipe;
            Filepath = winRecipe.Filepath;
            softwareType = winRecipe.SoftwareType;
            if (!isStayOnTopWindow) isStayOnTopWindow = winRecipe.IsStayOnTopWindow;
            if (recipe.CloseWindowCallback != null)
                closeWindowCallback += recipe.CloseWindowCallback;
        }

        /// <summary>
        /// CanvasGroup.interactable serves as the "already finalized" flag: the first call
        /// positions the window via the spawner, then shows it and enables input, and later calls
        /// return at the check.
        /// </summary>
        public void FinalizeFirstTimeSpawning()
        {
            if (canvasGroup.interactable)
            {
                //can only run the first time
                //prevents this from running twice.
                return;
            }

            WindowSpawnerController.Instance.SetWindowPosition(windowRectTransform, recipe);
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void SetCloseActions(SODefinitions.FileActions.FileActionsSO actions)
        {
            closeActions = actions;
        }

        /// <summary>
        /// Both setters require submenuActionDictionary to contain the ID, so they work only after
        /// AddMenus has registered that menu.
        /// </summary>
        public void SetSubmenuActionToggle(string submenuActionID, bool toggled)
        {
            submenuActionDictionary[submenuActionID].SetToggleUI(toggled);
        }

        public void SetSubmenuActionState(string submenuActionID, bool isEnabled)
        {
            submenuActionDictionary[submenuActionID].SetEnabled(isEnabled);
        }

        /// <summary>
        /// Changes only the first created element whose ToolbarButtonController has the given type;
        /// address bars have no such controller and are skipped.
        /// </summary>
        public void SetToolbarActionState(ToolbarActionType toolbarActionType, bool isEnabled)
        {
            foreach (var toolbarAction in toolbarActions)
            {
                ToolbarButtonController toolbarButtonController = null;
                if (toolbarAction.TryGetComponent(out toolbarButtonController))
                {
                    if (toolbarButtonController.type == toolbarActionType)
                    {
                        toolbarButtonController.SetIsInteractable(isEnabled);
                        break;
                    }
                }
            }
        }

        // returns when all menu buttons are created
        public UniTask AreMenusReady => menusReadySource.Task;
        /// <summary>
        /// Creates one button per menu, in list order. insertionIndex puts them at sibling
        /// positions 0, 1, 2 and so on, ahead of any children the container already had, while
        /// index is the menu's position passed to SetupMenuButton.
        /// </summary>
        private async UniTask AddMenus()
        {
            int index = 0;
            int insertionIndex = 0;
            foreach (var menu in menus)
            {
                GameObject menuButton =
                    Instantiate(menuGameObject, menuBarContainer.transform); // spawn menu button objects
                menuButton.transform.SetSiblingIndex(insertionIndex++);
                MenuButtonController menuController = menuButton.GetComponent<MenuButtonController>();

                // Localization: try key first, fall back to raw title
                string buttonText;
                // If locKey is blank, the raw title is displayed; menu.title is passed separately
                // from the displayed text either way.
                if (!menu.locKey.IsNullOrWhitespace())
                    buttonText = await LocalizationUtils.GetLocalizedOSString(menu.locKey);
                else
                    buttonText = menu.title;

                // Each submenu entry is converted into a ListMenuItem that carries its title, key,
                // action, disabled flag and submenuActionID.
                menuController.SetupMenuButton(
                    menu.title,
                    buttonText,
                    index++,
                    menu.submenus.Select(menuAction => new ListMenuItem(
                        menuAction.title,
                        menuAction.locKey,
                        menuAction.action,
                        menuAction.isDisabled,
                        menuAction.submenuActionID
                    )).ToList()
                );
                // After registration, the button's submenu rows are merged into
                // submenuActionDictionary. ToDictionary throws ArgumentException if two menus
                // share a submenuActionID, which ends the loop before AreMenusReady is signalled.
                menuBarController.AddMenuButton(menuController);

                //map submenuActions for future reference, to toggle or enable buttons.
                submenuActionDictionary = submenuActionDictionary.Concat(menuController.GetSubmenuDictionary())
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
            }


            // Forces the layout so button sizes and positions are final before readiness is
            // signalled.
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(menuBarContainer.GetComponent<RectTransform>());
            menusReadySource.TrySetResult();
        }

        public void SetToolbarVisible(bool isVisible)
        {
            toolbarArea.SetActive(isVisible);
        }

        /// <summary>
        /// Updates the flag and the resize button's visibility together.
        /// </summary>
        public void SetResizeable(bool newResizableValue)
        {
            isRezisable = newResizableValue;
            if (resizeButton) resizeButton?.SetActive(isRezisable);
        }

        public bool IsWindowMenuOpen()
        {
            return menuBarController.IsMenuOpen();
        }

        public void ResetMenuButtons()
        {
            menuBarController.ResetMenuButton();
        }

        /// <summary>
        /// The address bar uses its own prefab, while all listed button types share the button
        /// prefab and receive sprite states, action, type and the current theme. Separators create
        /// a divider and `continue`, so they are never added to toolbarActions. Any other type
        /// throws.
        /// </summary>
        private void AddToolbars()
        {
            foreach (var toolbarAction in toolbarComponents)
            {
                GameObject toolbarObject;
                switch (toolbarAction.type)
                {
                    case ToolbarActionType.AddressBar:
                        toolbarObject = Instantiate(toolbarAddressBar, toolbarContainer.transform);
                        toolbarObject.GetComponent<ToolbarAddressController>().
                            SetupToolbarButton(toolbarAction.action);
                        break;
                    case ToolbarActionType.Back:
                    case ToolbarActionType.Forward:
                    case ToolbarActionType.Properties:
                    case ToolbarActionType.Empty:
                    case ToolbarActionType.Restore:
                    case ToolbarActionType.Up:
                    case ToolbarActionType.Refresh:
                    case ToolbarActionType.Rename:
                    case ToolbarActionType.FileFlattener:
                    case ToolbarActionType.RestoreOriginal:
                    case ToolbarActionType.Delete:
                    case ToolbarActionType.Duplicate:
                        toolbarObject = Instantiate(toolbarButton, toolbarContainer.transform);
                        toolbarObject.GetComponent<ToolbarButtonController>().SetupToolbarButton(
                            toolbarAction.toolbarSpriteStates, toolbarAction.action, toolbarAction.type, currentDETheme);
                        break;
                    case ToolbarActionType.Separator:
                        Instantiate(toolbarDividerPrefab, toolbarContainer.transform);
                        continue;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Only address bars and buttons are tracked; SetToolbarActionState searches this
                // list.
                toolbarActions.Add(toolbarObject);
            }
            //update toolbar with initial state for toolbar
            GetComponent<IToolbarContainer>()?.DidFinishToolbarSetup();
        }

        /// <summary>
        /// Ignored while a restore is running. A minimized window is reactivated and animated back
        /// toward windowTabController; otherwise the tab is enabled and the window focused with an
        /// event. The opened-from-minimized event is sent in both cases.
        /// </summary>
        public void OnMinimizedTabPress()
        {
            if ((restoreSequence != null && restoreSequence.IsActive() && restoreSequence.IsPlaying()) || isRestoring)
                return;
            if (IsMinimized())
            {
                softwareController?.DidMaximize();
                isRestoring = true;
                // Reactivated before the tweens start, so the restore is visible and IsMinimized
                // becomes false immediately.
                appWindow.SetActive(true);
                PlayRestoreWindowAnimation(windowTabController);
            }
            else
            {
                isRestoring = false;
                windowTabController.SetEnabled(true);
                FocusWindow(true);
            }

            DEWindowEvent.Sender.SendWindowOpenedFromMinimized(Filepath);
        }

        public bool IsMinimized()
        {
            // True whenever appWindow is inactive in the hierarchy, which includes an inactive
            // parent.
            return !appWindow.activeInHierarchy;
        }

        /// <summary>
        /// Removes focus from the window's taskbar tab first and uses the returned tab as the
        /// animation target. If no tab is returned, no animation plays, and isMinimizing is cleared
        /// only by that animation's completion.
        /// </summary>
        public void OnMinimizePress()
        {
            if ((minimizeSequence != null && minimizeSequence.IsActive() && minimizeSequence.IsPlaying()) ||
                isMinimizing)
                return;
            isMinimizing = true;
            var disabledTabController = taskBarController.RemoveFocusFromTab(gameObject);
            softwareController?.DidMinimize();

            if (disabledTabController)
                PlayMinimizeAnimation(disabledTabController); //hides it properly when you minimize the window
            DEWindowEvent.Sender.SendWindowMinimizedEvent(Filepath);
        }

        /// <summary>
        /// Kills every tween on the RectTransform, including a minimize still in progress, so that
        /// only the restore drives position and size. It then tweens back to the stored position
        /// and size with an OutBack overshoot of 0.8, and keeps the tab disabled until completion.
        /// </summary>
        private void PlayRestoreWindowAnimation(TabController destinationTab)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.windowMaximized);
            DOTween.Kill(windowRectTransform);
            if (restoreSequence != null && restoreSequence.IsActive()) restoreSequence.Kill();
            destinationTab.SetEnabled(false);
            restoreSequence = DOTween.Sequence();

            restoreSequence.Join(windowRectTransform
                .DOLocalMove(lastWindowPos, restoreAnimationDuration)
                .SetEase(Ease.OutBack, 0.8f));

            restoreSequence.Join(windowRectTransform
                .DOSizeDelta(lastWindowSize, restoreAnimationDuration)
                .SetEase(Ease.OutBack, 0.8f));

            // Completion clears the guard, re-enables the tab and focuses the window with a focus
            // event.
            restoreSequence.OnComplete(() =>
            {
                isRestoring = false;
                destinationTab.SetEnabled(true);
                FocusWindow(true);
            });
        }

        public Vector2 GetLastWindowAnchoredPosition()
        {
            return lastAnchoredPos;
        }

        public Vector2 GetLastWindowSize()
        {
            return lastWindowSize;
        }

        /// <summary>
        /// Records the current geometry as restore targets, then shrinks the window onto the tab.
        /// The target size is the tab's width by the handle's height; for example, a 160x40 tab and
        /// a 30-high handle give 160x30. The target point is the tab's world position moved left by
        /// half its sizeDelta.x, converted into the parent's local space for DOLocalMove.
        /// </summary>
        private void PlayMinimizeAnimation(TabController destinationTab)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.windowMinimized);
            var windowBorderRectTransform = windowHandle.rectTransform;
            var destinationRectTransform = destinationTab.GetComponent<RectTransform>();

            if (minimizeSequence != null && minimizeSequence.IsActive()) minimizeSequence.Kill();

            //kill regular movement sequence if drag and close occurs.
            DOTween.Kill(windowRectTransform);
            // The tab is disabled during the animation so it cannot be pressed while the window is
            // moving onto it.
            destinationTab.SetEnabled(false);
            lastWindowSize = windowRectTransform.sizeDelta;
            lastWindowPos = windowRectTransform.localPosition;
            lastAnchoredPos = windowRectTransform.anchoredPosition; // remember exact anchored spot
            var newMinimizeWindowSizeY = windowBorderRectTransform.sizeDelta.y;
            var position = destinationRectTransform.position - new Vector3(destinationRectTransform.sizeDelta.x / 2, 0);
            var localTargetPosition = windowRectTransform.parent.InverseTransformPoint(position);

            minimizeSequence = DOTween.Sequence();

            minimizeSequence.Join(windowRectTransform.DOSizeDelta(
                    new Vector2(destinationRectTransform.sizeDelta.x, newMinimizeWindowSizeY), minimizeAnimationDuration)
                .SetEase(Ease.InOutQuad));

            minimizeSequence.Join(
                windowRectTransform.DOLocalMove(localTargetPosition, minimizeAnimationDuration).SetEase(Ease.InOutQuad));

            // After the shrink, the window leaves the focus list and its content is deactivated,
            // which is what IsMinimized checks. Taskbar focus then passes to whichever window
            // DEWindowManager now reports as focused.
            minimizeSequence.OnComplete(() =>
            {
                isMinimizing = false;
                DEWindowManager.Instance.RemoveFocusable(this);
                appWindow.SetActive(false);
                destinationTab.SetEnabled(true);
                var newHighestFocusedWindow = DEWindowManager.Instance.GetCurrentFocusedWindow();
                if (newHighestFocusedWindow)
                {
                    taskBarController.FocusTab(newHighestFocusedWindow.gameObject);
                }
            });
        }

        /// <summary>
        /// Close-button handler: locked windows ignore it, and OnBeforeCloseCheck can cancel it
        /// asynchronously before the sound and the close-button animation run.
        /// </summary>
        private async void OnClosePress()
        {
            // LOCK: if this window cannot be closed by the user, ignore the click entirely
            if (!isClosable) return;
            
            if (OnBeforeCloseCheck != null)
            {
                bool canClose = await OnBeforeCloseCheck();
                if (!canClose) return; // user cancelled
            }
            AudioController.PlayOneShot(FMODEvents.Instance.windowClosed);
            CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
        }

        /// <summary>
        /// Runs and clears the close actions itself, so CloseWindow finds none and does not run
        /// them again. It sends the close event here and passes silentNoEventClose so the event is
        /// not sent twice.
        /// </summary>
        public void OnClosePressWithCustomAnimation(DEWindowCloseAnimation closeAnimation)
        {
            if (closeActions)
            {
                foreach (var action in closeActions.ActionContainer.actions)
                    DECoroutineRunner.Run(action.Execute());

                if (closeActions.IsOneTimeExecutable)
                    closeActions.DeleteActionIdFromFile(Filepath);
                closeActions = null;
            }

            DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowClose, Filepath));
            CloseWindow(closeAnimation, silentNoEventClose: true);
        }

        /// <summary>
        /// The child is given a close callback that removes it from this list, so a child closed on
        /// its own does not stay tracked.
        /// </summary>
        public void AddDependantWindow(WindowController windowController)
        {
            if (!windowController) return;
            dependentWindows.Add(windowController);
            windowController.AddCloseWindowCallback(() => { RemoveDependantWindow(windowController); });
        }
        
        public void AddCloseWindowCallback(Action closeCallback)
        {
            closeWindowCallback += closeCallback;
        }

        private void RemoveDependantWindow(WindowController windowController)
        {
            dependentWindows.Remove(windowController);
        }

        private void CloseDependantWindows()
        {
            // Iterates a copy, because each child's close callback removes it from
            // dependentWindows during the loop, and changing the list inside foreach over it would
            // throw.
            foreach (var window in dependentWindows.ToList()) // take a snapshot
            {
                if (window)
                {
                    window.CloseWindow();
                }
            }

            dependentWindows.Clear(); // clear once, after loop
        }

        public List<WindowController> GetDependantWindows()
        {
            return dependentWindows;
        }

        /// <summary>
        /// Each pass takes the first entry, closes it if it still exists, and removes it. The
        /// removal repeats what the child's close callback may already have done, which makes
        /// Remove return false with no other effect.
        /// </summary>
        public void ClearDependantWindows()
        {
            while (dependentWindows.Count > 0)
            {
                var window = dependentWindows[0];
                if (window) window.CloseWindow();
                dependentWindows.Remove(window);
            }
        }

        /// <summary>
        /// The order matters. Input is disabled at once, close actions run, callbacks fire unless
        /// skipped, dependents close, the close event is sent unless silent, focus passes to the
        /// next window, the tab is removed, and finally the object is animated or destroyed.
        /// </summary>
        public void CloseWindow(DEWindowCloseAnimation closeAnimation = DEWindowCloseAnimation.CloseButtonAnimation, bool skipWindowCallback = false, bool silentNoEventClose = false)
        {
            if (isClosing) return;
            isClosing = true;
            if (canvasGroup)
            {
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }

            if (closeActions)
            {
                foreach (var action in closeActions.ActionContainer.actions)
                    DECoroutineRunner.Run(action.Execute());

                if (closeActions.IsOneTimeExecutable)
                    closeActions.DeleteActionIdFromFile(Filepath);
            }

            // With skipWindowCallback set, registered callbacks are not invoked; they are still
            // cleared on the next line, so they are dropped.
            if (!skipWindowCallback && closeWindowCallback != null)
            {
                closeWindowCallback();
            }

            closeWindowCallback = null;

            CloseDependantWindows();

            if (!silentNoEventClose)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowClose, Filepath));
            }

            isClosing = true;
            // Removed from the focus list before asking for the focused window, so
            // highestFocusedWindow is another window and not this one.
            DEWindowManager.Instance.RemoveFocusable(this);
            var highestFocusedWindow = DEWindowManager.Instance.GetCurrentFocusedWindow();

            if (!taskBarController)
            {
                var go = GameObject.Find("Taskbar");
                if (go) taskBarController = go.GetComponent<TaskbarController>();
            }

            if (highestFocusedWindow)
            {
                taskBarController?.FocusTab(highestFocusedWindow.gameObject);
            }

            if (hasTaskbarTab)
            {
                taskBarController?.RemoveWindowTab(gameObject);
            }

            // None destroys the object in the same call; any other value destroys it when its
            // animation completes.
            if (closeAnimation != DEWindowCloseAnimation.None)
            {
                PlayCloseWindowAnimation(closeAnimation);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void CloseWindowWithCenterAnimation()
        {
            CloseWindow(DEWindowCloseAnimation.CenterAnimation);
        }

        public void CloseWindowWithSpinAnimation()
        {
            CloseWindow(DEWindowCloseAnimation.SpinCloseAnimation);
        }

        /// <summary>
        /// Kills a running shake first so it cannot move the window during the close tween. Spin
        /// closing has its own routine; the other modes scale to zero while moving toward a target
        /// point.
        /// </summary>
        private void PlayCloseWindowAnimation(DEWindowCloseAnimation closeAnimation)
        {
            if (tweenerRef != null && tweenerRef.IsActive())
            {
                tweenerRef.Kill();
            }

            if (closeAnimation == DEWindowCloseAnimation.SpinCloseAnimation)
            {
                PlaySpinCloseAnimation();
                return;
            }

            Vector3 worldTargetPoint;
            // CloseButtonAnimation collapses toward the close button's world position.
            if (closeAnimation == DEWindowCloseAnimation.CloseButtonAnimation)
                worldTargetPoint = closeButton.GetComponent<RectTransform>().position;
            else //DEWindowCloseAnimation.CenterAnimation as the rest are covered.
            {
                // The point lies half the width right of and half the height below the pivot; with
                // a top-left pivot, this is the window's center.
                var currentWindowRect = windowRectTransform.rect;
                var localBottomRight = new Vector3(currentWindowRect.width / 2f, -currentWindowRect.height / 2f, 0);
                worldTargetPoint = windowRectTransform.TransformPoint(localBottomRight);
            }

            // Converted into the parent's space because DOLocalMove works in local coordinates.
            var localTargetPoint = windowRectTransform.parent.InverseTransformPoint(worldTargetPoint);

            var animationSequence = DOTween.Sequence();

            // Scale and move run together over closeAnimationDuration with InBack, and the object
            // is destroyed when the sequence completes.
            animationSequence.Join(
                windowRectTransform.DOScale(Vector3.zero, closeAnimationDuration).SetEase(Ease.InBack));

            animationSequence.Join(windowRectTransform.DOLocalMove(localTargetPoint, closeAnimationDuration)
                .SetEase(Ease.InBack));

            animationSequence.OnComplete(() => { Destroy(gameObject); });
        }
        
        /// <summary>
        /// Spin & shrink the window, then destroy it.
        /// </summary>
        private void PlaySpinCloseAnimation()
        {
            if (tweenerRef != null && tweenerRef.IsActive())
                tweenerRef.Kill();

            // make it rotate tight around itself
            windowRectTransform.pivot = new Vector2(0.5f, 0.5f);
            // Moving the pivot to the center changes where the rect is drawn, so anchoredPosition
            // is shifted by half the width right and half the height down to compensate. For
            // example, a 400x300 window moves by (200, -150), which keeps it in place if the
            // previous pivot was top-left.
            var currentWindowRect = windowRectTransform.rect;
            windowRectTransform.anchoredPosition +=
                new Vector2(currentWindowRect.width * 0.5f, currentWindowRect.height * -0.5f);

            var seq = DOTween.Sequence();
            // Shrinks to zero and rotates 480 degrees on Z in parallel over 1.2 s. FastBeyond360
            // lets the rotation exceed a full turn instead of taking the shortest path.
            seq.Join(windowRectTransform.DOScale(Vector3.zero, SPIN_CLOSE_DURATION)
                .SetEase(SPIN_CLOSE_SCALE_EASE));
            seq.Join(windowRectTransform.DOLocalRotate(new Vector3(0, 0, SPIN_CLOSE_ROTATION),
                    SPIN_CLOSE_DURATION, RotateMode.FastBeyond360)
                .SetEase(SPIN_CLOSE_ROTATE_EASE));
            seq.OnComplete(() => { Destroy(gameObject); });
        }


        /// <summary>
        /// The taskbar tab's title is updated only for windows with a tab, which requires
        /// taskBarController to be set.
        /// </summary>
        public void UpdateWindowTitle(string newWindowTitle)
        {
            windowTitle.text = newWindowTitle;
            if (hasTaskbarTab)
                taskBarController.UpdateTabTitle(gameObject, newWindowTitle);
        }

        /// <summary>
        /// Mirrors the glitch on currentTabController as well, so CreateTab must have run first.
        /// </summary>
        public void SetTitleGlitch(bool enableGlitch)
        {
            if (enableGlitch)
            {
                isTitleGlitching = enableGlitch;
                titleGlitchController.ApplyGlitchPreset();
            }
            else
            {
                isTitleGlitching = enableGlitch;
                titleGlitchController.RemoveGlitchPreset();
            }
            currentTabController.SetTitleGlitch(enableGlitch);
        }
        /// <summary>
        /// Ties minimizing to closing: the flags, the tab's enabled state and both buttons all
        /// follow the one value.
        /// </summary>
        public void SetWindowClosable(bool closable)
        {
            isClosable = closable;
            //Also, task view cannot minimize either.
            isMinimizable = closable;
            //Update TabController and CloseButton
            currentTabController?.SetEnabled(closable);
            closeButton?.SetActive(closable);
            minimizeButton?.SetActive(closable);
        }
        /// <summary>
        /// The software controller is assigned before FocusWindow, so the DidSetInFocus
        /// notification reaches it. With a taskbar tab, UpdateWindowData needs CreateTab to have
        /// run already.
        /// </summary>
        public void SetupAndFocusWindow(string windowTitle, Program.DESoftwareType softwareType, string filepath = null, Program.SoftwareController softController = null)
        {
            softwareController = softController;
            this.softwareType = softwareType;
            UpdateWindowData(windowTitle, filepath); //sets up applicable controller values
            FocusWindow();
        }

        public void SetSoftwareController(Program.SoftwareController softController)
        {
            softwareController = softController;
        }

        /// <summary>
        /// Uses the current icon sprite and title text, so the tab shows whatever the window
        /// displays at the moment of this call.
        /// </summary>
        public void CreateTab(TaskbarTabType taskbarTabType)
        {
            currentTabController = taskBarController.AddWindowTab(gameObject, windowIcon.sprite, windowTitle.text, taskbarTabType);
        }
        
        /// <summary>
        /// Refreshes the tab's reference to this window before changing the title, so the tab title
        /// update applies to a tab that points here.
        /// </summary>
        public void UpdateWindowData(string windowTitle, string filepath = null)
        {
            Filepath = filepath;
            if (hasTaskbarTab)
            {
                currentTabController.UpdateWindowControllerReference(this);
            }

            this.UpdateWindowTitle(windowTitle);
        }

        /// <summary>
        /// Changes only the window's own text, not the taskbar tab title.
        /// </summary>
        public void UpdateAlertTitle(string newAlertTitle)
        {
            windowTitle.text = newAlertTitle;
        }

        public string GetWindowTitle()
        {
            return windowTitle.text;
        }

        /// <summary>
        /// A minimized window first goes through OnMinimizedTabPress, whose restore completion
        /// calls FocusWindow(true) again. The window is then registered with the focus manager, its
        /// tab focused, and it is moved to the last sibling so it draws above its sibling windows.
        /// </summary>
        public void FocusWindow(bool sendFocusEvent = false)
        {
            if (IsMinimized())
            {
                OnMinimizedTabPress();
            }

            // The mode follows the cutscene state; only Cutscene is reset to Normal, so a Blocking
            // mode is kept.
            if (CutsceneController.Instance && CutsceneController.Instance.IsCutscenePlaying())
            {
                windowMode = WindowMode.Cutscene;
            }
            else if (windowMode == WindowMode.Cutscene)
            {
                windowMode = WindowMode.Normal;
            }

            DEWindowManager.Instance.AddFocusable(this);

            if (hasTaskbarTab) taskBarController.FocusTab(gameObject);
            gameObject.transform.SetAsLastSibling(); //moves window to top layer of window layer.
            DidSetWindowInFocus();
            if (sendFocusEvent)
            {
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowFocus, Filepath));
            }
        }

        public void DidSetWindowInFocus()
        {
            softwareController?.DidSetInFocus();
        }

        public void DidRemoveWindowFromFocus()
        {
            softwareController?.DidRemoveFromFocus();
        }

        public bool IsWindowOnFocus()
        {
            return DEWindowManager.Instance.GetCurrentFocusedWindow() == this;
        }

        public int GetWindowFocusIndex()
        {
            return DEWindowManager.Instance.GetCurrentWindowFocusIndex(this);
        }

        public void SetWindowMode(WindowMode mode)
        {
            windowMode = mode;
        }

        /// <summary>
        /// Marks this window as blocking, activates and configures the blocking screen for it, and
        /// registers that screen as a focusable with DEWindowManager.
        /// </summary>
        public void SetUpBlockingScreenWindow(GameObject blockingScreenGameObject)
        {
            windowMode = WindowMode.Blocking;
            var blockingScreenController = blockingScreenGameObject.GetComponent<Program.BlockingScreenController>();
            blockingScreenController.gameObject.SetActive(true);
            blockingScreenController.ConfigureBlockingScreen(this);
            DEWindowManager.Instance.AddFocusable(blockingScreenController);
        }
        public int GetWindowOrderInLayer()
        {
            return localWindowCanvas.sortingOrder;
        }

        /// <summary>
        /// Focuses the window, then flashes its handle to draw attention to it.
        /// </summary>
        public void HighlightFocus()
        {
            FocusWindow(); //ensures window is in focus.
            StartCoroutine(AlternateHandleColor());
        }

        /// <summary>
        /// Toggles the handle every 0.25 s while less than 1 s has elapsed, which gives four
        /// toggles: inactive, active, inactive, active. The handle therefore ends on the focused
        /// color.
        /// </summary>
        private IEnumerator AlternateHandleColor()
        {
            var interval = new WaitForSeconds(0.25f);
            var totalTime = 0f;
            var handleColorSwitch = true;

            while (totalTime < 1f)
            {
                handleColorSwitch = !handleColorSwitch;
                SetHandleColor(handleColorSwitch);
                yield return interval;
                totalTime += 0.25f;
            }
        }

        /// <summary>
        /// Uses currentDETheme, so ApplyTheme must have run before this is called.
        /// </summary>
        public void SetHandleColor(bool isFocused)
        {
            var newColor = isFocused ? currentDETheme.PrimaryActive : currentDETheme.SecondaryInactive;
            windowHandle.color = newColor;
        }

        /// <summary>
        /// Spawns a centered About window at "&lt;SoftwareType&gt;/About" from AboutSo, fills its
        /// content, titles it with the localized software name and registers it as a dependent so
        /// it closes with this window. If a hidden-sprite key is set, an open ColorLens window
        /// resyncs its image materials.
        /// </summary>
        public async void ShowAbout()
        {
            if (!AboutSo)
            {
                Debug.LogError(string.Format("There is not an about scriptable object setup for {0}", softwareType));
                return;
            }

            string aboutFilePath = AboutSo.SoftwareType.ToString() + "/About";
            var aboutWindowController = await  WindowSpawnerController.SpawnWindow(new WindowRecipe(
                Program.DESoftwareType.About,
                aboutFilePath,
                WindowSpawningType.Centered));

            await aboutWindowController.GetComponent<AboutController>().SetupAbout(AboutSo);
            var name = await LocalizationUtils.GetLocalizedSoftwareName(this.AboutSo.SoftwareType);
            aboutWindowController.SetupAndFocusWindow(name, Program.DESoftwareType.About, aboutFilePath);
            AddDependantWindow(aboutWindowController);
            
            //ugly but works.
            if (!AboutSo.ColorLensHiddenSpriteLocKey.IsNullOrWhitespace())
            {
                WindowController colorLensWindow = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.ColorLens);
                if(colorLensWindow)
                    colorLensWindow.GetComponent<Program.ColorLensController>().SyncImageMaterials();
            }
        }

        public bool IsClosable => isClosable;
        
        public bool IsMinimizable => isMinimizable;

        /// <summary>
        /// Unlike SetWindowClosable, this enables or disables the tab through the taskbar and
        /// leaves isMinimizable unchanged, while still hiding the minimize button.
        /// </summary>
        public void SetCanCloseWindow(bool canClose)
        {
            minimizeButton.SetActive(canClose);
            closeButton.SetActive(canClose);
            isClosable = canClose;
            taskBarController.SetEnableWindowTab(gameObject, canClose);
        }

        /// <summary>
        /// Controls only minimizing: the button, the flag and currentTabController's enabled state.
        /// </summary>
        public void SetCanMinimizeWindow(bool canMinimize)
        {
            minimizeButton.SetActive(canMinimize);
            isMinimizable = canMinimize;
            currentTabController.SetEnabled(canMinimize);
        }

        ///
        /// Plays out the menu being opened
        public void OpenMenu(string menuName)
        {
            // Simulates a click on the named menu button; an unknown name does nothing.
            var menuButton = menuBarController.GetMenuButtonByName(menuName);
            if (menuButton)
            {
                menuButton.OnClick();
            }
        }
        
        public void HoverMenu(string menuName, string subMenuId = "")
        {
            // Opens the named menu only if it is not already selected, then hovers the given
            // submenu row, if one is given.
            var menuButton = menuBarController.GetMenuButtonByName(menuName);
            if (menuButton != null && !menuButton.IsSelected())
            {
                menuButton.OnClick();
            }

            if (!subMenuId.IsNullOrWhitespace())
            {
                menuButton.GetSubmenuDictionary()[subMenuId]?.OnHover();
            }
        }

        public void PressSubMenu(string menuName, string subMenuId)
        {
            // Points the input controller at this menu's list before clicking the row, so the
            // click is handled in that list.
            var menuButton = menuBarController.GetMenuButtonByName(menuName);
            var submenuDictionary = menuButton.GetSubmenuDictionary();
            DEInput.InputController.Instance.SetListMenu(menuButton.listMenuGameObject);
            if (!subMenuId.IsNullOrWhitespace())
            {
                submenuDictionary[subMenuId]?.OnClick();
            }
        }

        public void SetMenuInteractableState(string menuName, bool isInteractable)
        {
            // An unknown menu name changes nothing: the list-menu call is skipped by ?. and the
            // method returns early.
            var menuButton = menuBarController.GetMenuButtonByName(menuName);
            menuButton?.SetActiveListMenu(isInteractable);
            if (menuButton == null) return;
            menuButton.SetMenuButtonInteractable(isInteractable);
        }
        
        public bool IsWindowDraggable() {
            return isDraggable;
        }

        public void SetWindowDraggable(bool isDraggable) {
            this.isDraggable = isDraggable;
        }

        /// <summary>
        /// A running shake is killed before a new one starts, so shakes do not stack. The new shake
        /// moves the transform only on X, 15 units for 0.5 s, with vibrato 10, randomness 0, no
        /// snapping, no fade and harmonic randomness.
        /// </summary>
        public void ShakeWindow()
        {
            Vector2 pos = windowRectTransform.anchoredPosition;

            var tween  = tweenerRef;
            if (tween != null && tween.active && tween.IsPlaying()) {
                windowRectTransform.anchoredPosition = pos;
                tweenerRef.Kill();
            }

            tweenerRef = transform.DOShakePosition(shakeDuration, new Vector3(shakeStrength, 0, 0), 10, 0, false, shakeFadeOut, ShakeRandomnessMode.Harmonic)
                .SetEase(shakeEase);
        }

        public void SetUniqueInstance(bool isUniqueInstance)
        {
            uniqueInstance = isUniqueInstance;
        }

        public void SetIsDependingOn(Program.DESoftwareType dependantSoftware)
        {
            DependsOnWindow = dependantSoftware;
        }

        /// <summary>
        /// Runs the full CloseWindow sequence with the chosen animation, so the window is destroyed
        /// afterwards.
        /// </summary>
        public void TestCloseWindowAnimation(DEWindowCloseAnimation closeAnimation) {
            CloseWindow(closeAnimation);
        }
    }
}
