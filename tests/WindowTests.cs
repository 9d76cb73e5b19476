using System.Reflection;
using Audio;
using Event;
using Files;
using OS.MusicManagement;
using Program.FileExplorer;
using Program.Settings;
using StringConstants;
using Cysharp.Threading.Tasks;
using DEInput;
using Models;
using OS;
using OS.Themes;
using Program;
using Program.Notepage;
using Progress;
using SODefinitions.Themes;
using Taskbar;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Windows;
using Xunit;
using static Host.BootScene;
using Host;
using Object = UnityEngine.Object;

namespace Tests;

// The desktop's windows as the WindowSpawnerController, DEWindowManager and the taskbar handle them.
public class WindowTests
{
    [Fact]
    public void OpeningANotepageFileShowsItsTextInAFocusedWindowWithATaskbarTab()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(WindowPrefabs.Build);
        var notepage = new DENotepage { text = "buy milk" };
        notepage.file = new DEFile { filename = "todo", parentDirectoryID = "desktop", type = DEFileType.npg, data = notepage };

        var opening = notepage.OpenFileAction(new WindowRecipe(DESoftwareType.NotePage));
        Assert.True(EngineLoop.RunUntil(() => opening.IsCompleted, 60));

        var window = opening.Result;
        Assert.Same(window, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Equal("desktop/todo.npg", window.Filepath);
        Assert.Equal("todo", window.GetWindowTitle());
        Assert.Equal("buy milk", window.transform.Find("textField").GetComponent<TMP_InputField>().text);
        Assert.True(window.GetComponent<CanvasGroup>().interactable);
        var tab = Assert.Single(Desk.Tabs());
        Assert.Same(window, tab.WindowController);
        Assert.Equal("todo", tab.transform.Find("Title").GetComponent<TMP_Text>().text);
        Assert.True(tab.transform.Find("Focus").gameObject.activeSelf);
    }

    [Fact]
    public void PasswordDialogAcceptsTheRightAnswerAndRefusesAWrongOne()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(WindowPrefabs.Build);
        var dialog = Desk.Spawn(new WindowRecipe(DESoftwareType.InputDialog, "", WindowSpawningType.Centered));
        var accepted = new List<string>();
        var cancelled = 0;
        dialog.GetComponent<InputDialogController>().InitializeAsPasswordDialog("Password?", new List<string> { "1234", "hunter2" },
            accepted.Add, _ => cancelled++);
        var input = dialog.transform.Find("inputField").GetComponent<TMP_InputField>();
        var confirm = dialog.transform.Find("confirmButton").GetComponent<Button>();
        var error = dialog.transform.Find("errorLabel").gameObject;
        Assert.False(error.activeSelf);

        input.text = "12345";
        confirm.onClick.Invoke();
        EngineLoop.RunFrames(5);
        Assert.Empty(accepted);
        Assert.True(error.activeSelf);
        Assert.Equal("", input.text);
        Assert.False(dialog.isClosing);
        Assert.Same(dialog, DEWindowManager.Instance.GetCurrentFocusedWindow());

        input.text = "hunter2";
        confirm.onClick.Invoke();
        EngineLoop.RunFrames(5);
        Assert.Equal(new[] { "hunter2" }, accepted);
        Assert.Equal(0, cancelled);
        Assert.False(dialog);
        Assert.Empty(DEWindowManager.Instance.GetAllWindows());
        Assert.Empty(Desk.Tabs());

