// The window prefabs Unity would load with the WindowSpawnerController: one for each software type that has a window controller,
// each the plainest working form of its window (a blank object holding WindowController and the program's controller, its
// serialized references filled by SceneParts.Wire), with the sub-prefabs, ScriptableObjects and sprites the controller reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Desktop;
using Febucci.UI;
using Models.NextRooms;
using OS;
using OS.ScreenSaver;
using OS.UI;
using OS.UI.Dropdown;
using Program;
using Program.Chronolog;
using Program.Colorlens;
using Program.FileExplorer;
using Program.Installer;
using Program.Mall;
using Program.Mall.UI;
using Program.Minigames.MineSnifferV2;
using Program.Minigames.SlidingTile;
using Program.Minigames.SlowSpace;
using Program.Minigames.SlowSpace.Projectiles;
using Program.Minigames.SlowSpace.Wave;
using Program.MusicPlayer;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Roomies;
using Program.Notepage;
using Program.Pizarro;
using Program.Playtest;
using Program.RenderTextureSoftware;
using Program.Settings;
using Program.Sketchy;
using Program.StoryTellerPlus;
using Program.TabSoftware;
using Program.Terminal;
using Program.Terminal.InputPrompt;
using Program.Terminal.Tower;
using Program.Tower;
using Program.Tower.Interactables;
using Program.Tower.Navigation;
using Program.Tower.UI;
using Program.WebSurfer;
using Progress.Actions.Tower.CommandActions.RoomNavigation;
using SODefinitions;
using SODefinitions.Puzzle;
using SODefinitions.TerminalSO;
using SODefinitions.Tower;
using Settings;
using StartBIOS;
using Taskbar;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Windows;
using Windows.Notifications;
using static Host.BootScene;
using static Host.SceneParts;

namespace Host
{
    /// <summary>
    /// Prefabs are filled mostly by field names passed as strings, so the compiler does not catch a
    /// renamed or misspelled field.
    /// </summary>
    public static class WindowPrefabs
    {
        /// <summary>Gives the spawner its table of window prefabs and its blocking screen.</summary>
        public static void Fill(WindowSpawnerController spawner)
        {
            // Build makes a new set of prefabs on every call, so a second Fill gives the spawner a
            // table of new objects.
            Set(spawner, "windowPrefabs", Build());
            Set(spawner, "blockingScreenPrefab", BlockingScreen());
        }

