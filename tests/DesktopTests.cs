/*
 * Boots Halibut's desktop scene and drives it as a player would, through clicks, right-clicks, the
 * context menu, the start menu, notification dialogs and theme changes. Each test checks both the
 * on-screen objects and the directory JSON written to the data folder. BuildDesktop writes the
 * desktop and waste bin directories during the boot and waits for the icons. PointAt moves the
 * mouse onto an icon, and LoadedWindow waits for the focused window to become interactable. The
 * on-disk checks read the same per-user paths that DirectoryPath builds.
 */
using DEInput;
using Desktop;
using Event;
using Files;
using Models;
using Newtonsoft.Json.Linq;
using OS;
using OS.Themes;
using Program;
using Program.FileExplorer;
using Program.Notepage;
using Progress;
using SODefinitions;
using SODefinitions.Puzzle;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;
using Windows.Notifications;
using Xunit;
using static Host.BootScene;

namespace Tests;

// The desktop shell: its icons, their interaction through the mouse and the context menu, the start menu, notifications and themes.
public class DesktopTests
{
    private const string Todo = "{\"filename\":\"todo\",\"type\":\".npg\",\"parentDirectoryID\":\"desktop\",\"author\":\"Halibut\"," +
                                "\"playerCreatedAndSaved\":true,\"data\":{\"text\":\"buy milk\"}}";
    /// <summary>
    /// Flagged isHidden, so the desktop is expected to draw no icon for it.
    /// </summary>
    private const string HiddenDiary = "{\"filename\":\"diary\",\"type\":\".npg\",\"parentDirectoryID\":\"desktop\",\"isHidden\":true," +
                                       "\"data\":{\"text\":\"dear diary\"}}";

    [Fact]
    public void TheDesktopRendersAnIconForEachVisibleFileOfItsDirectory()
    {
        var desktop = BuildDesktop(Todo + "," + HiddenDiary);

        var icon = Assert.Single(desktop.SelectableFiles);
        Assert.Equal("todo", icon.GetSelectableFileDEFile().filename);
        Assert.Equal("todo.npg", icon.transform.Find("Title").GetComponent<TMP_Text>().text);
        Assert.Equal("IconSO.explorerIconSpriteRef", icon.transform.Find("Icon").GetComponent<Image>().sprite.name);
        Assert.Same(GameObject.Find("IconLayout").transform, icon.transform.parent);
    }

    [Fact]
    public void ClickingAnIconSelectsItAndDoubleClickingOpensIt()
    {
        var icon = Assert.Single(BuildDesktop(Todo).SelectableFiles);
        var click = InputController.Instance.PlayerControls.Gameplay.Click;
        PointAt(icon);

        // One click, followed by a step, selects the icon and opens nothing. A second click right
        // after it opens the note, and opening also clears the selection.
        click.Press();
        click.Release();
        EngineLoop.Step();
        Assert.True(icon.GetSelectedState());
        Assert.True(icon.transform.Find("Selection").GetComponent<Image>().enabled);
        Assert.Empty(DEWindowManager.Instance.GetAllWindows());

        click.Press();
        click.Release();
        var window = LoadedWindow();
        Assert.Equal("desktop/todo.npg", window.Filepath);
        Assert.Equal("buy milk", window.transform.Find("textField").GetComponent<TMP_InputField>().text);
        Assert.False(icon.GetSelectedState());
    }

    [Fact]
    public void RightClickingAnIconSelectsItAndItsContextMenuDeletesItToTheWasteBin()
    {
        var desktop = BuildDesktop(Todo);
        var icon = Assert.Single(desktop.SelectableFiles);
        PointAt(icon);

        InputController.Instance.PlayerControls.Gameplay.RightClick.Press();
        EngineLoop.RunFrames(2);
        Assert.True(icon.GetSelectedState());
        var menu = GameObject.Find("ContextMenu");
        var rows = menu.GetComponentsInChildren<ListMenuRowController>();
        // The menu rows are expected in this order, so rows[2] below is Delete, and the first row
        // used by the rename test is Rename.
        Assert.Equal(new[] { "Rename", "Duplicate", "Delete", "Properties", "Compress" }, rows.Select(row => row.transform.Find("title").GetComponent<TMP_Text>().text));

        rows[2].OnClick();
        Assert.True(EngineLoop.RunUntil(() => desktop.SelectableFiles.Count == 0, 60));
        Assert.False(menu.activeSelf);
        var wasteBin = JObject.Parse(File.ReadAllText(DirectoryPath(FileSysConstants.WasteBinDirectory)));
        Assert.Equal("todo", (string)Assert.Single(wasteBin["fileList"]!)["filename"]);
        Assert.Empty(JObject.Parse(File.ReadAllText(DirectoryPath(FileSysConstants.DesktopDirectory)))["fileList"]!);
    }

