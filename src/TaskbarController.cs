/*
 * Keeps one tab per window added through AddWindowTab and answers every window query from that tab
 * list, so a window counts as open only while its tab and its WindowController both still exist.
 * Tabs are matched by the GameObject their WindowController sits on, and the per-window setters do
 * nothing when no tab matches. On Start, and again each time SceneBootstrapper reports bootstrap
 * complete, the taskbar registers as a focusable with DEWindowManager and hands itself to
 * MusicManager; OnDestroy undoes both the subscription and the focusable registration. A clock
 * click spawns a single time settings window or refocuses the existing one, and a music message
 * shows for a fixed time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OS;
using OS.MusicManagement;
using Program;
using Taskbar;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;

/// <summary>
/// The desktop's taskbar (the GameObject named "Taskbar"): a tab for each open window, the clock that opens the
/// time settings, the hint button and the music player notification. It sits above normal windows and below blocking screens.
/// </summary>
public class TaskbarController : DEScreenObject
{
    [SerializeField] private Canvas taskbarCanvas;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private GameObject tabPrefab;
    [SerializeField] private Transform tabContainer;
    [SerializeField] private Transform bufferTabContainer;
    [SerializeField] private Button clockButton;
    [SerializeField] private ClockDisplay clockDisplay;
    [SerializeField] private Button hintButton;
    [SerializeField] private GameObject musicPlayerNotification;
    [SerializeField] private TMP_Text musicPlayerNotificationText;
    /// <summary>
    /// Seconds the music notification stays visible, counted from the latest
    /// ShowMusicPlayerNotification call.
    /// </summary>
    [SerializeField] private float musicPlayerNotificationDuration = 3f;

    public bool isClockDisabled;
    /// <summary>
    /// Stays true while DidClickOnClock awaits the spawn, so a second click in that time cannot
    /// start another time settings window.
    /// </summary>
    public bool isOpenClockRunning;

    /// <summary>
    /// Tabs in creation order across both containers; an entry may be a destroyed object, which
    /// every query skips through Unity's null check.
    /// </summary>
    private readonly List<TabController> tabs = new List<TabController>();
    /// <summary>
    /// Kept so a later clock click focuses the open time settings instead of spawning another; once
    /// that window is destroyed, Unity's check reads it as false.
    /// </summary>
    private TimeSettingsController timeSettingsInstance;
    /// <summary>
    /// The pending hide timer, which is stopped and replaced when a new message arrives.
    /// </summary>
    private Coroutine musicPlayerNotificationCoroutine;

    public override FocusableType FocusableType => FocusableType.Taskbar;

    public override void SetCanvasOrderInLayer(int sortOrder)
    {
        if (taskbarCanvas) taskbarCanvas.sortingOrder = sortOrder;
    }

    private void Awake()
    {
        if (clockButton) clockButton.onClick.AddListener(DidClickOnClock);
        if (musicPlayerNotification) musicPlayerNotification.SetActive(false);
    }

    private void Start()
    {
        // Subscribing before the direct call makes a bootstrap that completes later register
        // again, while the direct call covers one that has already finished; registration can
        // therefore run more than once.
        SceneBootstrapper.OnBootstrapComplete += RegisterWithSystems;
        RegisterWithSystems();
    }

    private void OnDestroy()
    {
        SceneBootstrapper.OnBootstrapComplete -= RegisterWithSystems;
        var windowManager = DEWindowManager.Instance;
        if (windowManager) windowManager.RemoveFocusable(this);
    }

    private void RegisterWithSystems()
    {
        var windowManager = DEWindowManager.Instance;
        if (windowManager) windowManager.AddFocusable(this);
        var musicManager = MusicManager.Instance;
        if (musicManager) musicManager.SetTaskbarControllerInstance(this);
    }

    #region Tabs

    /// <summary>
    /// A non-User tab goes into bufferTabContainer when one is assigned, otherwise into
    /// tabContainer. A Background tab is created inactive, yet it stays in tabs and so still counts
    /// as an open window. For example, a Background tab with no buffer container ends up in
    /// tabContainer, hidden.
    /// </summary>
    public TabController AddWindowTab(GameObject window, Sprite icon, string title, TaskbarTabType taskbarTabType)
    {
        var container = taskbarTabType != TaskbarTabType.User && bufferTabContainer ? bufferTabContainer : tabContainer;
        var tab = Instantiate(tabPrefab, container).GetComponent<TabController>();
        tab.SetupTab(icon, title);
        tab.UpdateWindowControllerReference(window.GetComponent<WindowController>());
        tab.gameObject.SetActive(taskbarTabType != TaskbarTabType.Background);
        tabs.Add(tab);
        return tab;
    }

    public void RemoveWindowTab(GameObject window)
    {
        var tab = GetTab(window);
        if (!tab) return;

        // Taken out of the list before it is destroyed, so no later query meets it.
        tabs.Remove(tab);
        Destroy(tab.gameObject);
    }

    public void FocusTab(GameObject window)
    {
        // Sets every live tab: the tab of this window becomes focused and all others unfocused, so
        // a window with no tab leaves every tab unfocused.
        foreach (var tab in tabs.Where(tab => tab))
        {
            tab.SetFocused(tab.WindowController && tab.WindowController.gameObject == window);
        }
    }

    /// <summary>
    /// Returns the tab it found, or null when the window has none.
    /// </summary>
    public TabController RemoveFocusFromTab(GameObject window)
    {
        var tab = GetTab(window);
        if (tab) tab.SetFocused(false);
        return tab;
    }

    public void SetEnableWindowTab(GameObject window, bool isEnabled)
    {
        var tab = GetTab(window);
        if (tab) tab.SetEnabled(isEnabled);
    }

    public void UpdateTabTitle(GameObject window, string title)
    {
        var tab = GetTab(window);
        if (tab) tab.SetTitle(title);
    }

    public void CloseAllTabs()
    {
        // Loops over a list built before any window closes, so a change to tabs during closing
        // cannot disturb the loop.
        foreach (var window in GetAllOpenWindows())
        {
            window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
        }
    }

    private TabController GetTab(GameObject window)
    {
        // Finds the first match in creation order, skipping destroyed tabs and tabs whose
        // WindowController is gone.
        return tabs.FirstOrDefault(tab => tab && tab.WindowController && tab.WindowController.gameObject == window);
    }

    #endregion

    #region Window queries

    /// <summary>
    /// Builds a fresh list on each call; every query below starts from it, so hidden Background
    /// windows are included.
    /// </summary>
    public List<WindowController> GetAllOpenWindows()
    {
        return tabs.Where(tab => tab && tab.WindowController).Select(tab => tab.WindowController).ToList();
    }

    public List<WindowController> GetAllOpenWindowsForFilepath(string filepath)
    {
        return GetAllOpenWindows().Where(window => window.Filepath == filepath).ToList();
    }

    public WindowController GetWindowFromTab(string filepath)
    {
        return GetAllOpenWindows().FirstOrDefault(window => window.Filepath == filepath);
    }

    public WindowController GetWindowFromTab(DESoftwareType softwareType)
    {
        return GetAllOpenWindows().FirstOrDefault(window => window.softwareType == softwareType);
    }

    public WindowController GetUniqueInstanceWindowFromTaskbar(DESoftwareType softwareType, string filepath)
    {
        // Needs all three to hold: matching software type, IsUniqueInstance and an exact Filepath
        // match; returns null when no window qualifies.
        return GetAllUniqueInstanceWindowsWithTypeFromTaskbar(softwareType).FirstOrDefault(window => window.Filepath == filepath);
    }

    public List<WindowController> GetAllUniqueInstanceWindowsWithTypeFromTaskbar(DESoftwareType softwareType)
    {
        return GetAllOpenWindows().Where(window => window.softwareType == softwareType && window.IsUniqueInstance).ToList();
    }

    public bool IsWindowOpen(DESoftwareType softwareType)
    {
        return GetAllOpenWindows().Any(window => window.softwareType == softwareType);
    }

    #endregion

    public void SetTaskbarInteractable(bool isInteractable)
    {
        if (!canvasGroup) return;

        canvasGroup.interactable = isInteractable;
        // With blocksRaycasts off, pointer events pass through the taskbar to whatever lies behind
        // it.
        canvasGroup.blocksRaycasts = isInteractable;
    }

    public void ChangeHintEnable(bool isEnabled)
    {
        if (hintButton) hintButton.interactable = isEnabled;
    }

    #region Clock

    /// <summary>
    /// Opens the time settings above the clock, or focuses them when they are already open.
    /// </summary>
    public async void DidClickOnClock()
    {
        if (isClockDisabled || isOpenClockRunning) return;

        if (timeSettingsInstance)
        {
            timeSettingsInstance.GetComponent<WindowController>().FocusWindow();
            return;
        }

        // Set before the await so the guard above holds for the whole spawn; the finally clears it
        // even when the spawn returns nothing or throws.
        isOpenClockRunning = true;
        try
        {
            var window = await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.TimeSettings, "",
                WindowSpawningType.BottomRight, WindowPositionConstants.TimeSettingsOffset));
            // A failed spawn leaves timeSettingsInstance as it was, so the next click tries again.
            if (!window) return;

            timeSettingsInstance = window.GetComponent<TimeSettingsController>();
            timeSettingsInstance.SetTaskbarControllerInstance(this);
            window.SetupAndFocusWindow(window.GetWindowTitle(), DESoftwareType.TimeSettings);
            // Without a clock display, the settings open as neither frozen nor overridden.
            if (clockDisplay)
                timeSettingsInstance.SetupTimeSettings(clockDisplay.IsTimeFrozen, clockDisplay.IsTimeOverriden, clockDisplay.OverridenDateTime);
            else
                timeSettingsInstance.SetupTimeSettings(false, false);
        }
        finally
        {
            isOpenClockRunning = false;
        }
    }

    public TimeSettingsController GetTimeSettingsInstance()
    {
        return timeSettingsInstance;
    }

    #endregion

    public void ShowMusicPlayerNotification(string message)
    {
        if (!musicPlayerNotification) return;

        if (musicPlayerNotificationText) musicPlayerNotificationText.text = message;
        musicPlayerNotification.SetActive(true);
        // Restarts the timer, so a second message that arrives 2 s into a 3 s display stays a full
        // 3 s more.
        if (musicPlayerNotificationCoroutine != null) StopCoroutine(musicPlayerNotificationCoroutine);
        musicPlayerNotificationCoroutine = StartCoroutine(HideMusicPlayerNotification());
    }

    private IEnumerator HideMusicPlayerNotification()
    {
        yield return new WaitForSeconds(musicPlayerNotificationDuration);
        musicPlayerNotification.SetActive(false);
        // Clearing the handle keeps the next call from stopping a coroutine that has already
        // finished.
        musicPlayerNotificationCoroutine = null;
    }
}
