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
using StartMenu;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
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
    private const string HiddenDiary = "{\"filename\":\"diary\",\"type\":\".npg\",\"parentDirectoryID\":\"desktop\",\"isHidden\":true," +
                                       "\"data\":{\"text\":\"dear diary\"}}";

    [Fact]
    public void TheDesktopRendersAnIconForEachVisibleFileOfItsDirectory()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        WriteDirectory(FileSysConstants.DesktopDirectory, Todo + "," + HiddenDiary);
        var desktop = BuildDesktop();

        var icon = Assert.Single(desktop.SelectableFiles);
        Assert.Equal("todo", icon.GetSelectableFileDEFile().filename);
        Assert.Equal("todo.npg", icon.transform.Find("Title").GetComponent<TMP_Text>().text);
        Assert.Equal("npg-explorer", icon.transform.Find("Icon").GetComponent<Image>().sprite.name);
        Assert.Same(GameObject.Find("IconLayout").transform, icon.transform.parent);
    }

    [Fact]
    public void ClickingAnIconSelectsItAndDoubleClickingOpensIt()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        WriteDirectory(FileSysConstants.DesktopDirectory, Todo);
        var icon = Assert.Single(BuildDesktop().SelectableFiles);
        var click = InputController.Instance.PlayerControls.Gameplay.Click;
        PointAt(icon);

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
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        WriteDirectory(FileSysConstants.DesktopDirectory, Todo);
        var desktop = BuildDesktop();
        var icon = Assert.Single(desktop.SelectableFiles);
        PointAt(icon);

        InputController.Instance.PlayerControls.Gameplay.RightClick.Press();
        EngineLoop.RunFrames(2);
        Assert.True(icon.GetSelectedState());
        var menu = GameObject.Find("ContextMenu");
        var rows = menu.GetComponentsInChildren<ListMenuRowController>();
        Assert.Equal(new[] { "Rename", "Delete" }, rows.Select(row => row.transform.Find("title").GetComponent<TMP_Text>().text));

        rows[1].OnClick();
        Assert.True(EngineLoop.RunUntil(() => desktop.SelectableFiles.Count == 0, 60));
        Assert.False(menu.activeSelf);
        var wasteBin = JObject.Parse(File.ReadAllText(DirectoryPath(FileSysConstants.WasteBinDirectory)));
        Assert.Equal("todo", (string)Assert.Single(wasteBin["fileList"]!)["filename"]);
        Assert.Empty(JObject.Parse(File.ReadAllText(DirectoryPath(FileSysConstants.DesktopDirectory)))["fileList"]!);
    }

    [Fact]
    public void RenamingAnIconFromItsContextMenuAsksForTheNameAndRenamesTheFile()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        WriteDirectory(FileSysConstants.DesktopDirectory, Todo);
        var desktop = BuildDesktop();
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

        Assert.True(EngineLoop.RunUntil(() => desktop.SelectableFiles.FirstOrDefault() is { } icon
                                              && icon.GetSelectableFileDEFile().filename == "groceries", 60));
        var saved = (JObject)Assert.Single(JObject.Parse(File.ReadAllText(DirectoryPath(FileSysConstants.DesktopDirectory)))["fileList"]!);
        Assert.Equal("groceries", (string)saved["filename"]);
        Assert.Equal("buy milk", (string)saved["data"]!["text"]);
        Assert.True(EngineLoop.RunUntil(() => !dialog, 60));
    }

    [Fact]
    public void AStartMenuProgramRowOpensItsSoftwareInItsDefaultState()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(() => new() { [DESoftwareType.NotePage] = Desk.Notepage() }, canvas =>
        {
            var row = Desk.Child(canvas, "NotepageRow").AddComponent<Button>();
            Desk.NewObject<StartMenuController>("StartMenu", c =>
            {
                Desk.Wire(c);
                Set(c, "programsDrawerController", Desk.Wire(Desk.Child(c.gameObject, "Programs").AddComponent<StartMenuRowController>()));
                Set(c, "defaultProgramRows", new List<(Button, DESoftwareType)> { (row, DESoftwareType.NotePage) });
            }, canvas.transform);
        });
        EngineLoop.RunFrames(2);

        GameObject.Find("NotepageRow").GetComponent<Button>().onClick.Invoke();
        var window = LoadedWindow();
        Assert.Equal(DESoftwareType.NotePage, window.softwareType);
        Assert.Equal("soft_Notepage", window.Filepath);
        Assert.Same(window.GetComponent<NoteReaderController>(), window.softwareController);
        Assert.Single(Desk.Tabs());
    }

    [Fact]
    public void AConfirmNotificationAsksInATwoButtonDialogAndRunsTheChosenAction()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        var shutdown = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        Desk.Build(() => new() { [DESoftwareType.TwoButtonDialog] = Desk.Window("TwoButtonDialog", DESoftwareType.TwoButtonDialog, window =>
        {
            var dialog = Desk.Wire(window.AddComponent<TwoButtonDialogController>());
            foreach (var button in new[] { "dismissButton", "confirmButton" })
            {
                var buttonObject = Desk.Child(window, button);
                buttonObject.AddComponent<Button>();
                Set(dialog, button, buttonObject.AddComponent<DEButtonController>());
            }
        }) }, canvas =>
        {
            Desk.Child(canvas, "SystemNotificationLayout").tag = "SystemNotificationLayout";
            Desk.NewObject<NotificationController>("NotificationController", c => Set(c, "shutdownSprite", shutdown));
        });
        var answers = new List<string>();

        DENotificationEvent.Sender.SendConfirmAction("ShutdownAlertTitle", "ShutdownAlertBody", AlertSprite.Shutdown,
            () => answers.Add("yes"), () => answers.Add("no"));
        Assert.True(EngineLoop.RunUntil(() => DEWindowManager.Instance.GetCurrentFocusedWindow(), 60));
        var window = DEWindowManager.Instance.GetCurrentFocusedWindow();
        Assert.Equal(DESoftwareType.TwoButtonDialog, window.softwareType);
        Assert.Same(shutdown, window.transform.Find("icon").GetComponent<Image>().sprite);
        Assert.Empty(answers);

        window.GetComponent<TwoButtonDialogController>().Decline();
        Assert.True(EngineLoop.RunUntil(() => !window, 60));
        Assert.Equal(new[] { "no" }, answers);
        Assert.Empty(Desk.Tabs());
    }

    [Fact]
    public void ASingleInstanceWarningIsShownOnceUntilItIsDismissed()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(() => new() { [DESoftwareType.WarningDialogSingleton] = Desk.Window("WarningDialogSingleton", DESoftwareType.WarningDialog,
            window => Desk.Wire(window.AddComponent<WarningDialogController>())) }, canvas =>
        {
            Desk.Child(canvas, "SystemNotificationLayout").tag = "SystemNotificationLayout";
            Desk.NewObject<NotificationController>("NotificationController");
        });
        List<WindowController> Warnings() => DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.WarningDialog);

        DENotificationEvent.Sender.SendWarning("DiskFullTitle", "DiskFullBody", isSingleInstance: true);
        EngineLoop.RunFrames(3);
        var warning = Assert.Single(Warnings());
        DENotificationEvent.Sender.SendWarning("DiskFullTitle", "DiskFullBody", isSingleInstance: true);
        EngineLoop.RunFrames(3);
        Assert.Same(warning, Assert.Single(Warnings()));

        warning.GetComponent<WarningDialogController>().Dismiss();
        Assert.True(EngineLoop.RunUntil(() => !warning, 60));
        DENotificationEvent.Sender.SendWarning("DiskFullTitle", "DiskFullBody", isSingleInstance: true);
        EngineLoop.RunFrames(3);
        Assert.NotSame(warning, Assert.Single(Warnings()));
    }

    [Fact]
    public void SettingAThemeRepaintsTheOpenWindowsAndIsKeptAsTheCurrentTheme()
    {
        EngineLoop.Reset();
        Desk.FreshDataFolder();
        Desk.Build(() => new() { [DESoftwareType.NotePage] = Desk.Window("Notepage", DESoftwareType.NotePage) });
        var window = Desk.Spawn(new WindowRecipe(DESoftwareType.NotePage));
        var background = window.transform.Find("Background").GetComponent<Image>();
        var sea = DEThemeManager.Instance.GetThemeById(DEThemeId.Sea);
        Assert.NotEqual(sea.DefaultBg, background.color);
        try
        {
            Desk.Run(DEThemeManager.Instance.SetTheme(DEThemeId.Sea));

            Assert.Equal(sea.DefaultBg, background.color);
            Assert.Same(sea, DEThemeManager.Instance.GetTheme());
        }
        finally
        {
            Desk.Run(DEThemeManager.Instance.SetTheme(DEThemeId.Halibut));
        }
    }

    // The focused window once its software has loaded its content (FinalizeFirstTimeSpawning made it interactable).
    private static WindowController LoadedWindow()
    {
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
        Directory.CreateDirectory(Path.GetDirectoryName(DirectoryPath(id))!);
        File.WriteAllText(DirectoryPath(id), $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"root\",\"fileList\":[{files}]}}");
    }

    /// <summary>The desktop (its file renderer, icon pool, icon layout and bootstrapper) over the desktop scene, loaded with its icons.</summary>
    private static DesktopBootstrapper BuildDesktop()
    {
        WriteDirectory(FileSysConstants.WasteBinDirectory, "");
        DesktopBootstrapper desktop = null;
        Desk.Build(() => new() { [DESoftwareType.NotePage] = Desk.Notepage(), [DESoftwareType.InputDialog] = Desk.InputDialog() }, canvas =>
        {
            canvas.AddComponent<GraphicRaycaster>();
            var cursor = Desk.Child(canvas, "VirtualCursor");
            cursor.tag = "VirtualCursor";
            ((RectTransform)cursor.transform).anchorMin = ((RectTransform)cursor.transform).anchorMax = new Vector2(0, 1);
            ContextMenu(canvas.transform.Find("ContextMenu").GetComponent<ContextMenuController>());

            var fileRenderer = Desk.Child(canvas, "FileRenderer");
            fileRenderer.tag = "FileRenderer";
            fileRenderer.AddComponent<FileRenderer>();
            var iconLayout = Desk.Child(canvas, "IconLayout");
            Desk.NewObject<SelectableIconPool>("SelectableIconPool", c =>
            {
                Set(c, "iconPoolSize", 3);
                Set(c, "iconPrefab", IconPrefab("SelectableIcon"));
                Set(c, "iconDialogPrefab", IconPrefab("DialogIcon"));
            });
            Desk.NewObject<FileFactory>("FileFactory", c =>
            {
                var icons = ScriptableObject.CreateInstance<IconSO>();
                icons.ExplorerIconSpriteRef = BlankSprite("npg-explorer");
                icons.DialogIconSpriteRef = BlankSprite("npg-dialog");
                Set(c, "notepageSO", icons);
            });
            // Its Instance gives the wallpaper the icon titles follow; its own Start (screen and post-processing settings) is not run.
            Desk.NewObject<ControlPanelController>("ControlPanelController").enabled = false;
            desktop = Desk.NewObject<DesktopBootstrapper>("DesktopBootstrapper", c =>
            {
                Set(c, "desktopID", FileSysConstants.DesktopDirectory);
                Set(c, "iconLayout", iconLayout);
                Set(c, "ForceUnlockAdminActions", ScriptableObject.CreateInstance<ActionContainer>());
            }, canvas.transform);
        });
        Assert.True(EngineLoop.RunUntil(() => desktop.SelectableFiles != null, 60), "the desktop did not load");
        EngineLoop.RunFrames(2);
        return desktop;
    }

    // The context menu with its Rename and Delete rows, as the scene wires them.
    private static void ContextMenu(ContextMenuController contextMenu)
    {
        SubmenuAction Row(string id, UnityAction click)
        {
            var action = new UnityEvent();
            action.AddListener(click);
            return new SubmenuAction { title = id, action = action, submenuActionID = id };
        }

        Set(contextMenu, "submenu", new List<SubmenuAction> { Row("Rename", contextMenu.DidClickOnRename), Row("Delete", contextMenu.DidClickOnDelete) });
        var row = EngineLoop.MarkAsPrefab(new GameObject("ListMenuRow"));
        row.AddComponent<LayoutElement>();
        Desk.Wire(row.AddComponent<ListMenuRowController>());
        var list = contextMenu.gameObject.AddComponent<ListMenuController>();
        Set(list, "listMenuButtonGameObject", row);
        Desk.Wire(list);
    }

    // A desktop icon: the SelectableFile on the icon's hit area (layer File) with its image, title, selection and "recently added" parts.
    private static GameObject IconPrefab(string name)
    {
        var icon = EngineLoop.MarkAsPrefab(new GameObject(name));
        icon.layer = LayerMask.NameToLayer("File");
        ((RectTransform)icon.transform).sizeDelta = new Vector2(80, 80);
        icon.AddComponent<Image>();
        var file = icon.AddComponent<SelectableFile>();
        T Part<T>(string partName) where T : Graphic
        {
            var part = Desk.Child(icon, partName).AddComponent<T>();
            part.raycastTarget = false;
            return part;
        }
        Set(file, "iconImage", Part<Image>("Icon"));
        Set(file, "iconTitle", Part<TextMeshProUGUI>("Title"));
        Set(file, "selectionImage", Part<Image>("Selection"));
        Set(file, "recentlyAddedIcon", Part<Image>("RecentlyAdded"));
        return icon;
    }

    private static UnityEngine.AddressableAssets.AssetReferenceT<Sprite> BlankSprite(string key)
    {
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = key;
        UnityEngine.AddressableAssets.Addressables.Register(key, sprite);
        return new UnityEngine.AddressableAssets.AssetReferenceT<Sprite>(key);
    }

    // Moves the mouse over the icon (the screen is the overlay canvas: screen points are world points) for the virtual cursor to follow.
    private static void PointAt(Component target)
    {
        UnityEngine.InputSystem.Mouse.current.position.Set(target.transform.position);
        EngineLoop.Step();
    }
}