    [Fact]
    public void RenamingAnIconFromItsContextMenuAsksForTheNameAndRenamesTheFile()
    {
        var desktop = BuildDesktop(Todo);
        PointAt(desktop.SelectableFiles[0]);
        InputController.Instance.PlayerControls.Gameplay.RightClick.Press();
        EngineLoop.RunFrames(2);

        GameObject.Find("ContextMenu").GetComponentsInChildren<ListMenuRowController>()[0].OnClick();
        var dialog = LoadedWindow();
        var input = dialog.transform.Find("inputField").GetComponent<TMP_InputField>();
        Assert.Equal(DESoftwareType.InputDialog, dialog.softwareType);
        Assert.Equal("todo", input.text);
        input.text = "groceries";
        dialog.transform.Find("confirmButton").GetComponent<Button>().onClick.Invoke();

        // The first icon is looked up afresh on every frame, so the wait passes for whichever icon
        // object shows the new name.
        Assert.True(EngineLoop.RunUntil(() => desktop.SelectableFiles.FirstOrDefault() is { } icon
                                              && icon.GetSelectableFileDEFile().filename == "groceries", 60));
        var saved = (JObject)Assert.Single(JObject.Parse(File.ReadAllText(DirectoryPath(FileSysConstants.DesktopDirectory)))["fileList"]!);
        Assert.Equal("groceries", (string)saved["filename"]);
        Assert.Equal("buy milk", (string)saved["data"]!["text"]);
        // `!dialog` uses Unity's null check, which is true once the dialog's object has been
        // destroyed.
        Assert.True(EngineLoop.RunUntil(() => !dialog, 60));
    }

