/*
 * Tests that boot the desktop scene, spawn windows through the WindowSpawnerController and drive
 * them by invoking their buttons and methods directly. Each test calls BootWith first, which
 * writes the desktop and waste bin directory files and then boots the scene. The private helpers
 * below that are shared by several tests wait on engine frames through EngineLoop until a spawn
 * task, file operation or window state settles. Assertions then read state from DEWindowManager,
 * the taskbar's tabs and the saved files.
 */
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
        // No files are passed, so the desktop directory starts with an empty file list.
        BootWith();
        var notepage = new DENotepage { text = "buy milk" };
        notepage.file = new DEFile { filename = "todo", parentDirectoryID = "desktop", type = DEFileType.npg, data = notepage };

        // The notepage's own open action builds the window, so the title, path and text shown come
        // from the DEFile and DENotepage set up here.
        var opening = notepage.OpenFileAction(new WindowRecipe(DESoftwareType.NotePage));
        Assert.True(EngineLoop.RunUntil(() => opening.IsCompleted, 60));

        var window = opening.Result;
        Assert.Same(window, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Equal("desktop/todo.npg", window.Filepath);
        Assert.Equal("todo", window.GetWindowTitle());
        Assert.Equal("buy milk", window.transform.Find("textField").GetComponent<TMP_InputField>().text);
        Assert.True(window.GetComponent<CanvasGroup>().interactable);
        // A single tab shows that opening one file adds exactly one taskbar entry, and that entry
        // points back at the same window.
        var tab = Assert.Single(Tabs());
        Assert.Same(window, tab.WindowController);
        Assert.Equal("todo", tab.transform.Find("title").GetComponent<TMP_Text>().text);
        Assert.True(tab.transform.Find("focusHighlight").gameObject.activeSelf);
    }

    [Fact]
    public void PasswordDialogAcceptsTheRightAnswerAndRefusesAWrongOne()
    {
        BootWith();
        // Spawn finalizes the window immediately, so the dialog is usable before its password is
        // configured.
        var dialog = Spawn(new WindowRecipe(DESoftwareType.InputDialog, "", WindowSpawningType.Centered));
        var accepted = new List<string>();
        var cancelled = 0;
        // The accept callback collects each accepted answer and the cancel callback only counts
        // calls, so the test can tell which path ran and how often.
        dialog.GetComponent<InputDialogController>().InitializeAsPasswordDialog("Password?", new List<string> { "1234", "hunter2" },
            accepted.Add, _ => cancelled++);
        var input = dialog.transform.Find("inputField").GetComponent<TMP_InputField>();
        var confirm = dialog.transform.Find("confirmButton").GetComponent<Button>();
        var error = dialog.transform.Find("errorLabel").gameObject;
        Assert.False(error.activeSelf);

        // "12345" starts with the listed "1234" but is not equal to it, so this checks for an
        // exact match rather than a prefix.
        input.text = "12345";
        confirm.onClick.Invoke();
        EngineLoop.RunFrames(5);
        Assert.Empty(accepted);
        Assert.True(error.activeSelf);
        // A wrong answer clears the field, shows the error label and leaves the dialog open and
        // focused so another try can be typed.
        Assert.Equal("", input.text);
        Assert.False(dialog.isClosing);
        Assert.Same(dialog, DEWindowManager.Instance.GetCurrentFocusedWindow());

        // "hunter2" is the second listed answer, so any entry in the list is accepted, not just
        // the first.
        input.text = "hunter2";
        confirm.onClick.Invoke();
        EngineLoop.RunFrames(5);
        Assert.Equal(new[] { "hunter2" }, accepted);
        Assert.Equal(0, cancelled);
        // Assert.False on a Unity object relies on its overloaded bool, which is false once the
        // object has been destroyed.
        Assert.False(dialog);
        Assert.Empty(DEWindowManager.Instance.GetAllWindows());
        Assert.Empty(Tabs());

        // Closing the dialog without an accepted answer cancels it.
        dialog = Spawn(new WindowRecipe(DESoftwareType.InputDialog, "", WindowSpawningType.Centered));
        // The same callbacks are reused, so accepted still holds the earlier "hunter2" and
        // cancelled starts at zero.
        dialog.GetComponent<InputDialogController>().InitializeAsPasswordDialog("Password?", new List<string> { "1234" }, accepted.Add, _ => cancelled++);
        dialog.transform.Find("inputField").GetComponent<TMP_InputField>().text = "123";
        // The typed "123" matches no answer and is never confirmed, so closing must go through the
        // cancel callback exactly once and leave accepted at one entry.
        dialog.CloseWindow();
        Assert.Equal(1, cancelled);
        Assert.Single(accepted);
    }

    [Fact]
    public void ARecipeForAnOpenSingleInstanceSoftwareFocusesItsWindowInsteadOfSpawningASecond()
    {
        BootWith();
        var settings = Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings"));
        var note = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        // After spawning, the newest window takes the focus, so the later Settings request has to
        // move the focus back to reach the first window.
        Assert.Same(note, DEWindowManager.Instance.GetCurrentFocusedWindow());

        Assert.Same(settings, Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings")));
        Assert.Same(settings, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.Settings));
        // Two tabs confirm that the refocus did not add a taskbar entry.
        Assert.Equal(2, Tabs().Count);

        // Not so for a recipe that ignores existing instances, nor for a software that isn't single-instance.
        Assert.NotSame(settings, Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings", ignoreExistingInstances: true)));
        Assert.NotSame(note, Spawn(new WindowRecipe(DESoftwareType.NotePage)));
        // The total of four is the two first windows plus the forced second Settings window and
        // the second notepage.
        Assert.Equal(4, DEWindowManager.Instance.GetAllWindows().Count);
    }

    [Fact]
    public void FocusingAWindowRaisesItAndClosingItHandsTheFocusToTheNextOne()
    {
        BootWith();
        // The two colors are kept distinct so that the handle color assertions can only pass if
        // focused and unfocused windows are painted differently.
        var (focused, unfocused) = (new Color(0.1f, 0.2f, 0.9f), new Color(0.5f, 0.5f, 0.5f));
        Set(DEThemeManager.Instance.GetTheme(), "primaryActive", focused); // the host's themes are blank
        Set(DEThemeManager.Instance.GetTheme(), "secondaryInactive", unfocused);
        var first = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var second = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        // The later spawn sits above the earlier one before any focus change.
        Assert.True(second.GetWindowOrderInLayer() > first.GetWindowOrderInLayer());

        first.FocusWindow();
        Assert.Same(first, DEWindowManager.Instance.GetCurrentFocusedWindow());
        // Focusing raises the window's order in the layer above the other window's, not just its
        // focus flag.
        Assert.True(first.GetWindowOrderInLayer() > second.GetWindowOrderInLayer());
        Assert.Equal(focused, first.transform.Find("windowHandle").GetComponent<Image>().color);
        Assert.Equal(unfocused, second.transform.Find("windowHandle").GetComponent<Image>().color);

        var closed = 0;
        first.AddCloseWindowCallback(() => closed++);
        first.CloseWindow();
        // The close is awaited, not asserted at once, because the window only disappears after
        // frames have run.
        Assert.True(EngineLoop.RunUntil(() => !first, 60));
        Assert.Equal(1, closed);
        // Once the focused window closes, the focus passes to the remaining one, and its tab is
        // highlighted.
        Assert.Same(second, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Same(second, Assert.Single(Tabs()).WindowController);
        Assert.True(Tabs()[0].transform.Find("focusHighlight").gameObject.activeSelf);
    }

    [Fact]
    public void ABlockingWindowStaysAboveTheTaskbarAndTakesItsBlockingScreenAlongWhenClosed()
    {
        BootWith();
        var taskbar = Taskbar();
        var note = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        // isBlocking makes the spawner add a BlockingScreenController, which is fetched below to
        // read its canvas order.
        var alert = Spawn(new WindowRecipe(DESoftwareType.NotePage, isBlocking: true));
        var screen = Object.FindObjectOfType<BlockingScreenController>();
        int ScreenOrder() => screen.transform.Find("localCanvas").GetComponent<Canvas>().sortingOrder;
        int TaskbarOrder() => taskbar.GetComponent<Canvas>().sortingOrder;

        // Trying to focus the window underneath leaves the focus on the blocking window.
        note.FocusWindow();
        Assert.Same(alert, DEWindowManager.Instance.GetCurrentFocusedWindow());
        // The chain alert, screen, taskbar, note shows the blocking screen covering both the
        // taskbar and every normal window while leaving the blocking window itself reachable.
        Assert.True(alert.GetWindowOrderInLayer() > ScreenOrder());
        Assert.True(ScreenOrder() > TaskbarOrder());
        Assert.True(TaskbarOrder() > note.GetWindowOrderInLayer());

        alert.CloseWindow();
        // Both the window and its blocking screen must be destroyed, after which the focus returns
        // to the note.
        Assert.True(EngineLoop.RunUntil(() => !alert && !screen, 60));
        Assert.Same(note, DEWindowManager.Instance.GetCurrentFocusedWindow());
    }

    [Fact]
    public void AWindowSpawnedAsDependingOnAnotherClosesWithIt()
    {
        BootWith();
        var note = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        // dependantSoftware ties the About window to the open NotePage window, so it is listed
        // among the note's dependants.
        var about = Spawn(new WindowRecipe(DESoftwareType.About, dependantSoftware: DESoftwareType.NotePage));
        // ignoreExistingInstances forces a second About window, so the dependants list holds two
        // entries in spawn order.
        var secondAbout = Spawn(new WindowRecipe(DESoftwareType.About, dependantSoftware: DESoftwareType.NotePage, ignoreExistingInstances: true));
        Assert.Equal(new[] { about, secondAbout }, note.GetDependantWindows());
        // The manager reports the software type the window depends on, here NotePage.
        Assert.Equal(DESoftwareType.NotePage, DEWindowManager.Instance.IsCurrentWindowDependant(about));

        secondAbout.CloseWindow();
        // Closing a dependant on its own removes it from its parent's list immediately.
        Assert.Equal(new[] { about }, note.GetDependantWindows());

        note.CloseWindow();
        // isClosing is already true right after the parent's close call, before any frame has run,
        // so dependants start closing together with their parent.
        Assert.True(about.isClosing);
        Assert.True(EngineLoop.RunUntil(() => !note && !about && !secondAbout, 60));
        Assert.Empty(DEWindowManager.Instance.GetAllWindows());
        Assert.Empty(Tabs());
    }

    [Fact]
    public void ClearingDependantsEndsWhenADependantClosedWithoutItsCallback()
    {
        BootWith();
        var note = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var about = Spawn(new WindowRecipe(DESoftwareType.About, dependantSoftware: DESoftwareType.NotePage));
        // skipWindowCallback closes the dependant without running its close callback, so the
        // parent's list is not updated by that path.
        about.CloseWindow(DEWindowCloseAnimation.None, skipWindowCallback: true); // as the mall's rooms close their Storyteller windows
        EngineLoop.RunFrames(2);

        // Running the call on a pool thread with a timeout turns a hang into a failed assertion
        // instead of a test run that never finishes.
        Assert.True(Task.Run(note.ClearDependantWindows).Wait(TimeSpan.FromSeconds(10)), "ClearDependantWindows never returned");
        Assert.Empty(note.GetDependantWindows());
    }

    [Fact]
    public void ClosingWithACustomAnimationSendsOneWindowClose()
    {
        BootWith();
        var note = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        // The recorder collects every DEWindowEvent sent through the observer while the test runs
        // and is disposed at the end of the method by the using declaration.
        using var events = new DataKit.Recorder<DEWindowEvent>(DEWindowObserver.Instance);

        note.OnClosePressWithCustomAnimation(DEWindowCloseAnimation.CenterAnimation);
        // Exactly one WindowClose event may be sent for a close with a custom animation.
        Assert.Single(events.Received, e => e.WindowEventType == DEWindowEventType.WindowClose);
        Assert.True(EngineLoop.RunUntil(() => !note, 60));
    }

    [Fact]
    public void MinimizingSendsTheWindowToItsTabAndClickingTheTabRestoresIt()
    {
        BootWith();
        var back = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var front = Spawn(new WindowRecipe(DESoftwareType.NotePage));
        // front is the focused window, so clicking its tab minimizes it rather than focusing it.
        var tab = Tabs().Single(t => t.WindowController == front);

        tab.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(front.IsMinimized, 60));
        Assert.Same(back, DEWindowManager.Instance.GetCurrentFocusedWindow());
        // A minimized window leaves the manager's window list but stays in the taskbar's list of
        // open windows, so its tab remains clickable.
        Assert.DoesNotContain(front, DEWindowManager.Instance.GetAllWindows());
        Assert.Contains(front, Taskbar().GetAllOpenWindows());

        // A second click on the same tab restores the window and gives it back the focus and the
        // tab highlight.
        tab.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetCurrentFocusedWindow() == front, 60));
        Assert.False(front.IsMinimized());
        Assert.True(tab.transform.Find("focusHighlight").gameObject.activeSelf);
    }

    [Fact]
    public void ClickingTheClockOpensTheTimeSettingsOnceAndFocusesThemAfter()
    {
        BootWith();
        var taskbar = Taskbar();
        var clock = taskbar.transform.Find("clockButton").GetComponent<Button>();

        clock.onClick.Invoke();
        // Frames are run because the click does not return the window, so the test waits and then
        // looks it up through the manager.
        EngineLoop.RunFrames(3);
        var settings = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.TimeSettings));
        Assert.Same(settings.GetComponent<TimeSettingsController>(), taskbar.GetTimeSettingsInstance());
        // The year label is compared with the save data's current date, not the system clock.
        Assert.Equal(SaveDataManager.Instance.GetCurrentDateTime().Year.ToString(), settings.GetComponent<TimeSettingsController>().yearLabel.text);

        // Another window is spawned so the settings lose the focus, and the second clock click
        // must then refocus them rather than spawn a second instance.
        Spawn(new WindowRecipe(DESoftwareType.NotePage));
        clock.onClick.Invoke();
        EngineLoop.RunFrames(3);
        Assert.Same(settings, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.TimeSettings));
    }

    // ---- windows opened where the game opens them, on the host's desktop ----

    private const string Note = "{\"filename\":\"notes\",\"type\":\".npg\",\"author\":\"Halibut\",\"createdDate\":\"01/06/1998\",\"parentDirectoryID\":\"desktop\",\"data\":{\"text\":\"buy milk\"}}";
    /// <summary>
    /// A desktop file whose type maps to the waste bin software, with empty data.
    /// </summary>
    private const string Bin = "{\"filename\":\"WasteBin\",\"type\":\".waste\",\"author\":\"Halibut\",\"parentDirectoryID\":\"desktop\",\"data\":{}}";

    /// <summary>Boots Halibut's desktop (the host's scene and window prefabs) over a save folder holding the given desktop files and an empty waste bin.</summary>
    private static DesktopBootstrapper BootWith(params string[] files)
    {
        // The setup delegate writes the save files before the scene boots, so the desktop reads
        // them on startup.
        Parts.BootDesktop(DEScene.HalibutDesktop, () =>
        {
            var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, nameof(DEUser.Halibut));
            Directory.CreateDirectory(folder);
            // The file strings are joined with commas into the fileList array; BootWith(Note, Bin)
            // yields a list of two files, and no arguments yields an empty list.
            File.WriteAllText(Path.Combine(folder, FileSysConstants.DesktopDirectory + ".json"),
                $"{{\"id\":\"desktop\",\"parentDirectoryID\":\"root\",\"fileList\":[{string.Join(",", files)}]}}");
            // The waste bin directory is always rewritten empty, so one test's deletions do not
            // carry into the next.
            File.WriteAllText(Path.Combine(folder, FileSysConstants.WasteBinDirectory + ".json"), "{\"id\":\"wastebin\",\"parentDirectoryID\":\"root\",\"fileList\":[]}");
        });
        return Object.FindObjectOfType<DesktopBootstrapper>();
    }

    internal static WindowController Spawn(WindowRecipe recipe)
    {
        // Result waits until the spawn task leaves Pending before the window is used.
        var window = Result(WindowSpawnerController.SpawnWindow(recipe));
        window.FinalizeFirstTimeSpawning(); // as a software does once its content is loaded
        return window;
    }

    private static TaskbarController Taskbar() => Object.FindObjectOfType<TaskbarController>();

    internal static List<TabController> Tabs() => Taskbar().transform.Find("tabContainer").GetComponentsInChildren<TabController>().ToList();

    private static T Result<T>(UniTask<T> task)
    {
        // GetResult then returns the value, or rethrows if the task failed or was cancelled.
        Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));
        return task.GetAwaiter().GetResult();
    }

    private static WindowController OpenFile(string filepath)
    {
        var file = Result(FileIO.ReadFileFromFilePath(filepath));
        // The software type comes from the file's type and the recipe carries the file path, so
        // the window is opened as a double click on the file would open it.
        var opening = file.data.OpenFileAction(new WindowRecipe(file.type.GetSoftwareType(), filepath));
        Assert.True(EngineLoop.RunUntil(() => opening.IsCompleted, 60));
        // Extra frames after completion let the opened window finish setting itself up before the
        // caller reads it.
        EngineLoop.RunFrames(2);
        return opening.Result;
    }

    private static WindowController Shown(DESoftwareType softwareType)
    {
        // A window counts as shown once its CanvasGroup is interactable; the extra frames let it
        // settle, and the single-window assertion then rejects duplicates.
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetAllWindowsOfSoftware(softwareType).Any(w => w.GetComponent<CanvasGroup>().interactable), 120));
        EngineLoop.RunFrames(5);
        return Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(softwareType));
    }

    private static T Field<T>(object obj, string field) => Parts.Get<T>(obj, field);

    /// <summary>
    /// Reads the desktop directory back and keeps only the filenames, so tests can check which
    /// files were saved or restored.
    /// </summary>
    private static string[] DesktopFiles() => Result(FileIO.ReadDirectoryFromIDAsync(FileSysConstants.DesktopDirectory)).fileList.Select(f => f.filename).ToArray();

    [Fact]
    public void PropertiesChosenFromAFilesContextMenuShowTheFileAndTheirButtonClosesThem()
    {
        var icon = Assert.Single(BootWith(Note).SelectableFiles);
        // Adding the icon to the input controller's selection is what the context menu's
        // properties action acts on.
        InputController.Instance.GetSelectedFiles().Add(icon);

        GameObject.Find("ContextMenu").GetComponent<ContextMenuController>().DidClickOnProperties();

        var window = Shown(DESoftwareType.Properties);
        var properties = window.GetComponent<PropertiesController>();
        // Display name and author both come from the booted note's JSON, which proves the
        // Properties window shows the selected file.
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
        // Typing the name directly into the dialog's field stands in for typing, and the save
        // button reads it from there.
        Field<TMP_InputField>(dialog, "fileNameInputField").text = "copy";
        Field<Button>(dialog, "saveButton").onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => DesktopFiles().Contains("copy"), 120));
        // The copy is read back from disk and must hold the same text as the original note.
        Assert.Equal("buy milk", ((DENotepage)Result(FileIO.ReadFileFromFilePath("desktop/copy.npg")).data).text);
    }

    [Fact]
    public void WasteBinRestoresTheDeletedFileItIsGivenToItsFolder()
    {
        BootWith(Note, Bin);
        // Deleting through the file's own action moves it off the desktop and into the waste bin
        // directory.
        Parts.Run(Result(FileIO.ReadFileFromFilePath("desktop/notes.npg")).data.DeleteAction());
        Assert.DoesNotContain("notes", DesktopFiles());
        var wasteBin = OpenFile("desktop/WasteBin.waste").GetComponent<WasteBinController>();
        // SelectableFiles may be null until the waste bin has loaded, hence the null-conditional
        // check.
        Assert.True(EngineLoop.RunUntil(() => wasteBin.SelectableFiles?.Count == 1, 120));

        // Restore acts on the file chosen through the select callback, so the selection is made
        // first.
        wasteBin.FileSelectCallback(wasteBin.SelectableFiles[0].GetSelectableFileDEFile());
        wasteBin.DidPressRestore();

        Assert.True(EngineLoop.RunUntil(() => DesktopFiles().Contains("notes"), 120));
        // A restore both puts the file back in its folder and removes it from the waste bin,
        // leaving it empty.
        Assert.Empty(Result(FileIO.ReadDirectoryFromIDAsync(FileSysConstants.WasteBinDirectory)).fileList);
    }

    [Fact]
    public void SettingsShowTheAreaOfTheChosenTabAndApplyClosesThem()
    {
        BootWith();
        var window = Spawn(new WindowRecipe(DESoftwareType.Settings, "soft_Settings", WindowSpawningType.Centered));
        var settings = window.GetComponent<SettingsController>();
        // The default state activates only the first area of the three.
        settings.ConfigureDefaultState();
        EngineLoop.RunFrames(5);
        var areas = Field<List<GameObject>>(settings, "areaGroup");
        Assert.Equal(new[] { true, false, false }, areas.Select(a => a.activeSelf));

        // Tab index 2 is zero-based, so the third area becomes the only active one, giving the
        // pattern false, false, true.
        Parts.Run(settings.SetSettingsTabs(2));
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
        // The About window picks its icon from the software it was opened from, here the NotePage
        // one.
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
        // The dev command spawns the countdown window, which starts at ten minutes and does not
        // run until started.
        var timer = Shown(DESoftwareType.CountDownTimer);
        var label = Field<TMP_Text>(timer.GetComponent<CountdownController>(), "timerLabel");
        Assert.Equal("10:00", label.text);

        // The start event goes through the OS observer, the same path any other sender of the
        // event would use.
        DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.StartCountDown));
        EngineLoop.RunFrames(70);
        Assert.Equal("09:58", label.text);
        // After the pause command the label must not move over the same span of frames, and after
        // the resume command it moves on one more step to 09:57.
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
        // The music volume and mute settings are captured first so the finally block can put them
        // back for later tests.
        var volume = Settings.DESettingsProvider.MUSIC_VOLUME.GetValue();
        var muted = Settings.DESettingsProvider.MUSIC_MUTED.GetValue();
        try
        {
            BootWith();
            var mixer = Spawn(new WindowRecipe(DESoftwareType.VolumeMixer));
            Assert.True(EngineLoop.RunUntil(() => mixer.GetComponentsInChildren<VolumeMixerElementController>().Length == 3, 60));
            var music = mixer.GetComponentsInChildren<VolumeMixerElementController>().Single(e => e.AudioChannel == AudioChannel.Music);

            Field<Slider>(music, "slider").value = 0.3f;
            // Moving the slider changes the audio channel's volume right away.
            Assert.Equal(0.3f, AudioController.Instance.GetAudioChannelVolume(AudioChannel.Music));
            EngineLoop.RunFrames(30);
            // Overwriting the in-memory value and then loading from storage proves that 0.3 was
            // saved; the earlier frames give the save time to complete.
            Settings.DESettingsProvider.MUSIC_VOLUME.ApplyValue(0.9f);
            Parts.Run(Settings.DESettingsProvider.MUSIC_VOLUME.Load());
            Assert.Equal(0.3f, Settings.DESettingsProvider.MUSIC_VOLUME.GetValue());

            Field<Button>(music, "muteButton").onClick.Invoke();
            Assert.True(DesktopExplorerUtils.IsChannelMuted(AudioChannel.Music));
        }
        finally
        {
            Settings.DESettingsProvider.MUSIC_VOLUME.ApplyValue(volume);
            // The mute value is written back without waiting for the returned task.
            Settings.DESettingsProvider.MUSIC_MUTED.SetNewValue(muted).Forget();
        }
    }

    [Fact]
    public void MusicPlayerPausesThePlayingTrackAndPlaysItAgain()
    {
        BootWith();
        // The event ids are filled in on the FMOD events instance before any track is played.
        Parts.GiveEventIds(FMODEvents.Instance);
        // A track is started through the music manager so the player has something to pause and
        // resume.
        Front.InFrame(() => OS.MusicManagement.MusicManager.Instance.PlaySoftwareMusicTrack(DESoftwareType.Storyteller, DETrackId.TitleScreenBootup, "title"));
        EngineLoop.RunFrames(5);
        var player = Spawn(new WindowRecipe(DESoftwareType.MusicPlayer)).GetComponent<Program.MusicPlayer.MusicPlayerController>();
        EngineLoop.RunFrames(5);

        player.PauseMusic();
        Assert.True(EngineLoop.RunUntil(() => OS.MusicManagement.MusicManager.Instance.GetState() == OS.MusicManagement.MusicPlayerState.Paused, 300));
        player.PlayMusic();
        Assert.True(EngineLoop.RunUntil(() => OS.MusicManagement.MusicManager.Instance.GetState() == OS.MusicManagement.MusicPlayerState.Playing, 300));
        // Pausing and resuming keeps the same track rather than switching to another.
        Assert.Equal(DETrackId.TitleScreenBootup, OS.MusicManagement.MusicManager.Instance.GetPlayingTrackId());
    }

    [Fact]
    public void AboutEclipseActionDimsTheScreenAndItsEndFadesTheFilterAway()
    {
        var desktop = BootWith();
        // Execute's result is converted to a UniTask bound to the desktop bootstrapper and run
        // until it finishes.
        Parts.Run(new DEAboutEclipseAction { eclipseActionType = DEAboutEclipseAction.EclipseActionType.Start }.Execute().ToUniTask(desktop));
        var filter = GameObject.Find("EclipseFilter(Clone)");
        var image = Field<Image>(filter.GetComponent<AboutEclipseController>(), "image");
        // The filter's alpha settles at 70/255, about 0.2745, checked within 0.001 because it is
        // compared as a float.
        Assert.True(EngineLoop.RunUntil(() => Math.Abs(image.color.a - 70f / 255f) < 0.001f, 120));

        Parts.Run(new DEAboutEclipseAction { eclipseActionType = DEAboutEclipseAction.EclipseActionType.End }.Execute().ToUniTask(desktop));
        // The End action fades the filter and then destroys its object, which the destroyed-object
        // check detects.
        Assert.True(EngineLoop.RunUntil(() => !filter, 120));
    }
}
