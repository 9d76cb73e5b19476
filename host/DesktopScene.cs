// What a desktop scene holds besides the icons' parts (BootScene.BuildDesktop): the event system and the virtual cursor, the
// context menu's rows, the taskbar with its tabs and clock, the start menu with its program rows, the Pizarro factory and the music track listener.
using System;
using System.Linq;
using Desktop;
using DEInput;
using OS;
using OS.MusicManagement;
using Program;
using SODefinitions;
using SODefinitions.Cursor;
using StartMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Taskbar;
using Windows;
using static Host.BootScene;
using static Host.SceneParts;

namespace Host
{
    public static class DesktopScene
    {
        // The programs the start menu lists from the start, and those it adds once installed or for a user.
        private static readonly DESoftwareType[] DefaultPrograms =
            { DESoftwareType.FileExplorer, DESoftwareType.NotePage, DESoftwareType.Sketchy, DESoftwareType.Calculator, DESoftwareType.MusicPlayer };
        private static readonly DESoftwareType[] UnlockablePrograms =
            { DESoftwareType.ColorLens, DESoftwareType.Terminal, DESoftwareType.SlowSpace, DESoftwareType.MineSniffer };

        public static void Build(Transform canvas)
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // A screen space overlay canvas over a 1920x1080 screen, which the input controller raycasts.
            ((RectTransform)canvas).sizeDelta = new Vector2(1920, 1080);
            ((RectTransform)canvas).anchoredPosition = new Vector2(960, 540);
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            var cursor = Child(canvas.gameObject, "VirtualCursor");
            cursor.tag = "VirtualCursor";
            ((RectTransform)cursor.transform).anchorMin = ((RectTransform)cursor.transform).anchorMax = new Vector2(0, 1);
            VirtualMouse(cursor);
            ContextMenuRows(canvas.Find("ContextMenu").GetComponent<ContextMenuController>());
            // The context menu opens at the cursor's anchored position (from the screen's top-left), down and right of it.
            var contextMenu = (RectTransform)canvas.Find("ContextMenu");
            (contextMenu.anchorMin, contextMenu.anchorMax, contextMenu.pivot) = (new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1));
            BuildTaskbar(canvas, BuildStartMenu(canvas));
            new GameObject("PizarroFactory").AddComponent<PizarroFactory>();
            // The desktop's music: each user's tracks are assets, none shipped here.
            NewObject<DesktopTrackListener>("DesktopTrackListener", listener =>
                (listener.halibutDesktopTracks, listener.maxDesktopTracks, listener.adminDesktopTracks, listener.guppyDesktopTracks) = (new(), new(), new(), new()));
        }

        // The virtual cursor's controller: a cursor asset for each DECursor, the image that shows it (no raycast target, as the pointer
        // must not hit it), its sizes and the trail's prefab.
        private static void VirtualMouse(GameObject cursor)
        {
            cursor.SetActive(false);
            var mouse = cursor.AddComponent<VirtualMouseController>();
            Set(mouse, "animator", cursor.AddComponent<Animator>());
            var image = Child(cursor, "virtualMouseCursorImage").AddComponent<Image>();
            image.raycastTarget = false;
            Set(mouse, "virtualMouseCursorImage", image);
            Set(mouse, "virtualMouseImageRectTransform", image.rectTransform);
            Set(mouse, "cursorRectTransform", (RectTransform)cursor.transform);
            Set(mouse, "cursorScriptableObjects", Enum.GetValues(typeof(DECursor)).Cast<DECursor>().Select(type =>
            {
                var asset = ScriptableObject.CreateInstance<CursorSO>();
                Set(asset, "cursor", type);
                Set(asset, "cursorSprite", NewSprite(type.ToString()));
                return asset;
            }).ToList());
            foreach (var size in new[] { "defaultCursorSize", "towerCursorSize", "biosCursorSize" }) Set(mouse, size, new Vector2(32, 32));
            var trail = EngineLoop.MarkAsPrefab(new GameObject("CursorTrail"));
            trail.AddComponent<Image>().raycastTarget = false;
            Set(mouse, "trailPrefab", trail);
            Wire(mouse);
            cursor.SetActive(true);
        }

        /// <summary>The context menu's rows, each calling its ContextMenuController method, as the scene's listeners do.</summary>
        public static void ContextMenuRows(ContextMenuController contextMenu)
        {
            var rows = new (SubmenuActionType id, UnityAction click)[]
            {
                (SubmenuActionType.Rename, contextMenu.DidClickOnRename), (SubmenuActionType.Duplicate, contextMenu.DidClickOnDuplicate),
                (SubmenuActionType.Delete, contextMenu.DidClickOnDelete), (SubmenuActionType.Properties, contextMenu.DidClickOnProperties),
                (SubmenuActionType.Compress, contextMenu.DidClickOnCompress), (SubmenuActionType.Extract, contextMenu.DidClickOnExtract),
                (SubmenuActionType.Restore, contextMenu.DidClickOnRestore), (SubmenuActionType.RestoreOriginal, contextMenu.DidClickOnRestoreOriginal),
            };
            Set(contextMenu, "submenu", rows.Select(row =>
            {
                var action = new UnityEvent();
                action.AddListener(row.click);
                return new SubmenuAction { title = row.id.ToString(), action = action, submenuActionID = row.id.ToString() };
            }).ToList());
            var list = contextMenu.gameObject.AddComponent<ListMenuController>();
            Set(list, "listMenuButtonGameObject", MenuRow());
            Wire(list);
        }

        /// <summary>A row of a context menu or a window's menu: on the layer a click keeps the menu open by, for the row's button;
        /// after its action, the row's click closes the menu.</summary>
        public static GameObject MenuRow()
        {
            var row = ListMenuRow();
            row.layer = LayerMask.NameToLayer("ContextMenu");
            var rowController = row.GetComponent<ListMenuRowController>();
            var dismiss = new UnityEvent();
            dismiss.AddPersistentListener(rowController, "DismissAction");
            Set(rowController, "dismissAction", dismiss);
            return row;
        }

        private static GameObject ListMenuRow()
        {
            var row = EngineLoop.MarkAsPrefab(new GameObject("ListMenuRow"));
            row.AddComponent<LayoutElement>();
            row.AddComponent<Image>();
            var button = row.AddComponent<Button>();
            var controller = row.AddComponent<ListMenuRowController>();
            Set(controller, "button", button);
            Wire(controller);
            return row;
        }

        /// <summary>The taskbar: the start button (its click shows the start menu, as the scene's listener does), the tab prefab and
        /// container, and the clock that opens the time settings.</summary>
        public static TaskbarController BuildTaskbar(Transform canvas, StartMenuController startMenu) => NewObject<TaskbarController>("Taskbar", taskbar =>
        {
            taskbar.transform.SetParent(canvas, false);
            var start = Child(taskbar.gameObject, "startButton").AddComponent<StartButtonBehavior>();
            start.gameObject.AddComponent<Image>();
            var startButton = start.gameObject.AddComponent<Button>();
            startButton.onClick.AddPersistentListener(start, "OnButtonPress");
            Set(start, "startMenu", startMenu);
            Set(start, "startButton", startButton);
            start.gameObject.layer = LayerMask.NameToLayer("StartMenuRow"); // a press on it leaves the start menu to its own toggle
            Wire(start);
            Set(taskbar, "tabPrefab", WindowPrefabs.Tab());
            Set(taskbar, "taskbarCanvas", taskbar.gameObject.AddComponent<Canvas>());
            taskbar.gameObject.AddComponent<GraphicRaycaster>(); // its own canvas's parts take the pointer through their own raycaster
            Set(taskbar, "canvasGroup", taskbar.gameObject.AddComponent<CanvasGroup>());
            var clock = Child(taskbar.gameObject, "clockButton");
            clock.AddComponent<Image>();
            Set(taskbar, "clockButton", clock.AddComponent<Button>());
            var display = Child(clock, "clockDisplay");
            display.SetActive(false);
            Set(taskbar, "clockDisplay", Wire(display.AddComponent<ClockDisplay>()));
            display.SetActive(true);
            Wire(taskbar);
            taskbar.transform.Find("musicPlayerNotification").gameObject.SetActive(false);
        });

        /// <summary>The start menu (hidden until the start button shows it): a row for each default program, the programs drawer and
        /// the rows it adds for unlocked programs.</summary>
        public static StartMenuController BuildStartMenu(Transform canvas)
        {
            var menuObject = Child(canvas.gameObject, "StartMenu");
            menuObject.SetActive(false);
            var menu = menuObject.AddComponent<StartMenuController>();
            var drawerRow = StartMenuRow(menu.gameObject, "programsDrawerController");
            Set(menu, "programsDrawerController", drawerRow);
            var drawer = Child(menu.gameObject, "programsDrawer");
            Set(menu, "programsDrawer", drawer);
            // The drawer row opens the drawer while the pointer is over it or over the drawer.
            Set(drawerRow, "isDrawer", true);
            Set(drawerRow, "listMenuObject", drawer);
            foreach (var field in new[] { "settingsButton", "chronologButton", "documentsButton" })
                Set(menu, field, StartMenuRow(menu.gameObject, field).GetComponent<Button>());
            Set(menu, "programsSubmenuLayout", Child(drawer, "programsSubmenuLayout").AddComponent<VerticalLayoutGroup>());
            Set(menu, "defaultProgramRows", DefaultPrograms.Select(software =>
            {
                var row = Child(drawer, software.ToString());
                row.layer = LayerMask.NameToLayer("StartMenuRow");
                row.AddComponent<Image>();
                row.AddComponent<ChildPointerHandler>().parentController = drawerRow;
                return (row.AddComponent<Button>(), software);
            }).ToList());
            Set(menu, "unlockableStartMenuRows", UnlockablePrograms.Select(software =>
            {
                var row = ScriptableObject.CreateInstance<StartMenuSoftwareSO>();
                row.Type = software;
                row.TitleLocKey = software.ToString();
                return row;
            }).ToList());
            var programRow = ListMenuRow();
            programRow.layer = LayerMask.NameToLayer("StartMenuRow");
            programRow.AddComponent<ChildPointerHandler>();
            Set(menu, "listMenuRowPrefab", programRow);
            Wire(menu);
            foreach (var row in new[] { "shutDownButton", "logOffButton" }) menu.transform.Find(row).gameObject.layer = LayerMask.NameToLayer("StartMenuRow");
            // The desktop scene hands its start menu to the InputController, which dismisses it, once the scene's systems are up.
            Action handOver = null;
            handOver = () =>
            {
                SceneBootstrapper.OnBootstrapComplete -= handOver;
                InputController.Instance.SetStartMenuReference(menu);
            };
            SceneBootstrapper.OnBootstrapComplete += handOver;
            return menu;
        }

        // A start menu row (layer StartMenuRow, which the InputController keeps the menu open for): its button and row controller.
        private static StartMenuRowController StartMenuRow(GameObject menu, string name)
        {
            var row = Child(menu, name);
            row.layer = LayerMask.NameToLayer("StartMenuRow");
            row.AddComponent<Image>();
            var controller = row.AddComponent<StartMenuRowController>();
            Set(controller, "button", row.AddComponent<Button>());
            return Wire(controller);
        }
    }
}