        // Closing the dialog without an accepted answer cancels it.
        dialog = Desk.Spawn(new WindowRecipe(DESoftwareType.InputDialog, "", WindowSpawningType.Centered));
        dialog.GetComponent<InputDialogController>().InitializeAsPasswordDialog("Password?", new List<string> { "1234" }, accepted.Add, _ => cancelled++);
        dialog.transform.Find("inputField").GetComponent<TMP_InputField>().text = "123";
        dialog.CloseWindow();
        Assert.Equal(1, cancelled);
        Assert.Single(accepted);
    }

    [Fact]
    public void ARecipeForAnOpenSingleInstanceSoftwareFocusesItsWindowInsteadOfSpawningASecond()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(WindowPrefabs.Build);
        var settings = Desk.Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings"));
        var note = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        Assert.Same(note, DEWindowManager.Instance.GetCurrentFocusedWindow());

        Assert.Same(settings, Desk.Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings")));
        Assert.Same(settings, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Settings));
        Assert.Equal(2, Desk.Tabs().Count);

        // Not so for a recipe that ignores existing instances, nor for a software that isn't single-instance.
        Assert.NotSame(settings, Desk.Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings", ignoreExistingInstances: true)));
        Assert.NotSame(note, Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage)));
        Assert.Equal(4, DEWindowManager.Instance.GetAllWindows().Count);
    }

    [Fact]
    public void FocusingAWindowRaisesItAndClosingItHandsTheFocusToTheNextOne()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(WindowPrefabs.Build);
        var first = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var second = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        Assert.True(second.GetWindowOrderInLayer() > first.GetWindowOrderInLayer());

        first.FocusWindow();
        Assert.Same(first, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.True(first.GetWindowOrderInLayer() > second.GetWindowOrderInLayer());
        Assert.Equal(Desk.Focused, first.transform.Find("windowHandle").GetComponent<Image>().color);
        Assert.Equal(Desk.Unfocused, second.transform.Find("windowHandle").GetComponent<Image>().color);

        var closed = 0;
        first.AddCloseWindowCallback(() => closed++);
        first.CloseWindow();
        Assert.True(EngineLoop.RunUntil(() => !first, 60));
        Assert.Equal(1, closed);
        Assert.Same(second, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Same(second, Assert.Single(Desk.Tabs()).WindowController);
        Assert.True(Desk.Tabs()[0].transform.Find("Focus").gameObject.activeSelf);
    }

    [Fact]
    public void ABlockingWindowStaysAboveTheTaskbarAndTakesItsBlockingScreenAlongWhenClosed()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        var taskbar = Desk.Build(WindowPrefabs.Build);
        var note = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var alert = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage, isBlocking: true));
        var screen = Object.FindObjectOfType<BlockingScreenController>();
        int ScreenOrder() => screen.transform.Find("localCanvas").GetComponent<Canvas>().sortingOrder;
        int TaskbarOrder() => taskbar.GetComponent<Canvas>().sortingOrder;

        note.FocusWindow();
        Assert.Same(alert, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.True(alert.GetWindowOrderInLayer() > ScreenOrder());
        Assert.True(ScreenOrder() > TaskbarOrder());
        Assert.True(TaskbarOrder() > note.GetWindowOrderInLayer());

        alert.CloseWindow();
        Assert.True(EngineLoop.RunUntil(() => !alert && !screen, 60));
        Assert.Same(note, DEWindowManager.Instance.GetCurrentFocusedWindow());
    }

    [Fact]
    public void AWindowSpawnedAsDependingOnAnotherClosesWithIt()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(WindowPrefabs.Build);
        var note = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var about = Desk.Spawn(new WindowRecipe(DESoftwareType.About, dependantSoftware: DESoftwareType.NotePage));
        var secondAbout = Desk.Spawn(new WindowRecipe(DESoftwareType.About, dependantSoftware: DESoftwareType.NotePage, ignoreExistingInstances: true));
        Assert.Equal(new[] { about, secondAbout }, note.GetDependantWindows());
        Assert.Equal(DESoftwareType.NotePage, DEWindowManager.Instance.IsCurrentWindowDependant(about));

        secondAbout.CloseWindow();
        Assert.Equal(new[] { about }, note.GetDependantWindows());

        note.CloseWindow();
        Assert.True(about.isClosing);
        Assert.True(EngineLoop.RunUntil(() => !note && !about && !secondAbout, 60));
        Assert.Empty(DEWindowManager.Instance.GetAllWindows());
        Assert.Empty(Desk.Tabs());
    }

    [Fact]
    public void MinimizingSendsTheWindowToItsTabAndClickingTheTabRestoresIt()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(WindowPrefabs.Build);
        var back = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var front = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var tab = Desk.Tabs().Single(t => t.WindowController == front);

        tab.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(front.IsMinimized, 60));
        Assert.Same(back, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.DoesNotContain(front, DEWindowManager.Instance.GetAllWindows());
        Assert.Contains(front, Desk.Taskbar().GetAllOpenWindows());

        tab.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetCurrentFocusedWindow() == front, 60));
        Assert.False(front.IsMinimized());
        Assert.True(tab.transform.Find("Focus").gameObject.activeSelf);
    }

    [Fact]
    public void ClickingTheClockOpensTheTimeSettingsOnceAndFocusesThemAfter()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        var taskbar = Desk.Build(WindowPrefabs.Build);
        var clock = taskbar.transform.Find("clockButton").GetComponent<Button>();

        clock.onClick.Invoke();
        EngineLoop.RunFrames(3);
        var settings = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.TimeSettings));
        Assert.Same(settings.GetComponent<TimeSettingsController>(), taskbar.GetTimeSettingsInstance());
        Assert.Equal(SaveDataManager.Instance.GetCurrentDateTime().Year.ToString(), settings.GetComponent<TimeSettingsController>().yearLabel.text);

        Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        clock.onClick.Invoke();
        EngineLoop.RunFrames(3);
        Assert.Same(settings, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.TimeSettings));
    }

    // ---- windows opened where the game opens them, on the host's desktop ----

    private const string Note = "{\"filename\":\"notes\",\"type\":\".npg\",\"author\":\"Halibut\",\"createdDate\":\"01/06/1998\",\"parentDirectoryID\":\"desktop\",\"data\":{\"text\":\"buy milk\"}}";
    private const string Bin = "{\"filename\":\"WasteBin\",\"type\":\".waste\",\"author\":\"Halibut\",\"parentDirectoryID\":\"desktop\",\"data\":{}}";

    /// <summary>Boots Halibut's desktop (the host's scene and window prefabs) over a save folder holding the given desktop files and an empty waste bin.</summary>
    private static DesktopBootstrapper BootWith(params string[] files)
    {
        Parts.BootDesktop(DEScene.HalibutDesktop, () =>
        {
            var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, nameof(DEUser.Halibut));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, FileSysConstants.DesktopDirectory + ".json"),
                $"{{\"id\":\"desktop\",\"parentDirectoryID\":\"root\",\"fileList\":[{string.Join(",", files)}]}}");
            File.WriteAllText(Path.Combine(folder, FileSysConstants.WasteBinDirectory + ".json"), "{\"id\":\"wastebin\",\"parentDirectoryID\":\"root\",\"fileList\":[]}");
        });
        return Object.FindObjectOfType<DesktopBootstrapper>();
    }

    private static T Result<T>(UniTask<T> task)
    {
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));
        return task.GetAwaiter().GetResult();
    }

    private static WindowController OpenFile(string filepath)
    {
        var file = Result(FileIO.ReadFileFromFilePath(filepath));
        var opening = file.data.OpenFileAction(new WindowRecipe(file.type.GetSoftwareType(), filepath));
        Assert.True(EngineLoop.RunUntil(() => opening.IsCompleted, 60));
        EngineLoop.RunFrames(2);
        return opening.Result;
    }

    private static WindowController Shown(DESoftwareType softwareType)
    {
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetAllWindowsOfSoftware(softwareType).Any(w => w.GetComponent<CanvasGroup>().interactable), 120));
        EngineLoop.RunFrames(5);
        return Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(softwareType));
    }

    private static T Field<T>(object obj, string field) => Parts.Get<T>(obj, field);

    private static string[] DesktopFiles() => Result(FileIO.ReadDirectoryFromIDAsync(FileSysConstants.DesktopDirectory)).fileList.Select(f => f.filename).ToArray();

    [Fact]
    public void PropertiesChosenFromAFilesContextMenuShowTheFileAndTheirButtonClosesThem()
    {
        var icon = Assert.Single(BootWith(Note).SelectableFiles);
        InputController.Instance.GetSelectedFiles().Add(icon);

        GameObject.Find("ContextMenu").GetComponent<ContextMenuController>().DidClickOnProperties();

        var window = Shown(DESoftwareType.Properties);
        var properties = window.GetComponent<PropertiesController>();
        Assert.Equal(("notes", "Halibut"), (Field<TMP_Text>(properties, "fileDisplayName").text, Field<TMP_Text>(properties, "fileAuthorText").text));
        Field<Button>(properties, "gotItButton").onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => !window, 60));
    }

    [Fact]
    public void SaveAsFromNotepageWritesTheNoteUnderTheNameTypedInTheFileDialog()
    {
        BootWith(Note);
        var note = OpenFile("desktop/notes.npg").GetComponent<NoteReaderController>();

        note.FileSaveAsMenuAction();

        var dialog = Shown(DESoftwareType.FileDialog).GetComponent<FileDialogController>();
        Field<TMP_InputField>(dialog, "fileNameInputField").text = "copy";
        Field<Button>(dialog, "saveButton").onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => DesktopFiles().Contains("copy"), 120));
        Assert.Equal("buy milk", ((DENotepage)Result(FileIO.ReadFileFromFilePath("desktop/copy.npg")).data).text);
    }

    [Fact]
    public void WasteBinRestoresTheDeletedFileItIsGivenToItsFolder()
    {
        BootWith(Note, Bin);
        Desk.Run(Result(FileIO.ReadFileFromFilePath("desktop/notes.npg")).data.DeleteAction());
        Assert.DoesNotContain("notes", DesktopFiles());
        var wasteBin = OpenFile("desktop/WasteBin.waste").GetComponent<WasteBinController>();
        Assert.True(EngineLoop.RunUntil(() => wasteBin.SelectableFiles?.Count == 1, 120));

        wasteBin.FileSelectCallback(wasteBin.SelectableFiles[0].GetSelectableFileDEFile());
        wasteBin.DidPressRestore();

        Assert.True(EngineLoop.RunUntil(() => DesktopFiles().Contains("notes"), 120));
        Assert.Empty(Result(FileIO.ReadDirectoryFromIDAsync(FileSysConstants.WasteBinDirectory)).fileList);
    }

    [Fact]
    public void SettingsShowTheAreaOfTheChosenTabAndApplyClosesThem()
    {
        BootWith();
        var window = Desk.Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings", WindowSpawningType.Centered));
        var settings = window.GetComponent<SettingsController>();
        settings.ConfigureDefaultState();
        EngineLoop.RunFrames(5);
        var areas = Field<List<GameObject>>(settings, "areaGroup");
        Assert.Equal(new[] { true, false, false }, areas.Select(a => a.activeSelf));

        Desk.Run(settings.SetSettingsTabs(2));
        Assert.Equal(new[] { false, false, true }, areas.Select(a => a.activeSelf));
        Field<Button>(settings, "applyBtn").onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => !window, 60));
    }

    [Fact]
    public void AboutOpensFromAProgramsWindowWithItsIconAndClosesWithIt()
    {
        BootWith(Note);
        var note = OpenFile("desktop/notes.npg");

        note.ShowAbout();

        var about = Shown(DESoftwareType.About);
        Assert.Equal("NotePage_About", Field<Image>(about.GetComponent<AboutController>(), "aboutIcon").sprite.name);
        Assert.Contains(about, note.GetDependantWindows());
        note.CloseWindow();
        Assert.True(EngineLoop.RunUntil(() => !about, 60));
    }

    [Fact]
    public void CountDownTimerOpensOnItsDevCommandCountsDownOnceStartedAndItsCommandsStopAndResumeIt()
    {
        BootWith();
        Front.InFrame(() => DavidFDev.DevConsole.DevConsole.RunCommand("icds"));
        var timer = Shown(DESoftwareType.CountDownTimer);
        var label = Field<TMP_Text>(timer.GetComponent<CountdownController>(), "timerLabel");
        Assert.Equal("10:00", label.text);

        DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.StartCountDown));
        EngineLoop.RunFrames(70);
        Assert.Equal("09:58", label.text);
        Front.InFrame(() => DavidFDev.DevConsole.DevConsole.RunCommand("notime"));
        EngineLoop.RunFrames(70);
        Assert.Equal("09:58", label.text);
        Front.InFrame(() => DavidFDev.DevConsole.DevConsole.RunCommand("timeagain"));
        EngineLoop.RunFrames(70);
        Assert.Equal("09:57", label.text);
    }

    [Fact]
    public void VolumeMixerSliderSetsAndSavesItsChannelsVolumeAndItsMuteButtonMutesIt()
    {
        var volume = Settings.DESettingsProvider.MUSIC_VOLUME.GetValue();
        var muted = Settings.DESettingsProvider.MUSIC_MUTED.GetValue();
        try
        {
            BootWith();
            var mixer = Desk.Spawn(new WindowRecipe(DESoftwareType.VolumeMixer));
            Assert.True(EngineLoop.RunUntil(() => mixer.GetComponentsInChildren<VolumeMixerElementController>().Length == 3, 60));
            var music = mixer.GetComponentsInChildren<VolumeMixerElementController>().Single(e => e.AudioChannel == AudioChannel.Music);

            Field<Slider>(music, "slider").value = 0.3f;
            Assert.Equal(0.3f, AudioController.Instance.GetAudioChannelVolume(AudioChannel.Music));
            EngineLoop.RunFrames(30);
            Settings.DESettingsProvider.MUSIC_VOLUME.ApplyValue(0.9f);
            Desk.Run(Settings.DESettingsProvider.MUSIC_VOLUME.Load());
            Assert.Equal(0.3f, Settings.DESettingsProvider.MUSIC_VOLUME.GetValue());

            Field<Button>(music, "muteButton").onClick.Invoke();
            Assert.True(DesktopExplorerUtils.IsChannelMuted(AudioChannel.Music));
        }
        finally
        {
            Settings.DESettingsProvider.MUSIC_VOLUME.ApplyValue(volume);
            Settings.DESettingsProvider.MUSIC_MUTED.SetNewValue(muted).Forget();
        }
    }

    [Fact]
    public void MusicPlayerPausesThePlayingTrackAndPlaysItAgain()
    {
        BootWith();
        Parts.GiveEventIds(FMODEvents.Instance);
        Front.InFrame(() => OS.MusicManagement.MusicManager.Instance.PlaySoftwareMusicTrack(DESoftwareType.Storyteller, DETrackId.TitleScreenBootup, "title"));
        EngineLoop.RunFrames(5);
        var player = Desk.Spawn(new WindowRecipe(DESoftwareType.MusicPlayer)).GetComponent<Program.MusicPlayer.MusicPlayerController>();
        EngineLoop.RunFrames(5);

        player.PauseMusic();
        Assert.True(EngineLoop.RunUntil(() => OS.MusicManagement.MusicManager.Instance.GetState() == OS.MusicManagement.MusicPlayerState.Paused, 300));
        player.PlayMusic();
        Assert.True(EngineLoop.RunUntil(() => OS.MusicManagement.MusicManager.Instance.GetState() == OS.MusicManagement.MusicPlayerState.Playing, 300));
        Assert.Equal(DETrackId.TitleScreenBootup, OS.MusicManagement.MusicManager.Instance.GetPlayingTrackId());
    }

    [Fact]
    public void AboutEclipseActionDimsTheScreenAndItsEndFadesTheFilterAway()
    {
        var desktop = BootWith();
        Desk.Run(new DEAboutEclipseAction { eclipseActionType = DEAboutEclipseAction.EclipseActionType.Start }.Execute().ToUniTask(desktop));
        var filter = GameObject.Find("EclipseFilter(Clone)");
        var image = Field<Image>(filter.GetComponent<AboutEclipseController>(), "image");
        Assert.True(EngineLoop.RunUntil(() => Math.Abs(image.color.a - 70f / 255f) < 0.001f, 120));

        Desk.Run(new DEAboutEclipseAction { eclipseActionType = DEAboutEclipseAction.EclipseActionType.End }.Execute().ToUniTask(desktop));
        Assert.True(EngineLoop.RunUntil(() => !filter, 120));
    }
}

