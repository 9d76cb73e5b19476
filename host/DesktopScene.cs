// What a desktop scene holds besides the icons' parts (BootScene.BuildDesktop): the event system and the virtual cursor, the
// context menu's rows, the taskbar with its tabs and clock, the start menu with its program rows, the Pizarro factory and the music track listener.
using System.Linq;
using OS;
using OS.MusicManagement;
using Program;
using SODefinitions;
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
            var rowPrefab = ListMenuRow();
            rowPrefab.layer = LayerMask.NameToLayer("ContextMenu"); // a click on it keeps the menu open for the row's button
            Set(list, "listMenuButtonGameObject", rowPrefab);
            Wire(list);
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
            startButton.onClick.AddListener(start.OnButtonPress);
            Set(start, "startMenu", startMenu);
            Set(start, "startButton", startButton);
            Wire(start);
            Set(taskbar, "tabPrefab", WindowPrefabs.Tab());
            Set(taskbar, "taskbarCanvas", taskbar.gameObject.AddComponent<Canvas>());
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
            Set(menu, "programsDrawerController", Wire(Child(menu.gameObject, "programsDrawerController").AddComponent<StartMenuRowController>()));
            var drawer = Child(menu.gameObject, "programsDrawer");
            Set(menu, "programsDrawer", drawer);
            Set(menu, "programsSubmenuLayout", Child(drawer, "programsSubmenuLayout").AddComponent<VerticalLayoutGroup>());
            Set(menu, "defaultProgramRows", DefaultPrograms.Select(software =>
            {
                var row = Child(drawer, software.ToString());
                row.AddComponent<Image>();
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
            programRow.AddComponent<ChildPointerHandler>();
            Set(menu, "listMenuRowPrefab", programRow);
            return Wire(menu);
        }
    }
}