        /// <summary>The prefab the scene's spawner opens for a software type (to configure a variant before spawning it).</summary>
        public static GameObject Of(DESoftwareType softwareType) =>
            ((Dictionary<DESoftwareType, GameObject>)typeof(WindowSpawnerController).GetField("windowPrefabs", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(WindowSpawnerController.Instance))[softwareType];

        /// <summary>The prefab's component of the given type, on the prefab or a part of it.</summary>
        public static T Of<T>(DESoftwareType softwareType) where T : Component => Of(softwareType).GetComponentInChildren<T>(true);

        /// <summary>
        /// The index initializer assigns through the indexer, so a type listed twice keeps its last
        /// prefab without an error. A type left out makes Of throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<DESoftwareType, GameObject> Build() => new()
        {
            [DESoftwareType.FileExplorer] = FileExplorer(),
            [DESoftwareType.ImageViewer] = Window<ImageViewerController>(DESoftwareType.ImageViewer, "ImageViewer", c =>
            {
                // The subtitle's background and label sit in its container, which the viewer shows and hides.
                var subtitle = Child(c.gameObject, "subtitleContainer");
                Set(c, "subtitleContainer", subtitle);
                Set(c, "subtitleBackground", Part<Image>(subtitle, "subtitleBackground"));
                Set(c, "subtitleLabel", Part<TextMeshProUGUI>(subtitle, "subtitleLabel"));
            }),
            [DESoftwareType.NotePage] = Notepage(DESoftwareType.NotePage, "Notepage"),
            [DESoftwareType.StorytellerSourceCode] = Notepage(DESoftwareType.StorytellerSourceCode, "StorytellerSourceCode"),
            [DESoftwareType.Sketchy] = Sketchy(),
            [DESoftwareType.DEInstaller] = Window<InstallerController>(DESoftwareType.DEInstaller, "Installer", c =>
            {
                // Every InstallerSO field, public or not, gets its own asset keyed by the field's
                // name, so no two installers share a title key.
                foreach (var f in Fields(c).Where(f => f.FieldType == typeof(InstallerSO)))
                {
                    var installer = ScriptableObject.CreateInstance<InstallerSO>();
                    installer.installerTitleLocKey = f.Name;
                    // Two steps (1 s, then 2 s): the install outlasts the window's first second, as the game's installers do.
                    installer.installersLocKeys = new List<string> { f.Name, f.Name };
                    f.SetValue(c, installer);
                }
                // Ten bars, "Bar0" to "Bar9", each given an Image.
                Set(c, "progressBars", Enumerable.Range(0, 10).Select(i => Child(c.gameObject, "Bar" + i).AddComponent<Image>()).ToList());
            }),
            [DESoftwareType.Chronolog] = Chronolog(),
            [DESoftwareType.Storyteller] = Window<StoryReaderController>(DESoftwareType.Storyteller, "StoryTeller", c =>
            {
                var text = Child(c.gameObject, "textField");
                Set(c, "textField", text.AddComponent<TextMeshProUGUI>());
                Set(c, "typewriter", text.AddComponent<TypewriterByCharacter>());
            }, menuRows: new[]
            {
                Row("File", "", "OpenSourceCode"), Row("Edit", "STP_ZoomIn", "EditZoomInAction"), Row("Edit", "STP_ZoomOut", "EditZoomOutAction")
            }),
            [DESoftwareType.Browser] = WebSurfer(),
            [DESoftwareType.VolumeMixer] = Window<VolumeMixerController>(DESoftwareType.VolumeMixer, "VolumeMixer",
                c => Set(c, "volumeMixerElementPrefab", VolumeMixerElement()), uniqueInstance: true),
            [DESoftwareType.Properties] = Window<PropertiesController>(DESoftwareType.Properties, "Properties"),
            [DESoftwareType.WarningDialog] = WarningDialog(DESoftwareType.WarningDialog, "WarningDialog"),
            [DESoftwareType.WarningDialogSingleton] = WarningDialog(DESoftwareType.WarningDialogSingleton, "WarningDialogSingleton"),
            [DESoftwareType.BlockingWarningDialog] = WarningDialog(DESoftwareType.BlockingWarningDialog, "BlockingWarningDialog"),
            [DESoftwareType.TwoButtonDialog] = Window<TwoButtonDialogController>(DESoftwareType.TwoButtonDialog, "TwoButtonDialog", c =>
            {
                // Its buttons decline and accept, as the prefab's listeners do.
                foreach (var (field, method) in new[] { ("dismissButton", "Decline"), ("confirmButton", "Accept") })
                {
                    var button = Part<DEButtonController>(c.gameObject, field);
                    ButtonCalling(button.gameObject, c, method);
                    button.gameObject.layer = LayerMask.NameToLayer("SelectableDependant"); // the files it asks about stay selected
                    Set(c, field, button);
                }
            }),
            [DESoftwareType.InputDialog] = Window<InputDialogController>(DESoftwareType.InputDialog, "InputDialog", c =>
            {
                Set(c, "inputField", InputField(c.gameObject, "inputField"));
                // The error shown after a refused input, holding its string key (a dialog given an error text shows that instead).
                var errorLabel = Part<TextMeshProUGUI>(c.gameObject, "errorLabel");
                errorLabel.text = "OS_InputDialog_Error";
                Set(c, "errorLabel", errorLabel);
            }),
            [DESoftwareType.FileDialog] = Window<FileDialogController>(DESoftwareType.FileDialog, "FileDialog", c =>
            {
                // Each of the three fields takes the child of its own name, e.g.
                // "directoryInputField".
                foreach (var field in new[] { "directoryInputField", "fileNameInputField", "inputField" }) Set(c, field, InputField(c.gameObject, field));
                // Only the Button is stored. Its ToolbarButtonController stays on the child.
                Set(c, "upNavigationButton", ToolbarButton(c.gameObject, "upNavigationButton").button);
                // Save and Open are not interactable until a name is typed or a file selected.
                foreach (var field in new[] { "saveButton", "openButton" })
                {
                    var button = ButtonChild(c.gameObject, field);
                    button.interactable = false;
                    Set(c, field, button);
                }
                // Cancel is not stored on the controller. Only its click is bound.
                ButtonCalling(Child(c.gameObject, "cancelButton"), c, "DidPressCancelButton");
            }),
            [DESoftwareType.Pizarro] = Pizarro(),
            [DESoftwareType.ColorLens] = ColorLens(),
            [DESoftwareType.About] = Window<AboutController>(DESoftwareType.About, "About"),
            [DESoftwareType.WasteBin] = Window<WasteBinController>(DESoftwareType.WasteBin, "WasteBin", c =>
                Toolbar(c, Tool(ToolbarActionType.Restore, c, "DidPressRestore"), Tool(ToolbarActionType.Empty, c, "DidPressEmpty")), uniqueInstance: true, menuRows: new[]
            {
                Row("File", "WB_Properties", "FilePropertiesAction"), Row("Edit", "WB_Empty", "EditEmptyAction"),
                Row("Edit", "WB_RestoreFile", "EditRestoreFileAction"), Row("View", "WB_Toolbar", "ViewToolbarAction"),
                Row("View", "WB_SortName", "ViewSortByNameAction"), Row("View", "WB_SortType", "ViewSortByTypeAction"),
                Row("View", "WB_SortSize", "ViewSortBySizeAction"), Row("View", "WB_SortDate", "ViewSortByCreatedDateAction")
            }),
            [DESoftwareType.TimeSettings] = Window<TimeSettingsController>(DESoftwareType.TimeSettings, "TimeSettings", c =>
                Set(c, "clockSettingsController", Wire(Set(Part<ClockSettingsController>(c.gameObject, "clockSettingsController"), "moonPhaseSprites",
                    Enum.GetValues(typeof(DEMoonPhase)).Cast<DEMoonPhase>().ToDictionary(phase => phase, phase => NewSprite(phase.ToString()))))),
                uniqueInstance: true),
            [DESoftwareType.AboutEclipse] = Window<AboutEclipseController>(DESoftwareType.AboutEclipse, "EclipseFilter", c => Shown(c.gameObject)),
            [DESoftwareType.Settings] = Settings(),
            [DESoftwareType.CountDownTimer] = Window<CountdownController>(DESoftwareType.CountDownTimer, "CountDownTimer"),
            [DESoftwareType.MusicPlayer] = Window<MusicPlayerController>(DESoftwareType.MusicPlayer, "MusicPlayer", c =>
            {
                foreach (var button in new[] { "playButton", "pauseButton", "restartButton" })
                    Set(c, button, Wire(Part<MusicPlayerButtonBehavior>(c.gameObject, button)));
                Set(c, "spinners", new List<Image> { Part<Image>(c.gameObject, "Spinner") });
            }, uniqueInstance: true),
            [DESoftwareType.MineSniffer] = MineSniffer(),
            [DESoftwareType.Terminal] = Window<TerminalController>(DESoftwareType.Terminal, "Terminal", Terminal),
            [DESoftwareType.Mall] = Mall(),
            [DESoftwareType.Tower] = Tower(),
            [DESoftwareType.Calculator] = Calculator(),
            [DESoftwareType.SlidingTile] = SlidingTile(),
            [DESoftwareType.SlowSpace] = WormHole(),
            [DESoftwareType.PlaytestFeedbackForm] = Window<PlaytestFeedbackController>(DESoftwareType.PlaytestFeedbackForm, "Feedback", c =>
            {
                // A single category, so the dropdown offers only "Bug".
                Set(c, "categoryOptions", new List<string> { "Bug" });
                var dropdown = Part<DEDropdownController>(c.gameObject, "feedbackCategoryDropdown");
                dropdown.tmpDropdown = dropdown.gameObject.AddComponent<TMP_Dropdown>();
                Set(c, "feedbackCategoryDropdown", Wire(dropdown));
                Set(c, "sendFeedbackButton", ButtonCalling(Child(c.gameObject, "sendFeedbackButton"), c, "SendIntakeForm"));
            }),
        };

        /// <summary>The screen-wide blocking screen spawned behind a blocking window.</summary>
        public static GameObject BlockingScreen()
        {
            var prefab = WindowParts(Prefab("BlockingScreen"));
            // Set back to false after WindowParts set it to true, so the blocking screen gets no
            // taskbar tab.
            prefab.GetComponent<WindowController>().hasTaskbarTab = false;
            // The blocking screen's own canvas sits on a child, apart from the window canvas that
            // WindowParts adds to the root.
            Set(prefab.AddComponent<BlockingScreenController>(), "localCanvas", Child(prefab, "localCanvas").AddComponent<Canvas>());
            return prefab;
        }

        /// <summary>A window's tab on the taskbar.</summary>
        public static GameObject Tab()
        {
            var tab = Prefab("Tab");
            var tabController = tab.AddComponent<TabController>();
            Set(tabController, "button", tab.AddComponent<Button>());
            return Wire(tabController).gameObject;
        }

        // ---- the window ----

        // The parts of a window that WindowController reaches; hidden and not interactable until its program finalizes it.
        private static GameObject WindowParts(GameObject prefab)
        {
            var window = prefab.AddComponent<WindowController>();
            window.hasTaskbarTab = true;
            prefab.tag = "SoftwareWindow"; // as the InputController finds the window a click hits
            window.localWindowCanvas = prefab.AddComponent<Canvas>();
            window.localWindowCanvas.overrideSorting = true; // each window sorts by its own order, the focused one on top
            // Each window has its own Canvas, so it needs its own GraphicRaycaster for clicks to
            // reach its graphics. The Tower window hands this same raycaster to its
            // RenderTextureRaycaster.
            prefab.AddComponent<GraphicRaycaster>();
            var canvasGroup = prefab.AddComponent<CanvasGroup>();
            // Alpha 0 hides the window without deactivating it, so its components still run while
            // it is hidden. Shown sets both values back for windows with nothing to load.
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            Set(window, "canvasGroup", canvasGroup);
            Set(window, "isMinimizable", true);
            Set(window, "menuGameObject", MenuButton());
            Set(window, "toolbarButton", ToolbarButtonPrefab());
            Set(window, "toolbarDividerPrefab", Prefab("ToolbarDivider"));
            Set(window, "toolbarAddressBar", AddressBar(Prefab("ToolbarAddressBar")).gameObject); // the template of an address bar entry
            // Stays empty until Window<T> replaces it with the built menus. The blocking screen
            // keeps it empty.
            Set(window, "menus", new List<Menu>());
            Set(window, "appWindow", prefab); // what minimizing hides
            Wire(window);
            ((GameObject)Field(window, "menuBarContainer")).AddComponent<MenuBarController>();
            return prefab;
        }

        // The programs whose window shows an About (the ones LocalizationUtils.GetLocalizedSoftwareName names).
        private static readonly DESoftwareType[] WithAbout =
        {
            DESoftwareType.Browser, DESoftwareType.Chronolog, DESoftwareType.ColorLens, DESoftwareType.ImageViewer, DESoftwareType.NotePage,
            DESoftwareType.Sketchy, DESoftwareType.Storyteller, DESoftwareType.StorytellerSourceCode
        };

        // The software's name in its localization keys, as LocalizationUtils.GetLocalizedSoftwareName names its title ("NotePage_Title").
        private static string AboutName(DESoftwareType softwareType) => softwareType switch
        {
            DESoftwareType.Browser => "WebSurfer",
            DESoftwareType.Storyteller => "StoryTeller",
            DESoftwareType.StorytellerSourceCode => "NotePage",
            _ => softwareType.ToString()
        };

        // A program's window: the window parts, its close and minimize buttons, its About asset and the program's controller (wired
        // further by wire, then filled by Wire), then its menus (an About row for the programs with an About).
        private static GameObject Window<T>(DESoftwareType softwareType, string name, Action<T> wire = null, bool uniqueInstance = false,
            (string menu, string id, string method, object argument)[] menuRows = null) where T : Component
        {
            // WindowParts comes first because the GetComponent on the next line, the close and
            // minimize buttons and the Field reads all need the WindowController it adds.
            var prefab = WindowParts(Prefab(name));
            var window = prefab.GetComponent<WindowController>();
            Set(window, "uniqueInstance", uniqueInstance);
            // Both buttons are read from fields filled by the Wire(window) call inside
            // WindowParts, so this must follow it.
            foreach (var (button, method) in new[] { ("closeButton", "OnClosePress"), ("minimizeButton", "OnMinimizePress") })
                ButtonCalling((GameObject)Field(window, button), window, method);
            // With no rows and no About, the window gets an empty menu list.
            var rows = menuRows ?? Array.Empty<(string, string, string, object)>();
            if (WithAbout.Contains(softwareType))
            {
                var about = ScriptableObject.CreateInstance<AboutSO>();
                about.SoftwareType = softwareType;
                about.AboutIcon = NewSprite(softwareType + "_About");
                // Example: StorytellerSourceCode maps to "NotePage", so its About reads
                // "NotePage_Description", "NotePage_Copyright" and the rest. Its icon sprite keeps
                // the type's own name, "StorytellerSourceCode_About".
                var software = AboutName(softwareType);
                about.SoftwareDescriptionLocKey = software + "_Description";
                about.SoftwareCopyrightLocKey = software + "_Copyright";
                about.SoftwareVersionLocKey = software + "_Version";
                about.SoftwareProductLocKey = software + "_Product";
                Set(window, "AboutSo", about);
                // The Help row is appended after the program's own rows, so it comes last unless
                // those rows already opened a Help menu. Its dotted method sends the click to the
                // WindowController, not to the program.
                rows = rows.Append(Row("Help", "", "WindowController.ShowAbout")).ToArray();
            }
            // The program shares the window's GameObject. That is why Toolbar and
            // c.GetComponent<WindowController>() reach the window from the program.
            var program = prefab.AddComponent<T>();
            // Only a non-public field named windowController, of type WindowController, that
            // GetField finds on T gets the window here. A private one declared in a base class of
            // T is not found, and a field of another type is left as it is.
            if (typeof(T).GetField("windowController", BindingFlags.Instance | BindingFlags.NonPublic)?.FieldType == typeof(WindowController))
                Set(program, "windowController", window);
            // wire runs before Wire(program), so the references it sets by hand are already in
            // place when Wire fills the rest.
            wire?.Invoke(program);
            Wire(program);
            // The menus are built after wire and Wire. A row of the form "Component.Method" looks
            // its component up among the program's children, and wire may be what adds it
            // (Sketchy's "SketchyCanvasController.ClearAll"). This list replaces the empty one
            // WindowParts set.
            Set(window, "menus", Menus(program, rows));
            return prefab;
        }

        // A row of a window's menu: the menu it is in, the id its program finds it by ("" if none), the method its click calls (the
        // program controller's, or "Component.Method" for another component of the window) and the argument set with it.
        private static (string menu, string id, string method, object argument) Row(string menu, string id, string method, object argument = null) =>
            (menu, id, method, argument);

        // The window's menus, in the order of their rows; each row's action calls its method, as the listener set in the prefab does.
        private static List<Menu> Menus(Component program, IEnumerable<(string menu, string id, string method, object argument)> rows) =>
            rows.GroupBy(row => row.menu).Select(menu => new Menu { title = menu.Key, submenus = menu.Select(row =>
            {
                // Example: "WindowController.ShowAbout" gives dot 16, the window's
                // WindowController (on the program's own object) as target, and "ShowAbout" as
                // method. "OpenSourceCode" gives dot -1, the program as target, and the whole name
                // through Substring(0).
                var dot = row.method.IndexOf('.');
                // First throws InvalidOperationException when no component with that type name is
                // on the program's object or below it. Inactive children are searched too.
                var target = dot < 0 ? program : program.GetComponentsInChildren<Component>(true).First(c => c.GetType().Name == row.method.Substring(0, dot));
                var action = new UnityEvent();
                action.AddPersistentListener(target, row.method.Substring(dot + 1), row.argument);
                // A row with id "" takes its method name as title, e.g. "OpenSourceCode", and
                // keeps "" as its submenuActionID. GroupBy keeps menus in the order their first
                // rows appear and rows in list order.
                return new SubmenuAction { title = row.id == "" ? row.method.Substring(dot + 1) : row.id, submenuActionID = row.id, action = action };
            }).ToList() }).ToList();

        // A window that shows from its first frame (an overlay with no content to load).
        private static void Shown(GameObject prefab)
        {
            var canvasGroup = prefab.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
        }

        // A menu button of a window's menu bar (on the layer the InputController keeps its list open by; its click opens or closes
        // the list), with its list of rows (on the context menu's layer; a row's click dismisses the list after its action).
        private static GameObject MenuButton()
        {
            var row = DesktopScene.MenuRow();
            var button = Prefab("MenuButton");
            button.layer = LayerMask.NameToLayer("MenuButton");
            button.AddComponent<LayoutElement>();
            var list = Child(button, "ListMenu");
            list.SetActive(false); // shown by the button's click
            Set(list.AddComponent<ListMenuController>(), "listMenuButtonGameObject", row);
            Wire(list.GetComponent<ListMenuController>());
            var menuButton = button.AddComponent<MenuButtonController>();
            Set(menuButton, "listMenuGameObject", list);
            Set(menuButton, "menuButton", ButtonCalling(button, menuButton, "OnClick"));
            Wire(menuButton);
            return button;
        }

        // The button a window's toolbar instantiates for each of its entries (its program sets it up with the entry's action), on the
        // layer whose click keeps the selected files selected, as the InputController reads it.
        private static GameObject ToolbarButtonPrefab()
        {
            var prefab = Prefab("ToolbarButton");
            prefab.layer = LayerMask.NameToLayer("SelectableDependant");
            prefab.AddComponent<Image>();
            var toolbarButton = prefab.AddComponent<ToolbarButtonController>();
            toolbarButton.button = prefab.AddComponent<Button>();
            Wire(toolbarButton);
            return prefab;
        }

        // A toolbar entry: its type and its action, calling the target's method for it (none for a divider), as the prefab's listener does.
        private static ToolbarAction Tool(ToolbarActionType type, Component target = null, string method = null)
        {
            var action = new UnityEvent();
            // A null target, as for a separator, leaves the action with no listener. The check
            // uses Unity's object truthiness, so a destroyed component also counts as none.
            if (target) action.AddPersistentListener(target, method);
            // The title is the enum name and the sprite is named after it. For example, Restore
            // gets the title "Restore" and a sprite "Restore".
            return new ToolbarAction { type = type, title = type.ToString(), toolbarSpriteStates = new ToolbarSpriteStates { sprite = NewSprite(type.ToString()) }, action = action };
        }

        /// <summary>
        /// Window&lt;T&gt; adds the WindowController and the program to the same prefab root, so
        /// GetComponent finds it. Entries keep the order they were given.
        /// </summary>
        private static void Toolbar(Component program, params ToolbarAction[] entries) =>
            Set(program.GetComponent<WindowController>(), "toolbarComponents", entries.ToList());

        // ---- the programs ----

        // Its dismiss button closes it, as the prefab's listener does.
        private static GameObject WarningDialog(DESoftwareType softwareType, string name) => Window<WarningDialogController>(softwareType, name,
            c => Set(c, "dismissButton", ButtonCalling(Child(c.gameObject, "dismissButton"), c, "Dismiss")));

        // NextSum's keys, each calling the controller's method for it with the key's value, as the prefab's listeners do.
        private static GameObject Calculator() => Window<CalculatorController>(DESoftwareType.Calculator, "NextSum", c =>
        {
            // Each digit key passes its digit as a string, "0" to "9".
            for (var digit = 0; digit < 10; digit++) ButtonCalling(Child(c.gameObject, "button" + digit), c, "OnNumberButtonPressed", digit.ToString());
            foreach (var (key, op) in new[] { ("Plus", "+"), ("Minus", "-"), ("Times", "*"), ("Divide", "/") })
                ButtonCalling(Child(c.gameObject, "button" + key), c, "OnOperatorButtonPressed", op);
            ButtonCalling(Child(c.gameObject, "buttonPoint"), c, "OnDecimalPointPressed");
            ButtonCalling(Child(c.gameObject, "buttonEquals"), c, "OnEqualsButtonPressed");
            // Clear passes true as its argument.
            ButtonCalling(Child(c.gameObject, "buttonClear"), c, "OnClearButtonPressed", true);
            ButtonCalling(Child(c.gameObject, "buttonE"), c, "OnEButtonPressed");
        });

        /// <summary>
        /// Set returns the controller it wrote to, so the toolbar builder receives c with
        /// navigationController already set, and it reads that back.
        /// </summary>
        private static GameObject FileExplorer() => Window<FileExplorerController>(DESoftwareType.FileExplorer, "FileExplorer",
            c => FileExplorerToolbar(Set(c, "navigationController", c.gameObject.AddComponent<NavigationController>())), menuRows: new[]
            {
                Row("File", "FE_NewWindow", "FileNewWindowAction"), Row("File", "FE_Properties", "FilePropertiesAction"),
                Row("Edit", "FE_DeleteFile", "EditDeleteFileAction"), Row("Edit", "FE_RenameFile", "EditRenameFileAction"),
                Row("View", "FE_Toolbar", "ViewToolbarAction"), Row("View", "FE_HiddenFiles", "ViewHiddenFilesAction"),
                Row("View", "FE_sortName", "ViewSortByNameAction"), Row("View", "FE_sortType", "ViewSortByTypeAction"),
                Row("View", "FE_sortSize", "ViewSortBySizeAction"), Row("View", "FE_sortDate", "ViewSortByCreatedDateAction"),
                Row("Go", "FE_Back", "GoBackAction"), Row("Go", "FE_Forward", "GoForwardAction"), Row("Go", "FE_Up", "GoUpAction"),
                Row("Go", "FE_ToDocuments", "GoToDocumentsAction")
            });

        // Its toolbar: back, forward and up (its navigation's), a divider, then the buttons for the selection, each calling its method.
        private static void FileExplorerToolbar(FileExplorerController c)
        {
            var navigation = (NavigationController)Field(c, "navigationController");
            // The toolbar shows its entries in this order: the three navigation entries, one
            // separator, then the selection's actions. The navigation entries call the
            // NavigationController, the rest call the explorer.
            Toolbar(c, Tool(ToolbarActionType.Back, navigation, "DidPressBackNavigationButton"),
                Tool(ToolbarActionType.Forward, navigation, "DidPressForwardNavigationButton"), Tool(ToolbarActionType.Up, navigation, "DidPressUpNavigationButton"),
                Tool(ToolbarActionType.Separator), Tool(ToolbarActionType.Rename, c, "DidClickRenameToolbarButton"),
                Tool(ToolbarActionType.Duplicate, c, "DidClickOnDuplicateToolbarButton"), Tool(ToolbarActionType.FileFlattener, c, "DidClickFileFlattenerToolbarButtn"),
                Tool(ToolbarActionType.Properties, c, "DidClickPropertiesToolbarButton"),
                Tool(ToolbarActionType.RestoreOriginal, c, "DidClickRestoreOriginalToolbarButton"), Tool(ToolbarActionType.Delete, c, "DidClickDeleteToolbarButton"));
        }

        // Its save rows save the note, or the story for the source view of a story.
        private static GameObject Notepage(DESoftwareType softwareType, string name) => Window<NoteReaderController>(softwareType, name,
            c => Set(c, "textField", InputField(c.gameObject, "textField")), menuRows: new[]
            {
                Row("File", "NP_SaveSource", softwareType == DESoftwareType.NotePage ? "FileSaveMenuAction" : "FileSaveSourceMenuAction"),
                Row("File", "NP_SaveSourceAs", softwareType == DESoftwareType.NotePage ? "FileSaveAsMenuAction" : "FileSaveSourceAsMenuAction"),
                Row("Edit", "NP_ZoomIn", "EditZoomInAction"), Row("Edit", "NP_ZoomOut", "EditZoomOutAction"), Row("View", "NP_WordWrap", "ToggleWordWrap")
            });

        // The toolbox (tools and colour buttons) and the drawing surface (a 100x100 RawImage, top-left pivot, off to the side).
        private static GameObject Sketchy() => Window<SketchyController>(DESoftwareType.Sketchy, "Sketchy", c =>
        {
            var surface = Child(c.gameObject, "DrawSurface");
            var rect = (RectTransform)surface.transform;
            // With a top-left pivot, the anchored position (1000, -300) puts the surface's
            // top-left corner 1000 right of and 300 below its anchor.
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(1000f, -300f);
            var canvas = surface.AddComponent<SketchyCanvasController>();
            Set(canvas, "drawSurfaceRectTransform", rect);
            Set(canvas, "canvasImage", surface.AddComponent<RawImage>());
            Set(canvas, "windowControllerRef", c.GetComponent<WindowController>());
            Set(canvas, "sketchyController", c);
            // The stroke width of 2 is set directly, not through Set.
            canvas.strokeWidth = 2;
            var toolbox = Part<SketchyToolboxController>(c.gameObject, "Toolbox");
            Set(toolbox, "sketchyCanvasController", canvas);
            // Each colour-button field of the toolbox gets its own child, named after the field.
            foreach (var f in Fields(toolbox).Where(f => f.FieldType == typeof(SketchyColorButtonController)))
            {
                var colorButton = Part<SketchyColorButtonController>(toolbox.gameObject, f.Name);
                // Only redButton is red. Every other colour button is blue.
                Set(colorButton, "buttonColor", f.Name == "redButton" ? Color.red : Color.blue);
                f.SetValue(toolbox, Wire(colorButton));
            }
            // Wired after the colour buttons are assigned. The undo and redo listeners and the
            // canvas link come after it.
            Wire(toolbox);
            // Its undo and redo buttons, calling the canvas's methods for them.
            ButtonCalling(Child(toolbox.gameObject, "undoButton"), canvas, "UndoThroughButton");
            ButtonCalling(Child(toolbox.gameObject, "redoButton"), canvas, "RedoThroughButton");
            // The canvas and the toolbox point at each other, and the canvas is wired only after
            // this.
            Set(canvas, "sketchyToolboxController", toolbox);
            Wire(canvas);
            Set(c, "canvasController", canvas);
            Set(c, "toolboxController", toolbox);
        }, menuRows: new[] { Row("File", "", "FileSaveMenuAction"), Row("Edit", "SK_ClearAll", "SketchyCanvasController.ClearAll") });

        // A tab group of the four users' journal tabs (Halibut's shown), the entry prefab and the list's scroll view (the entries its content).
        private static GameObject Chronolog() => Window<ChronologController>(DESoftwareType.Chronolog, "Chronolog", c =>
        {
            var entry = Prefab("Entry");
            Wire(entry.AddComponent<EntryController>());
            Set(c, "entryPrefab", entry);
            var scrollRect = Part<ScrollRect>(c.gameObject, "entryScrollRect");
            // The viewport and content are set before the list is stored, so the entries added
            // under entryList are what the ScrollRect scrolls.
            scrollRect.viewport = (RectTransform)Child(scrollRect.gameObject, "Viewport").transform;
            scrollRect.content = (RectTransform)Child(scrollRect.viewport.gameObject, "entryList").transform;
            Set(c, "entryScrollRect", scrollRect);
            Set(c, "entryList", scrollRect.content.gameObject);
            // The journal's page: at the text's size, about 22 characters a line and 12 lines a page.
            var journal = Part<TextMeshProUGUI>(c.gameObject, "journalSectionText");
            ((RectTransform)journal.transform).sizeDelta = new Vector2(400, 520);
            Set(c, "journalSectionText", journal);
            var group = Part<TabGroupController>(c.gameObject, "Tabs");
            var tabs = new List<TabButtonController>();
            foreach (var user in new[] { ChronologUser.Halibut, ChronologUser.Maximus, ChronologUser.Admin, ChronologUser.Guppy })
            {
                var tab = Child(group.gameObject, user + "Tab");
                // Only Halibut's tab is active in the prefab. The other three exist but are
                // hidden.
                tab.SetActive(user == ChronologUser.Halibut);
                var button = TabButton(tab);
                button.tabGroup = group;
                tabs.Add(button);
                var journalTab = tab.AddComponent<JournalTabController>();
                journalTab.userForTab = user;
                Set(journalTab, "tabButton", button);
                Wire(journalTab);
                // The default arm takes Guppy. Any user not named in the switch would also land in
                // guppyJournalTab.
                Set(c, user switch { ChronologUser.Halibut => "halibutJournalTab", ChronologUser.Maximus => "maxJournalTab", ChronologUser.Admin => "adminJournalTab", _ => "guppyJournalTab" }, journalTab);
            }
            // The group's tab order is the loop's order: Halibut, Maximus, Admin, Guppy.
            Set(group, "tabs", tabs);
            Set(c, "tabGroupController", Wire(group));
        }, menuRows: new[]
        {
            Row("View", "CHR_ascending_sort", "SortOrderByCreationDate", true), Row("View", "CHR_descending_sort", "SortOrderByCreationDate", false),
            Row("View", "CHR_sort_obtained_date_asc", "SortOrderByObtainedDate", true), Row("View", "CHR_sort_obtained_date_desc", "SortOrderByObtainedDate", false)
        });

        // A page prefab (a WebsiteController) for each website, back and forward buttons of its own toolbar, the address bar.
        private static GameObject WebSurfer() => Window<WebSurferController>(DESoftwareType.Browser, "WebSurfer", c =>
        {
            // Every GameObject field except websurferNoInternetSection gets a blank page prefab
            // named after the field, carrying a WebsiteController.
            foreach (var f in Fields(c).Where(f => f.FieldType == typeof(GameObject) && f.Name != "websurferNoInternetSection"))
            {
                var page = Prefab(f.Name);
                page.AddComponent<WebsiteController>();
                f.SetValue(c, page);
            }
            // This runs after the loop because HistoryPage needs the WebsiteController the loop
            // put on the history page. historyWebpage must be one of those non-public GameObject
            // fields.
            HistoryPage((GameObject)Field(c, "historyWebpage"));
            var navigation = c.gameObject.AddComponent<NavigationController>();
            Set(navigation, "isCustomToolbar", true);
            foreach (var name in new[] { "back", "forward" })
            {
                var toolbarButton = ToolbarButton(c.gameObject, name + "Button");
                // Example: "back" becomes "customBackButton" on the navigation and "backButton" on
                // the browser. Both hold the same Button.
                Set(navigation, "custom" + char.ToUpper(name[0]) + name.Substring(1) + "Button", toolbarButton.button);
                Set(c, name + "Button", toolbarButton.button);
            }
            Set(c, "navigationController", navigation);
            // Its address bar, whose submit button is the browser's own.
            var addressBar = AddressBar(Child(c.gameObject, "toolbarAddressBar"));
            // addressBarSubmit is filled by the Wire call inside AddressBar, so this read must
            // follow it.
            Set(c, "submitButton", Field(addressBar, "addressBarSubmit"));
            Set(c, "toolbarAddressBar", addressBar);
        }, menuRows: new[] { Row("Go", "WS_Back", "GoBackAction"), Row("Go", "WS_Forward", "GoForwardAction") });

        // The history page: a section (its domain's title and a link for each site) for each domain visited, under the page's list.
        private static void HistoryPage(GameObject page)
        {
            var website = page.GetComponent<WebsiteController>();
            Set(website, "websiteButtonInitialDictionary", new Dictionary<Button, string>());
            var link = Prefab("HistoryLink");
            var hyperLink = link.AddComponent<WebSurferHistoryLink>();
            Set(hyperLink, "hyperLinkLabel", Part<TextMeshProUGUI>(link, "hyperLinkLabel"));
            Set(hyperLink, "hyperLinkButton", link.AddComponent<Button>());
            link.AddComponent<Image>();
            var section = Prefab("HistorySection");
            // Set returns the section controller, so it is wired with its link prefab already in
            // place.
            Wire(Set(section.AddComponent<WebSurferHistorySectionController>(), "hyperLinkPrefab", link));
            var history = page.AddComponent<WebSurferHistoryController>();
            Set(history, "historySectionPrefab", section);
            Set(history, "websiteController", website);
            Wire(history);
        }

        // An address bar: its input field and its submit button.
        private static ToolbarAddressController AddressBar(GameObject go)
        {
            var addressBar = go.AddComponent<ToolbarAddressController>();
            addressBar.addressBarInput = InputField(go, "addressBarInput");
            return Wire(addressBar);
        }

        private static ToolbarButtonController ToolbarButton(GameObject parent, string name)
        {
            var toolbarButton = Part<ToolbarButtonController>(parent, name);
            toolbarButton.gameObject.AddComponent<Image>();
            toolbarButton.button = toolbarButton.gameObject.AddComponent<Button>();
            return Wire(toolbarButton);
        }

        private static GameObject VolumeMixerElement()
        {
            var element = Prefab("VolumeMixerElement");
            var controller = element.AddComponent<VolumeMixerElementController>();
            Set(controller, "channelUnmuteSprite", NewSprite("unmute"));
            Set(controller, "channelMuteSprite", NewSprite("mute"));
            Wire(controller);
            return element;
        }

        // His speech bubble typed by the typewriter and his reply bubble of buttons.
        private static GameObject Pizarro() => Window<PizarroController>(DESoftwareType.Pizarro, "Pizarro", c =>
        {
            var speechBubble = Prefab("SpeechBubble");
            var text = Child(speechBubble, "Text");
            text.AddComponent<TextMeshProUGUI>();
            text.AddComponent<TypewriterByCharacter>();
            // A click on the bubble skips to the end of its dialogue: the bubble, spawned under the window, sends the message up to
            // the window's controller (a listener in the bubble's prefab can only reach the bubble itself).
            ButtonCalling(speechBubble, speechBubble, "SendMessageUpwards", "OnClickPizarroSpeechBubble");
            var replyButton = Prefab("ReplyButton");
            Wire(replyButton.AddComponent<PizarroReplyButtonController>());
            var replyBubble = Prefab("ReplyBubble");
            var replies = replyBubble.AddComponent<ReplySpeechBubbleController>();
            Set(replies, "replyButtonPrefab", replyButton);
            Wire(replies);
            Set(c, "speechBubblePrefab", speechBubble);
            Set(c, "replySpeechBubblePrefab", replyBubble);
            // The window's close button, filled by Wire in WindowParts, is handed to the
            // controller as a Button.
            Set(c, "windowCloseButton", ((GameObject)Field(c.GetComponent<WindowController>(), "closeButton")).GetComponent<Button>());
            Set(c, "normalSpeechSpeed", 1f);
        }, uniqueInstance: true);

        // Its lens sprites, its lens material and the camera layers each filter shows, and the detector of what its lens uncovers.
        private static GameObject ColorLens() => Window<ColorLensController>(DESoftwareType.ColorLens, "ColorLens", c =>
        {
            // One lens sprite per ColorLensFilter value, keyed by the value and named after it.
            Set(c, "lensImages", Enum.GetValues(typeof(ColorLensFilter)).Cast<ColorLensFilter>().ToDictionary(f => f, f => NewSprite(f.ToString(), 8)));
            Set(c, "lensMaterial", new Material((Shader)null) { name = "Lens" });
            // Layer masks with one bit each: 1, 2, 4 and 8 select layers 0, 1, 2 and 3. Each
            // filter shows exactly one camera layer.
            c.noneCullingMask = 1;
            c.redCullingMask = 2;
            c.yellowCullingMask = 4;
            c.blueCullingMask = 8;
            var lens = (RectTransform)Child(c.gameObject, "lensRect").transform;
            Set(c, "lensRect", lens);
            // The overlap detector and the controller share one lens rect.
            Set(c.gameObject.AddComponent<ColorLensOverlapDetector>(), "lensRectTransform", lens);
        }, uniqueInstance: true, menuRows: new[] { "None", "Red", "Yellow", "Blue" }.Select(filter => Row("Filter", "CL_Filter_" + filter, "SwitchLensFilter", filter)).ToArray());

        // The Settings tabs (general, screen saver, cursor) over their areas, each area holding its controller.
        private static GameObject Settings() => Window<SettingsController>(DESoftwareType.Settings, "Settings", c =>
        {
            var group = Part<TabGroupController>(c.gameObject, "tabGroupController");
            var tabs = new List<TabButtonController>();
            var areas = new List<GameObject>();
            foreach (var area in new[] { "General", "ScreenSaver", "Cursor" })
            {
                var button = TabButton(Child(group.gameObject, area + "Tab"));
                button.tabGroup = group;
                tabs.Add(button);
                // Area i pairs with tab i, in the order General, ScreenSaver, Cursor.
                areas.Add(Child(c.gameObject, area + "Area"));
            }
            Set(group, "tabs", tabs);
            Set(c, "tabGroupController", Wire(group));
            Set(c, "areaGroup", areas);
            var window = c.GetComponent<WindowController>();
            // Indices 0, 1 and 2 follow the loop's order above. Reordering that list changes which
            // area each controller lands on.
            GeneralSettings(areas[0], window);
            ScreenSaverSettings(areas[1], window);
            CursorSettings(areas[2], window);
        }, uniqueInstance: true);

        // A tab: its controller beside the tab's own button, on the object that the InputController sends the click to.
        private static TabButtonController TabButton(GameObject tab)
        {
            tab.AddComponent<Image>();
            var button = tab.AddComponent<TabButtonController>();
            Set(button, "btn", tab.AddComponent<Button>());
            return Wire(button);
        }

        // The General area: the theme, resolution, display mode, anti-aliasing and wallpaper dropdowns, the CRT toggles, apply and cancel.
        private static void GeneralSettings(GameObject area, WindowController window)
        {
            var general = area.AddComponent<GeneralSettingsController>();
            foreach (var dropdown in new[] { "themeDropdown", "screenResolutionDropdown", "displayModeDropdown", "antiAliasingDropdown", "wallpaperDropdown" })
                Set(general, dropdown, Dropdown(area, dropdown));
            Set(general, "settingsWindow", window);
            Set(general, "wallpapersDenyList", new List<DEDesktopWallpaper>());
            Set(general, "themesDenyList", new List<DEThemeId>());
            Wire(general);
            // Called after Wire(general). The buttons call ApplyGeneralSettings and
            // CancelGeneralSettings.
            SettingsButtons(area, general, "GeneralSettings");
        }

        // The ScreenSaver area: the screen saver and wait time dropdowns (1 or 5 minutes, or never), the preview, apply and cancel.
        private static void ScreenSaverSettings(GameObject area, WindowController window)
        {
            var screenSaver = area.AddComponent<ScreenSaverSettingsController>();
            Set(screenSaver, "screenSaverSelectionDropdown", Dropdown(area, "screenSaverSelectionDropdown"));
            Set(screenSaver, "screenSaverWaitTimeDropdown", Dropdown(area, "screenSaverWaitTimeDropdown"));
            Set(screenSaver, "settingsWindow", window);
            Set(screenSaver, "waitTimeOptions", new List<string> { "ScreenSaver_WaitTime_1", "ScreenSaver_WaitTime_5", "ScreenSaver_WaitTime_Never" });
            // Index-aligned with waitTimeOptions: 60 s for one minute, 300 s for five, and 1e17 s
            // (over three billion years) for Never.
            Set(screenSaver, "waitTimeValues", new List<float> { 60f, 300f, 1e+17f });
            Set(screenSaver, "screenSaversDenyList", new List<DEScreenSaver>
                { DEScreenSaver.MaxFullScreenSequence, DEScreenSaver.AdminInterludeFullScreenSequence, DEScreenSaver.SafeModeFullScreenSequence });
            Wire(screenSaver);
            ((Button)Field(screenSaver, "previewButton")).onClick.AddPersistentListener(screenSaver, "PreviewScreenSaver");
            SettingsButtons(area, screenSaver, "ScreenSaverSettings");
        }

        // The cursor area: an entry (a button) for each cursor in its list, the trail toggle, the preview, apply and cancel.
        private static void CursorSettings(GameObject area, WindowController window)
        {
            var entry = Prefab("CursorEntry");
            entry.AddComponent<Image>();
            var item = entry.AddComponent<CursorSettingsItemController>();
            // Each border sprite is named after its field.
            foreach (var border in new[] { "selectionBorder", "lockedBorder", "unlockedBorder" }) Set(item, border, NewSprite(border));
            Wire(item);
            // The Button is added after Wire(item), and its click calls OnCursorSelection.
            entry.AddComponent<Button>().onClick.AddPersistentListener(item, "OnCursorSelection");
            var cursor = area.AddComponent<CursorSettingsController>();
            Set(cursor, "cursorEntryPrefab", entry);
            Set(cursor, "virtualMouseDenyList", new List<DECursor>());
            Set(cursor, "settingsWindow", window);
            Wire(cursor);
            SettingsButtons(area, cursor, "CursorSettings");
        }

        // An area's apply and cancel buttons, bound to its controller's Apply<settings> and Cancel<settings>.
        private static void SettingsButtons(GameObject area, Component controller, string settings)
        {
            foreach (var action in new[] { "Apply", "Cancel" })
            {
                // Example: "Apply" with "CursorSettings" gives the child "applyButton" and the
                // method "ApplyCursorSettings".
                var button = Part<Button>(area, action.ToLower() + "Button");
                button.gameObject.AddComponent<Image>();
                button.onClick.AddPersistentListener(controller, action + settings);
            }
        }

        // A dropdown (DEDropdownController on its TMP dropdown) and the list it opens: an item for each option.
        private static DEDropdownController Dropdown(GameObject parent, string name)
        {
            var dropdown = Part<DEDropdownController>(parent, name);
            dropdown.gameObject.AddComponent<Image>();
            var tmpDropdown = dropdown.gameObject.AddComponent<DETMPDropdown>();
            var template = Child(dropdown.gameObject, "Template");
            // The template stays inactive, and TMP_Dropdown clones it when the list opens.
            template.SetActive(false);
            // The Toggle child is the item TMP_Dropdown clones for each option.
            var item = Part<Toggle>(template, "Item");
            item.gameObject.AddComponent<Image>();
            Part<TextMeshProUGUI>(item.gameObject, "Item Label");
            tmpDropdown.template = (RectTransform)template.transform;
            tmpDropdown.captionText = Part<TextMeshProUGUI>(dropdown.gameObject, "Label");
            dropdown.tmpDropdown = tmpDropdown;
            // selectedLabel and the dropdown's caption are the same label.
            Set(dropdown, "selectedLabel", tmpDropdown.captionText);
            return Wire(dropdown);
        }

        // Title, board, high score and secret screens, the side displays, Aiko, the menu buttons; a 9x9 board of 10 mines.
        private static GameObject MineSniffer() => Window<MineSnifferWindowController>(DESoftwareType.MineSniffer, "MineSniffer", c =>
        {
            var game = Part<MineSnifferGameLogic>(c.gameObject, "gameLogic");
            var cell = Prefab("Cell");
            cell.AddComponent<Image>();
            cell.AddComponent<Button>(); // the Selectable the InputController sends a press to
            var cellLogic = cell.AddComponent<MineSnifferCellV2>();
            foreach (var sprite in new[] { "revealed", "mine", "flag", "explode", "secretFound" }) Set(cellLogic, sprite + "Sprite", NewSprite(sprite));
            // Eight sprites, "1" to "8".
            Set(cellLogic, "numberSprites", Sprites(1, 8));
            Wire(cellLogic);
            var row = Prefab("Row");
            var rowLogic = row.AddComponent<MineSnifferLeaderboardRow>();
            Set(rowLogic, "numberSprites", Sprites(1, 5));
            Set(rowLogic, "xIcon", NewSprite("x"));
            Set(rowLogic, "explosionIcon", NewSprite("explosion"));
            Wire(rowLogic);
            Set(game, "cellPrefab", cell);
            Set(game, "rowPrefab", row);
            foreach (var display in new[] { "timerDisplay", "flagDisplay", "ticketDisplay" })
            {
                var panel = Part<MineSnifferDisplayPanel>(c.gameObject, display);
                Set(panel, "digitImages", Enumerable.Range(0, 3).Select(i => Part<Image>(panel.gameObject, "Digit" + i)).ToArray());
                // Ten sprites, "0" to "9", shared by the three digit images Digit0 to Digit2.
                Set(panel, "digitSprites", Sprites(0, 10));
                Set(game, display, panel);
            }
            // The title screen's buttons and the high-score screen's buttons and rows sit in their screens, which the game shows and
            // hides (Aiko's button stays beside them: a click on her during a game starts a new one).
            var titleScreen = Child(game.gameObject, "titleScreen");
            var highScoreScreen = Child(game.gameObject, "highScoreScreen");
            Set(game, "titleScreen", titleScreen);
            Set(game, "highScoreScreen", highScoreScreen);
            Set(game, "rowContainer", Child(highScoreScreen, "rowContainer").transform);
            foreach (var button in new[] { "startGameButton", "highScoreButton", "instructionsButton" })
                Set(c, button, ButtonChild(titleScreen, button));
            foreach (var button in new[] { "hsRetryButton", "hsMenuButton" }) Set(c, button, ButtonChild(highScoreScreen, button));
            // 9 x 9 = 81 cells, 10 of them mines, which leaves 71 to reveal.
            Set(game, "width", 9);
            Set(game, "height", 9);
            Set(game, "mineCount", 10);
            Set(game, "mineSnifferSpecialIndexes", new List<Vector2Int>());
            // Wired last, after its prefabs, displays, screens and board size are in place.
            Set(c, "gameLogic", Wire(game));
        });

        // The input field, line layouts (the prompt row in the main one), scroller, interpreter and printed line prefabs of a terminal.
        private static void Terminal(TerminalController terminal)
        {
            var root = terminal.gameObject;
            var interpreter = root.AddComponent<TerminalInterpreter>();
            Set(interpreter, "terminalController", terminal);
            // The main lines sit under MainPanel and the temporary ones under TempPanel. The temp
            // panel stored below is that parent.
            var lines = Child(Child(root, "MainPanel"), "Lines");
            var tempLines = Child(Child(root, "TempPanel"), "Lines");
            var promptRow = Child(lines, "PromptRow");
            var prompt = promptRow.AddComponent<TerminalPromptTextController>();
            Set(prompt, "promptText", Part<TextMeshProUGUI>(promptRow, "Prompt"));
            var scrollRect = root.AddComponent<ScrollRect>();
            var scroller = root.AddComponent<TerminalScroller>();
            Set(scroller, "scrollRect", scrollRect);
            Set(terminal, "inputFieldText", InputField(promptRow, "Input"));
            Set(terminal, "terminalMainLineLayout", lines.AddComponent<VerticalLayoutGroup>());
            Set(terminal, "tempTerminalLineLayout", tempLines.AddComponent<VerticalLayoutGroup>());
            Set(terminal, "tempTerminalPanel", tempLines.transform.parent.gameObject);
            Set(terminal, "scroller", scroller);
            Set(terminal, "terminalPromptText", prompt);
            Set(terminal, "terminalScrollRect", scrollRect);
            Set(terminal, "terminalInterpreter", interpreter);
            Set(terminal, "terminalOutput", TerminalLine("TerminalOutput"));
            Set(terminal, "terminalSubmittedInput", TerminalLine("TerminalSubmittedInput"));
            Set(terminal, "unknownCommandSO", Command(TerminalCommandType.Unknown, "unknown"));
            Set(terminal, "helpCommandSO", Command(TerminalCommandType.Help, "help"));
            Set(terminal, "morehelpCommandSO", Command(TerminalCommandType.Morehelp, "morehelp"));
            Set(interpreter, "moreHelpCmdSO", Field(terminal, "morehelpCommandSO")); // help's last line when there are more commands than it lists
            Set(terminal, "currentTerminalCommands", new List<TerminalCommandSO>());
            Set(terminal, "currentTerminalParameters", new List<TerminalParameterSO>());
            // These four get registered strings through ShellCommand. The unknown, help and
            // morehelp commands set above get only their keys.
            Set(terminal, "shellCommands", new List<TerminalCommandSO>
            {
                ShellCommand(TerminalCommandType.Bootcopy, "bootcopy"), ShellCommand(TerminalCommandType.Help, "help"),
                ShellCommand(TerminalCommandType.Morehelp, "morehelp"), ShellCommand(TerminalCommandType.Time, "time")
            });
        }

        // A command a shell runs (its startup command) whose output the interpreter computes: its word, and its output as that
        // computed text ("{0}"), in the string tables (the game's are not in the repository; every other string answers its key).
        private static TerminalCommandSO ShellCommand(TerminalCommandType type, string name)
        {
            var command = Command(type, name);
            // Example: "time" registers "CMD_time" as "time" in TerminalCommandOutput, so the
            // command's word reads as itself.
            LocalizationSettings.RegisterString("en-US", "TerminalCommandOutput", command.cmdStringLocId, name);
            var outputTable = type is TerminalCommandType.Help or TerminalCommandType.Morehelp ? "TerminalHelpCommandOutput" : "TerminalCommandOutput";
            // Help and morehelp put their "_Empty" output in TerminalHelpCommandOutput, and every
            // other command puts it in TerminalCommandOutput.
            LocalizationSettings.RegisterString("en-US", outputTable, command.emptyArgumentOutputID, "{0}");
            return command;
        }

        // A printed line of the terminal: the prompt and the text, sized by its layout element.
        private static GameObject TerminalLine(string name)
        {
            var line = Prefab(name);
            line.AddComponent<LayoutElement>();
            var output = line.AddComponent<TerminalOutputController>();
            Set(output, "promptText", Part<TextMeshProUGUI>(line, "Prompt"));
            Set(output, "outputText", Part<TextMeshProUGUI>(line, "Output"));
            Set(output, "verticalLayoutGroup", line.AddComponent<VerticalLayoutGroup>());
            return line;
        }

        public static TerminalCommandSO Command(TerminalCommandType type, string name)
        {
            var command = ScriptableObject.CreateInstance<TerminalCommandSO>();
            command.commandType = type;
            // Example: "help" gives "CMD_help", "CMD_help_Aliases", "CMD_help_Empty",
            // "CMD_help_Wrong" and "CMD_help_Help". A name always gives the same keys, which is
            // how ShellCommand's registrations match the command.
            command.cmdStringLocId = "CMD_" + name;
            command.cmdAliasLocId = "CMD_" + name + "_Aliases";
            command.emptyArgumentOutputID = "CMD_" + name + "_Empty";
            command.wrongArgumentOutputID = "CMD_" + name + "_Wrong";
            command.helpOutputID = "CMD_" + name + "_Help";
            return command;
        }

        // The mall's window: interaction buttons, labels, loading screen, the navigation buttons with their option lists, the login
        // panel with its fields and the developer tools' panel (hidden) with its buttons, sliders and labels.
        private static GameObject Mall() => Window<NextRoomWindowController>(DESoftwareType.Mall, "NextRooms", c =>
        {
            // The username and password fields sit in the login panel, hidden with it once the player is logged in.
            var logIn = Child(c.gameObject, "logInUI");
            Set(c, "logInUI", logIn);
            foreach (var field in new[] { "usernameInputField", "passwordInputField" }) Set(c, field, Part<TMP_InputField>(logIn, field));
            // The developer tools sit in their panel, which the debug menu shows.
            var debugPanel = Child(c.gameObject, "DebugPanel");
            // Hidden in the prefab. Its buttons, sliders and labels are still found and stored
            // below.
            debugPanel.SetActive(false);
            Set(c, "DebugPanel", debugPanel);
            foreach (var tool in new[] { "MovementTypeStandard", "MovementTypeTank", "MovementDirectionCamera", "MovementDirectionCardinalDirection",
                         "InputChangeOnZoneSwitch", "InputChangeOnNewInput", "InputKillOnZoneSwitch" })
                Set(c, tool, ButtonChild(debugPanel, tool));
            foreach (var slider in new[] { "movementSpeedSlider", "tankRotationSpeedSlider", "standardRotationSpeedSlider" })
                Set(c, slider, Part<Image>(debugPanel, slider).gameObject.AddComponent<Slider>());
            foreach (var label in new[] { "movementSpeedText", "tankRotationSpeedText", "standardRotationSpeedText", "movementX", "movementZ" })
                Set(c, label, Part<TextMeshProUGUI>(debugPanel, label));
            var button = Prefab("InteractionButton");
            var style = ScriptableObject.CreateInstance<NextRoomsUIButtonStyleSheet>();
            // Wire runs first, then the style sheets are set. Default and Leave share one sheet.
            Set(Wire(button.AddComponent<NextRoomsUIButtonController>()), "buttonStyleSheets",
                new Dictionary<NextRoomsUIBUttonState, NextRoomsUIButtonStyleSheet> { [NextRoomsUIBUttonState.Default] = style, [NextRoomsUIBUttonState.Leave] = style });
            Set(c, "interactionButtonPrefab", button);
            // The label's GameObject is stored, not its controller.
            Set(c, "interactionLabelRef", Wire(Part<NextRoomsUILabelController>(c.gameObject, "interactionLabelRef")).gameObject);
            Set(c, "pressToInteract", Wire(Part<NextRoomPressToInteractController>(c.gameObject, "pressToInteract")));
            Set(c, "nextRoomRenderRaycaster", Wire(Part<NextRoomRenderTextureRaycaster>(c.gameObject, "nextRoomRenderRaycaster")));
            var lensView = Part<RawImage>(c.gameObject, "colorLensRawImage");
            Wire(Set(lensView.gameObject.AddComponent<NextRoomColorLensBlender>(), "dualCameraBlendMaterial", new Material((Shader)null) { name = "DualCameraBlend" }));
            Set(c, "colorLensRawImage", lensView);
            var loading = Wire(Part<NextRoomLoadingScreenController>(c.gameObject, "loadingScreenController"));
            Set(loading, "tips", new List<string> { "NextRooms_Tip" });
            // Hidden in the prefab after it has been wired and stored.
            loading.gameObject.SetActive(false);
            Set(c, "loadingScreenController", loading);
            // One navigation button per DENextRoomUIMenuButtonType value, in enum order, each
            // taken from a child named after its value plus "Button".
            Set(c, "navigationUIButtons", Enum.GetValues(typeof(DENextRoomUIMenuButtonType)).Cast<DENextRoomUIMenuButtonType>()
                .Select(type => NavigationButton(c, type)).ToList());
        });

        // A navigation button: its click is the button's pointer event, which the Inventory and Chatlogs buttons follow by opening
        // their folder, as the prefab's listeners do.
        private static NextRoomButtonController NavigationButton(NextRoomWindowController window, DENextRoomUIMenuButtonType type)
        {
            // Each navigation button gets its own Option prefab. They do not share one.
            var option = Prefab("Option");
            option.AddComponent<HorizontalLayoutGroup>();
            Wire(option.AddComponent<NextRoomOptionController>());
            // Example: Inventory looks for "InventoryButton".
            var button = Part<NextRoomButtonController>(window.gameObject, type + "Button");
            button.buttonType = type;
            Set(button, "selectableComponent", ButtonCalling(Child(button.gameObject, "selectableComponent"), button, "OnSimpleButtonPointerEvent"));
            // Only Inventory and Chatlogs get a window listener. The other buttons have none added
            // here.
            var opens = type switch { DENextRoomUIMenuButtonType.Inventory => "OpenInventoryFromButton", DENextRoomUIMenuButtonType.Chatlogs => "OpenChatlogs", _ => null };
            if (opens != null) ((UnityEvent)Field(button, "simpleButtonEvent")).AddPersistentListener(window, opens);
            Set(button, "listController", Part<NextRoomOptionListController>(button.gameObject, "Options"));
            Set(button, "optionButtonPrefab", option);
            Set(button, "nextRoomsDividerPrefab", Prefab("Divider"));
            Set(button, "roomieIcons", Enum.GetValues(typeof(DERoomie)).Cast<DERoomie>().ToDictionary(r => r, r => NewSprite(r.ToString())));
            return Wire(button);
        }

        // The Tower window: its terminal, the beacon and the room and scene navigation beside the controller, the interactable
        // listener, the fade, the command and turn buttons.
        private static GameObject Tower() => Window<TowerController>(DESoftwareType.Tower, "Tower", tower =>
        {
            var window = tower.gameObject;
            // The Tower window carries its own TerminalController on the same object and runs the
            // same Terminal setup on it as the Terminal window does.
            var terminal = window.AddComponent<TerminalController>();
            Terminal(terminal);
            var roomNavigation = window.AddComponent<TowerRoomNavigationController>();
            var beacon = window.AddComponent<TerminalTowerBeacon>();
            Set(beacon, "defaultParameters", new List<TerminalParameterSO>());
            Set(beacon, "towerRoomNavigationController", roomNavigation);
            var left = Parameter("left", "TURN_left", DERoomNavigationDirection.Left);
            var right = Parameter("right", "TURN_right", DERoomNavigationDirection.Right);
            // The beacon and the turn interactables below use the same two parameter objects.
            Set(beacon, "leftNavigationParam", left);
            Set(beacon, "rightNavigationParam", right);
            var listener = window.AddComponent<TowerInteractableListener>();
            var raycaster = window.AddComponent<RenderTextureRaycaster>();
            Set(listener, "towerCursorController", window.AddComponent<TowerCursorController>());
            Set(listener, "renderTextureRaycaster", raycaster);
            // This is the GraphicRaycaster that WindowParts added to the window root.
            Set(raycaster, "uiRaycaster", window.GetComponent<GraphicRaycaster>());
            Set(listener, "renderAreaRectTra", (RectTransform)Part<RawImage>(window, "RenderArea").transform);
            Set(listener, "towerController", tower);
            var sceneNavigation = window.AddComponent<TowerSceneNavigationController>();
            Set(sceneNavigation, "towerRawImage", Part<RawImage>(window, "towerRawImage"));
            Set(sceneNavigation, "towerRoomNavigationController", roomNavigation);
            Set(sceneNavigation, "renderTextureRaycaster", raycaster);
            // One scene per DETowerSection, named "Tower_" followed by the section's name.
            Set(sceneNavigation, "AlltowerSections", Enum.GetValues(typeof(DETowerSection)).Cast<DETowerSection>()
                .Select(section => new DETowerScene { sectionId = section, sceneName = "Tower_" + section }).ToList());
            var fade = Part<TitleScreenFadeController>(window, "fadeController");
            Set(fade, "canvasGroup", fade.gameObject.AddComponent<CanvasGroup>());
            // The fade takes two steps over 0.1 s, and the fade-in waits for a manual trigger.
            Set(fade, "steps", 2);
            Set(fade, "totalDuration", 0.1f);
            Set(fade, "manualFadeInTrigger", true);
            Set(tower, "fadeController", fade);
            Set(tower, "commandButtonPrefab", IconButton(Prefab("CommandButton")));
            foreach (var button in new[] { "turnLeftButton", "turnRightButton", "forwardButton" }) Set(tower, button, IconButton(Child(window, button)));
            // The turn buttons point at turn interactables, whose parameters are the navigation ones.
            Set(Field(tower, "turnLeftButton"), "leftTurn", TurnInteractable((TowerIconButtonController)Field(tower, "turnLeftButton"), "turn_left", left));
            Set(Field(tower, "turnRightButton"), "rightTurn", TurnInteractable((TowerIconButtonController)Field(tower, "turnRightButton"), "turn_right", right));
            Set(tower, "commandButtonContainer", Child(window, "commandButtonContainer").transform);
            Set(tower, "towerInteractableListener", listener);
        });

        private static TowerIconButtonController IconButton(GameObject go)
        {
            var icon = go.AddComponent<TowerIconButtonController>();
            Set(icon, "buttonImage", go.AddComponent<Image>());
            Set(icon, "button", go.AddComponent<Button>());
            // An empty map, so no command has a sprite yet.
            Set(icon, "commandSpriteDictionary", new Dictionary<TerminalCommandType, Sprite>());
            return icon;
        }

        // A turn parameter: its output, and the turn its action makes.
        private static TerminalParameterSO Parameter(string id, string output, DERoomNavigationDirection direction)
        {
            var parameter = ScriptableObject.CreateInstance<TerminalParameterSO>();
            parameter.parameterID = id;
            // Only the Turn command has an output and an action for this parameter. For example,
            // "left" outputs "TURN_left" and turns left.
            parameter.CommandOutputs = new Dictionary<TerminalCommandType, string> { [TerminalCommandType.Turn] = output };
            var turn = ScriptableObject.CreateInstance<ActionContainer>();
            turn.actions.Add(Set(new DETowerRoomNavigationAction(), "direction", direction));
            parameter.CommandActions = new Dictionary<TerminalCommandType, ActionContainer> { [TerminalCommandType.Turn] = turn };
            return parameter;
        }

        private static TowerInteractableController TurnInteractable(TowerIconButtonController button, string id, TerminalParameterSO parameter)
        {
            var interactable = ScriptableObject.CreateInstance<TowerInteractableSO>();
            interactable.interactableID = id;
            // The loc id is the parameter id, "left" or "right".
            interactable.parameterLocId = parameter.parameterID;
            // One state, "default", whose parameter is the turn parameter.
            interactable.interactableStates = new List<TowerInteractableState> { new() { stateID = "default", stateParameter = parameter } };
            Set(interactable, "defaultTerminalParameterSO", parameter);
            // The controller is the child of the button named by id, "turn_left" or "turn_right".
            return Set(Part<TowerInteractableController>(button.gameObject, id), "towerInteractableSO", interactable);
        }

        // A 3x3 grid of 50-pixel cells, a tile prefab (button, number label, picture) and the picture's slices.
        private static GameObject SlidingTile() => Window<SlidingTileMiniGameController>(DESoftwareType.SlidingTile, "SlidingTile", c =>
        {
            var tile = Prefab("Tile");
            tile.AddComponent<Image>();
            tile.AddComponent<Button>();
            Wire(tile.AddComponent<SlidingTileController>());
            var grid = Part<GridLayoutGroup>(c.gameObject, "gridParent");
            grid.cellSize = new Vector2(50, 50);
            grid.enabled = false; // the game places the tiles itself; the grid gives only the cell size
            Set(c, "tilePrefab", tile);
            Set(c, "gridParent", grid.transform);
            // Nine slices, "1" to "9", one for each cell of the 3x3 grid.
            Set(c, "slicedSprites", Sprites(1, 9));
            Set(c, "shuffleMoves", 100);
        });

        // WormHole: menu, leaderboard of seven rows, the ship over its play area, the game manager (an initial level of no waves)
        // and the projectile pooler.
        private static GameObject WormHole() => Window<SlowSpaceWindowController>(DESoftwareType.SlowSpace, "WormHole", c =>
        {
            var prefab = c.gameObject;
            var playArea = Child(prefab, "PlayArea");
            var projectiles = Child(prefab, "Projectiles");
            var ship = Child(prefab, "Spaceship");
            ship.SetActive(false);
            ship.AddComponent<Animator>();
            var spaceship = ship.AddComponent<SpaceshipController>();
            Set(spaceship, "spaceshipTransform", (RectTransform)ship.transform);
            Set(spaceship, "windowControllerRef", prefab.GetComponent<WindowController>());
            Set(spaceship, "gameAreaRectTransform", (RectTransform)playArea.transform);
            Wire(spaceship);
            var game = Part<SlowSpaceGameManager>(prefab, "gameManager");
            var level = ScriptableObject.CreateInstance<WormHoleLevelMetadata>();
            // The only level has no waves.
            level.waves = new List<WormHoleWaveMetadata>();
            Set(game, "playAreaRect", (RectTransform)playArea.transform);
            Set(game, "projectilesRoot", projectiles.transform);
            Set(game, "initialLevels", new List<WormHoleLevelMetadata> { level });
            Set(game, "allProjectileTypes", new List<UnlockableProjectileType>());
            Set(game, "spaceshipController", spaceship);
            Wire(game);
            var pooler = Part<SlowSpaceObjectPooler>(prefab, "Pooler");
            Set(pooler, "projectileRoot", projectiles);
            foreach (var pool in new[] { "simple", "line", "sine", "charging", "expansion", "tracking" })
                Set(pooler, pool + "ProjectilePoolSize", pool == "simple" ? 2 : 0);
            var projectile = Prefab("StraightProjectile");
            projectile.AddComponent<Animator>();
            projectile.AddComponent<StraightProjectile>();
            Set(pooler, "simpleProjectilePrefab", projectile);
            Set(c, "spaceshipController", spaceship);
            Set(c, "gameManager", game);
            // The main menu's, the leaderboard's and the instructions' buttons, each calling its controller method.
            var menu = Child(prefab, "maineMenuUI");
            var leaderboard = Child(prefab, "leaderboardUI");
            var instructions = Child(prefab, "instructionsUI");
            foreach (var (button, method) in new[] { ("startButton", "StartGame"), ("leaderboardButton", "OpenLeaderBoards"), ("instructionsButton", "OpenInstructions") })
                ButtonCalling(Child(menu, button), c, method);
            ButtonCalling(Child(instructions, "backButton"), c, "OpenMainMenu");
            // The leaderboard's seven rows, shown and hidden with it.
            Set(c, "leaderboardLabels", Enumerable.Range(1, 7).Select(i => (TMP_Text)Part<TextMeshProUGUI>(leaderboard, "Row" + i)).ToList());
            leaderboard.SetActive(false); // shown from the menu or at the end of a run
            instructions.SetActive(false);
            Set(c, "maineMenuUI", menu);
            Set(c, "leaderboardUI", leaderboard);
            Set(c, "instructionsUI", instructions);
            // Retry calls StartGame, as the menu's start button does. The stored value is the
            // button's GameObject.
            Set(c, "retryButton", ButtonCalling(Child(leaderboard, "retryButton"), c, "StartGame").gameObject);
            Set(c, "backToMainMenuButton", ButtonCalling(Child(leaderboard, "backToMainMenuButton"), c, "OpenMainMenu").gameObject);
        });

        // ---- blank parts ----

        private static GameObject Prefab(string name) => EngineLoop.MarkAsPrefab(new GameObject(name));

        private static TMP_InputField InputField(GameObject parent, string name)
        {
            var field = Part<TMP_InputField>(parent, name);
            // The field's text component is its child "Text".
            field.textComponent = Part<TextMeshProUGUI>(field.gameObject, "Text");
            return field;
        }

        /// <summary>
        /// count is how many sprites, not the last index. Sprites(1, 8) gives "1" to "8", and
        /// Sprites(0, 10) gives "0" to "9".
        /// </summary>
        private static Sprite[] Sprites(int from, int count) => Enumerable.Range(from, count).Select(i => NewSprite(i.ToString())).ToArray();

        /// <summary>
        /// Returns its target so calls can nest, as in Set(Wire(x), ...) or Set(Part&lt;T&gt;(...),
        /// ...).
        /// </summary>
        private static T Set<T>(T obj, string field, object value)
        {
            // Qualified on purpose. Inside this class an unqualified Set binds to this method, not
            // to the statically imported BootScene.Set, so it would call itself without end.
            BootScene.Set(obj, field, value);
            return obj;
        }

        /// <summary>
        /// Unlike Field, this includes public fields. A base class's private fields are not
        /// returned.
        /// </summary>
        private static IEnumerable<FieldInfo> Fields(object obj) => obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// This reads only non-public instance fields visible on the object's runtime type, and a
        /// base class's private field is not among them. A public field or a misspelled name makes
        /// GetField return null, and GetValue then throws NullReferenceException.
        /// </summary>
        private static object Field(object obj, string name) => obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
    }
}