/// <summary>The parts of the desktop scene that windows need, built blank as the scene and its prefabs would hold them.</summary>
internal static class Desk
{
    public static readonly Color Focused = new Color(0.1f, 0.2f, 0.9f), Unfocused = new Color(0.5f, 0.5f, 0.5f);

    public static T NewObject<T>(string name, Action<T> wire = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent) go.transform.SetParent(parent, false);
        var component = go.AddComponent<T>();
        wire?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Gives each empty serialized reference to a GameObject or an engine component a child object named after the field,
    // and each empty list an empty list, as the prefab would.
    public static T Wire<T>(T component) where T : Component
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = component.GetType(); type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
            foreach (var f in type.GetFields(flags).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(component) == null))
            {
                var fieldType = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
                if (fieldType == typeof(GameObject)) f.SetValue(component, Child(component.gameObject, f.Name));
                else if (typeof(Transform).IsAssignableFrom(fieldType)) f.SetValue(component, Child(component.gameObject, f.Name).transform);
                else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && fieldType.Assembly == typeof(GameObject).Assembly)
                    f.SetValue(component, Child(component.gameObject, f.Name).AddComponent(fieldType));
                else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(component, Activator.CreateInstance(fieldType));
            }
        return component;
    }

    private static string dataFolder;

    /// <summary>A new empty data folder (save data, file system) for this test; the previous test's one is deleted.</summary>
    public static void FreshDataFolder()
    {
        var previous = dataFolder;
        dataFolder = Directory.CreateTempSubdirectory("desk-tests-").FullName;
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataFolder);
        EngineLoop.Reset();
        Assert.Equal(dataFolder, Application.persistentDataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        if (previous != null && Directory.Exists(previous)) Directory.Delete(previous, true);
    }

    public static void Run(UniTask task) => Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));

    public static WindowController Spawn(WindowRecipe recipe)
    {
        var spawning = WindowSpawnerController.SpawnWindow(recipe);
        Assert.True(EngineLoop.RunUntil(() => spawning.Status != UniTaskStatus.Pending, 60));
        var window = spawning.GetAwaiter().GetResult();
        window.FinalizeFirstTimeSpawning(); // as a software does once its content is loaded; these blank windows have none
        return window;
    }

    /// <summary>A window prefab: a WindowController with its window parts, and what the software adds.</summary>
    public static GameObject Window(string name, DESoftwareType softwareType, Action<GameObject> software = null, bool uniqueInstance = false)
    {
        var go = EngineLoop.MarkAsPrefab(new GameObject(name));
        var window = go.AddComponent<WindowController>();
        window.softwareType = softwareType;
        window.hasTaskbarTab = true;
        Set(window, "uniqueInstance", uniqueInstance);
        Set(window, "isMinimizable", true);
        Set(window, "appWindow", Child(go, "AppWindow"));
        window.localWindowCanvas = go.AddComponent<Canvas>();
        var group = go.AddComponent<CanvasGroup>();
        group.alpha = 0;
        group.interactable = false;
        Set(window, "canvasGroup", group);
        Set(window, "windowHandle", Child(go, "Handle").AddComponent<Image>());
        Set(window, "backgroundImage", Child(go, "Background").AddComponent<Image>());
        window.windowTitle = Child(go, "Title").AddComponent<TextMeshProUGUI>();
        Set(window, "windowIcon", Child(go, "Icon").AddComponent<Image>());
        Set(window, "closeButton", Child(go, "Close"));
        Set(window, "minimizeButton", Child(go, "Minimize"));
        software?.Invoke(go);
        return go;
    }

    public static GameObject Notepage() => Window("Notepage", DESoftwareType.NotePage, window =>
    {
        var reader = Wire(window.AddComponent<NoteReaderController>());
        Child(reader.transform.Find("textField").gameObject, "Text").AddComponent<TextMeshProUGUI>();
    });

    public static GameObject InputDialog() =>
        Window("InputDialog", DESoftwareType.InputDialog, window => Wire(window.AddComponent<InputDialogController>()));

    /// <summary>
    /// Loads the Halibut desktop scene, built blank: the global systems (save data, audio, input) and the desktop's (event
    /// system, theme and window managers), the WindowCanvas with its context menu, the taskbar and what the test adds, and
    /// the window spawner with its prefab table and blocking screen; then initializes the save data (the scene's user) and
    /// the window manager as the SceneBootstrapper does.
    /// </summary>
    public static TaskbarController Build(Func<Dictionary<DESoftwareType, GameObject>> windowPrefabs, Action<GameObject> addToCanvas = null)
    {
        var scene = DESceneUtils.GetSceneName(DEScene.HalibutDesktop);
        SceneManager.RegisterScene(scene, _ =>
        {
            NewObject<SaveDataManager>("SaveDataManager");
            NewObject<AudioController>("AudioController", c => c.gameObject.AddComponent<FMODEvents>());
            NewObject<InputController>("InputController");
            new GameObject("EventSystem").AddComponent<EventSystem>();
            NewObject<DEThemeManager>("DEThemeManager", c => Set(c, "themes", Enum.GetValues<DEThemeId>().Select(id => new DEThemeMetadata
                { themeIdId = id, deThemeScriptableObject = Theme(Focused, Unfocused, new Color(0, 0, (int)id / 16f)) }).ToList()));
            NewObject<DEWindowManager>("DEWindowManager");
            // A screen space overlay canvas over a 1920x1080 screen.
            var canvas = new GameObject("WindowCanvas").AddComponent<Canvas>();
            var canvasRect = (RectTransform)canvas.transform;
            canvasRect.sizeDelta = new Vector2(1920, 1080);
            canvasRect.anchoredPosition = new Vector2(960, 540);
            Child(canvas.gameObject, "ContextMenu").AddComponent<ContextMenuController>();
            var tab = EngineLoop.MarkAsPrefab(new GameObject("Tab"));
            var tabController = tab.AddComponent<TabController>();
            Set(tabController, "button", tab.AddComponent<Button>());
            Set(tabController, "title", Child(tab, "Title").AddComponent<TextMeshProUGUI>());
            Set(tabController, "focusHighlight", Child(tab, "Focus"));
            NewObject<TaskbarController>("Taskbar", c =>
            {
                Set(c, "taskbarCanvas", c.gameObject.AddComponent<Canvas>());
                Set(c, "tabPrefab", tab);
                Set(c, "tabContainer", Child(c.gameObject, "Tabs").transform);
                Set(c, "clockButton", Child(c.gameObject, "clockButton").AddComponent<Button>());
            }, canvas.transform);
            addToCanvas?.Invoke(canvas.gameObject);
            var blockingScreen = WindowPrefabs.BlockingScreen();
            NewObject<WindowSpawnerController>("WindowSpawnerController", c =>
            {
                Set(c, "windowPrefabs", windowPrefabs());
                Set(c, "blockingScreenPrefab", blockingScreen);
            });
        });
        SceneManager.LoadScene(scene);
        Run(SaveDataManager.Instance.Initialize());
        Run(DEWindowManager.Instance.Initialize());
        EngineLoop.Step();
        return Taskbar();
    }

    public static DETheme Theme(Color active, Color inactive, Color background)
    {
        var theme = ScriptableObject.CreateInstance<DETheme>();
        Set(theme, "defaultBG", background);
        Set(theme, "primaryActive", active);
        Set(theme, "secondaryInactive", inactive);
        return theme;
    }

    public static TaskbarController Taskbar() => GameObject.Find("Taskbar").GetComponent<TaskbarController>();

    public static List<TabController> Tabs() => Taskbar().transform.Find("Tabs").GetComponentsInChildren<TabController>().ToList();
}