    [Fact]
    public void AStartMenuProgramRowOpensItsSoftwareInItsDefaultState()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);

        GameObject.Find("Taskbar").transform.Find("startButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        GameObject.Find("StartMenu").transform.Find("programsDrawer/NotePage").GetComponent<Button>().onClick.Invoke();
        var window = LoadedWindow();
        Assert.Equal(DESoftwareType.NotePage, window.softwareType);
        // A program opened from the start menu has no file behind it: its path is soft_Notepage,
        // and it adds exactly one taskbar tab.
        Assert.Equal("soft_Notepage", window.Filepath);
        Assert.Same(window.GetComponent<NoteReaderController>(), window.softwareController);
        Assert.Single(WindowTests.Tabs());
    }

    [Fact]
    public void AConfirmNotificationAsksInATwoButtonDialogAndRunsTheChosenAction()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);
        var answers = new List<string>();

        // The last two arguments are the accept action and the decline action. Only the decline
        // one may run, and it records "no".
        DENotificationEvent.Sender.SendConfirmAction("ShutdownAlertTitle", "ShutdownAlertBody", AlertSprite.Shutdown,
            () => answers.Add("yes"), () => answers.Add("no"));
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetCurrentFocusedWindow(), 60));
        var window = DEWindowManager.Instance.GetCurrentFocusedWindow();
        Assert.Equal(DESoftwareType.TwoButtonDialog, window.softwareType);
        Assert.Equal("shutdown", window.transform.Find("icon").GetComponent<Image>().sprite.name);
        Assert.Empty(answers);

        // Declining runs the decline action once and closes the window, and no taskbar tab remains
        // afterwards.
        window.GetComponent<TwoButtonDialogController>().Decline();
        Assert.True(EngineLoop.RunUntil(() => !window, 60));
        Assert.Equal(new[] { "no" }, answers);
        Assert.Empty(WindowTests.Tabs());
    }

    [Fact]
    public void ASingleInstanceWarningIsShownOnceUntilItIsDismissed()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);
        List<WindowController> Warnings() => DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.WarningDialog);

        DENotificationEvent.Sender.SendWarning("DiskFullTitle", "DiskFullBody", isSingleInstance: true);
        EngineLoop.RunFrames(3);
        var warning = Assert.Single(Warnings());
        // A second single-instance warning sent while the first is open adds no window, so the
        // same controller is still the only one.
        DENotificationEvent.Sender.SendWarning("DiskFullTitle", "DiskFullBody", isSingleInstance: true);
        EngineLoop.RunFrames(3);
        Assert.Same(warning, Assert.Single(Warnings()));

        warning.GetComponent<WarningDialogController>().Dismiss();
        Assert.True(EngineLoop.RunUntil(() => !warning, 60));
        // Once the first warning has been dismissed and destroyed, the same warning may open
        // again, as a new window.
        DENotificationEvent.Sender.SendWarning("DiskFullTitle", "DiskFullBody", isSingleInstance: true);
        EngineLoop.RunFrames(3);
        Assert.NotSame(warning, Assert.Single(Warnings()));
    }

    [Fact]
    public void SettingAThemeRepaintsTheOpenWindowsAndIsKeptAsTheCurrentTheme()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);
        foreach (var id in Enum.GetValues<DEThemeId>()) // the themes' colours (the host's are blank)
            Set(DEThemeManager.Instance.GetThemeById(id), "defaultBG", new Color(0, 0, (int)id / 16f + 0.1f));
        var window = WindowTests.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var background = window.transform.Find("backgroundImage").GetComponent<Image>();
        var sea = DEThemeManager.Instance.GetThemeById(DEThemeId.Sea);
        Assert.NotEqual(sea.DefaultBg, background.color);
        try
        {
            // Run waits on the task that SetTheme returns, so the repaint has finished before the
            // colour is read.
            Parts.Run(DEThemeManager.Instance.SetTheme(DEThemeId.Sea));

            Assert.Equal(sea.DefaultBg, background.color);
            Assert.Same(sea, DEThemeManager.Instance.GetTheme());
        }
        finally
        {
            // Set back in finally, so a failed check still leaves the Halibut theme current for
            // whatever runs next.
            Parts.Run(DEThemeManager.Instance.SetTheme(DEThemeId.Halibut));
        }
    }

    // The focused window once its software has loaded its content (FinalizeFirstTimeSpawning made it interactable).
    private static WindowController LoadedWindow()
    {
        // Fails with the given message if no focused window becomes interactable within 60 frames.
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetCurrentFocusedWindow() is { } window
                                              && window.GetComponent<CanvasGroup>().interactable, 60), "no window finished opening");
        return DEWindowManager.Instance.GetCurrentFocusedWindow();
    }

    // ---- the desktop scene's parts ----

    private static string DirectoryPath(string id) =>
        Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, nameof(DEUser.Halibut), id + ".json");

    // A directory of Halibut's file system as the game keeps it in the data folder.
    private static void WriteDirectory(string id, string files)
    {
        // The path is the id plus .json in Halibut's folder under the data path, the same file the
        // game reads and writes.
        Directory.CreateDirectory(Path.GetDirectoryName(DirectoryPath(id))!);
        // Every directory written here names root as its parent. The files text is inserted into
        // fileList as it stands, so it must be comma-separated file objects or empty.
        File.WriteAllText(DirectoryPath(id), $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"root\",\"fileList\":[{files}]}}");
    }

    /// <summary>Halibut's desktop as the host builds it over the desktop files given and an empty waste bin, loaded with its icons.</summary>
    private static DesktopBootstrapper BuildDesktop(string files)
    {
        Parts.BootDesktop(DEScene.HalibutDesktop, () =>
        {
            WriteDirectory(FileSysConstants.DesktopDirectory, files);
            WriteDirectory(FileSysConstants.WasteBinDirectory, "");
        });
        var desktop = UnityEngine.Object.FindObjectOfType<DesktopBootstrapper>();
        // Waits for at least one icon, so a call whose files are all hidden, or that passes no
        // files, fails here.
        Assert.True(EngineLoop.RunUntil(() => desktop.SelectableFiles is { Count: > 0 }, 60), "the desktop did not load");
        EngineLoop.RunFrames(2);
        return desktop;
    }

    // Moves the mouse over the icon (the screen is the overlay canvas: screen points are world points) for the virtual cursor to follow.
    private static void PointAt(Component target)
    {
        UnityEngine.InputSystem.Mouse.current.position.Set(target.transform.position);
        EngineLoop.Step();
    }
}
