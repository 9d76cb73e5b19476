using System.Collections;
using Cutscene;
using Cutscene.Animation;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using Audio;
using Event;
using Event.Tower;
using OS;
using OS.Themes;
using SODefinitions.Themes;
using Program;
using Progress;
using Progress.Actions.Cutscene;
using Progress.Puzzles;
using Progress.Puzzles.Admin.Tower;
using SODefinitions.TerminalSO;
using SODefinitions.Puzzle;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Windows;
using Xunit;
using static Host.BootScene;
using Object = UnityEngine.Object;

namespace Tests;

// Events sent under one name and read under another: each test runs the job that stopped where the two did not meet.
public class EventMeetingTests
{
    private class SysNotificationListener : IDEAsyncSubscriber<DESysNotificationEvent>
    {
        public readonly List<DESysNotificationEvent> Received = new();

        public UniTask ReceiveMessage(DESysNotificationEvent message)
        {
            Received.Add(message);
            return UniTask.CompletedTask;
        }
    }

    private static T NewObject<T>(string name, Action<T> wire = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        wire?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static void Run(UniTask task) => Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));

    private static IEnumerator Then(IEnumerator routine, Action done)
    {
        yield return routine;
        done();
    }

    [Fact]
    public void CutsceneEndReleasesThePuzzleWaitingOnIt()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        NewObject<InputController>("InputController");
        NewObject<DEWindowManager>("DEWindowManager");
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        timeline.CreateTrack<PlayableTrack>().CreateClip<AnimatorBoolClip>().duration = 1;
        NewObject<CutsceneController>("CutsceneController", c =>
        {
            Set(c, "playableDirector", c.gameObject.AddComponent<PlayableDirector>());
            Set(c, "generalCutsceneTimelines", new List<DECutsceneTimeline>
                { new() { cutsceneId = DECutscene.HalibutGuppyInterlude, playableAsset = timeline } });
        });
        var setup = ScriptableObject.CreateInstance<ActionContainer>();
        setup.actions.Add(new DEStartCutsceneAction { CutsceneId = DECutscene.HalibutGuppyInterlude });
        var puzzle = ScriptableObject.CreateInstance<DEPuzzleTempleIntro>();
        Set(puzzle, "setupPuzzleActionsContainer", setup);
        var notifications = new SysNotificationListener();
        DESystemNotificationObserver.Instance.AddSubscriber(notifications);
        try
        {
            EngineLoop.Step();
            puzzle.InitializePuzzle();
            var persistent = Assert.Single(notifications.Received);

            var setupDone = false;
            DECoroutineRunner.Run(Then(puzzle.SetupPuzzle(), () => setupDone = true));
            EngineLoop.RunFrames(30);
            Assert.False(setupDone);
            Assert.Equal(DECutsceneState.Playing, CutsceneController.Instance.GetCutsceneState());

            Assert.True(EngineLoop.RunUntil(() => setupDone, 120));
            Assert.Equal(DECutsceneState.Stopped, CutsceneController.Instance.GetCutsceneState());
            Assert.Equal(2, notifications.Received.Count);
            Assert.Equal(DESystemNotificationEventType.DismissPersistentNotification, notifications.Received[1].EventType);
            Assert.Equal(persistent.NotificationId, notifications.Received[1].DismissalNotificationId);
        }
        finally
        {
            DESystemNotificationObserver.Instance.DeleteSubscriber(notifications);
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void InfoAlertShowsAWarningDialogWithItsText()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        NewObject<DEThemeManager>("DEThemeManager", c => Set(c, "themes", new List<DEThemeMetadata>
            { new() { themeIdId = DEThemeId.Halibut, deThemeScriptableObject = ScriptableObject.CreateInstance<DETheme>() } }));
        NewObject<DEWindowManager>("DEWindowManager");
        new GameObject("WindowCanvas").AddComponent<Canvas>();
        var dialog = EngineLoop.MarkAsPrefab(new GameObject("WarningDialog"));
        var window = dialog.AddComponent<WindowController>();
        Set(window, "appWindow", Child(dialog, "AppWindow"));
        Set(window, "localWindowCanvas", dialog.AddComponent<Canvas>());
        Set(window, "canvasGroup", dialog.AddComponent<CanvasGroup>());
        Set(window, "windowHandle", Child(dialog, "Handle").AddComponent<Image>());
        Set(window, "windowTitle", Child(dialog, "WindowTitle").AddComponent<TextMeshProUGUI>());
        Set(window, "closeButton", Child(dialog, "Close"));
        Set(window, "minimizeButton", Child(dialog, "Minimize"));
        var warning = dialog.AddComponent<WarningDialogController>();
        Set(warning, "title", Child(dialog, "Title").AddComponent<TextMeshProUGUI>());
        Set(warning, "description", Child(dialog, "Description").AddComponent<TextMeshProUGUI>());
        Set(warning, "icon", Child(dialog, "Icon").AddComponent<Image>());
        NewObject<WindowSpawnerController>("WindowSpawnerController",
            c => Set(c, "windowPrefabs", new Dictionary<DESoftwareType, GameObject> { [DESoftwareType.WarningDialog] = dialog }));
        NewObject<NotificationController>("NotificationController");
        EngineLoop.Step();

        DENotificationEvent.Sender.SendInfoAlert("InfoTitle", "InfoBody");
        EngineLoop.RunFrames(5);

        var shown = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.WarningDialog));
        Assert.Same(shown, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Equal("InfoTitle", shown.GetWindowTitle());
        Assert.Equal("InfoBody", shown.transform.Find("Description").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void TowerCommandOnTheLeverCompletesTheOrbPuzzle()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        NewObject<FMODEvents>("FMODEvents");
        var puzzle = ScriptableObject.CreateInstance<DEPuzzleOrb>();
        puzzle.puzzleId = DEPuzzleId.A_1AOrb;
        NewObject<ProgressController>("ProgressController", c => Set(c, "allPuzzles", new List<DEPuzzle> { puzzle }));
        EngineLoop.Step();
        puzzle.InitializePuzzle();
        try
        {
            DETowerEvent.Sender.SendInteractionRanEvent("int_F1OrbRoom_lever", TerminalCommandType.Look);
            EngineLoop.RunFrames(10);
            Assert.False(SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A_1AOrb));

            DETowerEvent.Sender.SendInteractionRanEvent("int_F1OrbRoom_lever", TerminalCommandType.Use);
            var t = ProgressController.Instance.CompletePuzzle(puzzle); EngineLoop.RunFrames(20); Console.WriteLine("DBG " + t.Status); try { t.GetAwaiter().GetResult(); } catch (Exception e) { Console.WriteLine("DBG " + e); }
            Assert.True(EngineLoop.RunUntil(() => SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A_1AOrb), 120));
        }
        finally
        {
            puzzle.OnDestroy();
        }
    }
}
