/*
 * Each test drives game systems through the engine loop to check that an event sent by one part
 * reaches the part that acts on it. Every test begins with EngineLoop.Reset and builds only the
 * singletons it needs with NewObject. It then sends through a static Sender, or calls the sending
 * method, and pumps frames with Step, RunFrames or RunUntil before asserting on the receiving
 * side. Puzzles started here are torn down with OnDestroy in a finally block, and observer
 * subscriptions a test adds are removed the same way.
 */
using System.Collections;
using System.Reflection;
using Audio;
using Cutscene;
using Cutscene.Animation;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using Event;
using Event.Chronolog;
using Event.NextRooms;
using Event.Tower;
using Event.WebSurfer;
using Files;
using Models;
using Models.NextRooms;
using OS;
using OS._3D.Player;
using OS.MusicManagement;
using OS.Themes;
using Program;
using Program.Chronolog;
using Program.Mall;
using Program.Mall.UI;
using Program.NextRooms.CameraZones;
using Program.NextRooms.Cutscene;
using Program.NextRooms.InteractableObjects.General;
using Program.NextRooms.InteractableObjects.TimeMaze;
using Program.NextRooms.Player;
using Progress;
using Progress.Actions.Cutscene;
using Progress.Puzzles;
using Progress.Puzzles.Admin.Tower;
using Progress.Puzzles.Guppy;
using Progress.Puzzles.Maximus.Mall;
using Progress.SaveData;
using SODefinitions.Puzzle;
using SODefinitions.TerminalSO;
using SODefinitions.Themes;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Windows;
using Xunit;
using static Host.BootScene;
using Host;
using Object = UnityEngine.Object;
using static Host.SceneParts;

namespace Tests;

// Events sent under one name and read under another: each test runs the job that stopped where the two did not meet.
public class EventMeetingTests
{
    /// <summary>
    /// Records every system notification it is handed, in arrival order. It returns an already
    /// completed task so the sender is never kept waiting.
    /// </summary>
    private class SysNotificationListener : IDEAsyncSubscriber<DESysNotificationEvent>
    {
        public readonly List<DESysNotificationEvent> Received = new();

        public UniTask ReceiveMessage(DESysNotificationEvent message)
        {
            Received.Add(message);
            return UniTask.CompletedTask;
        }
    }

    // The save data and the progress controller holding one started puzzle, as the desktop has them.
    private static T StartPuzzle<T>(DEPuzzleId id) where T : DEPuzzle
    {
        // The save data is created and fully initialized before the other singletons exist. Run
        // allows its Initialize up to 600 frames.
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        NewObject<FMODEvents>("FMODEvents");
        NewObject<DEWindowManager>("DEWindowManager");
        var puzzle = ScriptableObject.CreateInstance<T>();
        puzzle.puzzleId = id;
        // allPuzzles holds only this puzzle, so the progress controller knows no other.
        NewObject<ProgressController>("ProgressController", c => Set(c, "allPuzzles", new List<DEPuzzle> { puzzle }));
        // One loop step runs before InitializePuzzle, so the objects created above have had a
        // frame before the puzzle starts.
        EngineLoop.Step();
        puzzle.InitializePuzzle();
        return puzzle;
    }

    // The temple's end, with the last Halibut entry in the outside folder.
    private static DEPuzzlePodiumEnd StartPodiumEnd()
    {
        EngineLoop.Reset();
        NewObject<FileFactory>("FileFactory");
        // The directory is written under DEUser.NotSet. Its one .res entry is the file path the
        // chronolog test selects.
        WriteDirectory(DEUser.NotSet, "outside", "{\"filename\":\"01-24-1998\",\"type\":\".res\",\"parentDirectoryID\":\"outside\",\"data\":{}}");
        return StartPuzzle<DEPuzzlePodiumEnd>(DEPuzzleId.PXPodiumEnd);
    }

    // A directory of the user's file system on disk, as the game keeps it.
    private static void WriteDirectory(DEUser user, string id, string files)
    {
        // The path is persistentDataPath, then GameDataFileSysPath, then the user's name, with one
        // JSON file per directory id.
        var folder = Path.Combine(Application.persistentDataPath, FileSysConstants.GameDataFileSysPath, user.ToString());
        Directory.CreateDirectory(folder);
        // files is pasted into the array unchanged, so it must already be one or more
        // comma-separated JSON objects. The parent is fixed to root.
        File.WriteAllText(Path.Combine(folder, id + ".json"), $"{{\"id\":\"{id}\",\"parentDirectoryID\":\"root\",\"fileList\":[{files}]}}");
    }

    /// <summary>
    /// Only waits, for at most 600 frames, for the task to leave Pending. A faulted task also ends
    /// the wait and is not rethrown here.
    /// </summary>
    private static void Run(UniTask task) => Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 600));

    /// <summary>
    /// Calls done only after routine has run to its end. This lets a test poll a flag for a
    /// coroutine it cannot await.
    /// </summary>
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
        // A timeline with one clip lasting 1 second, long enough for the cutscene to still be
        // running after 30 frames.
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
        // Subscribed before InitializePuzzle so that the persistent notification it raises is the
        // first one recorded.
        DESystemNotificationObserver.Instance.AddSubscriber(notifications);
        try
        {
            EngineLoop.Step();
            puzzle.InitializePuzzle();
            // InitializePuzzle raises exactly one notification. Its NotificationId is the one the
            // dismissal must name later.
            var persistent = Assert.Single(notifications.Received);

            var setupDone = false;
            DECoroutineRunner.Run(Then(puzzle.SetupPuzzle(), () => setupDone = true));
            // After 30 frames the setup coroutine is still blocked behind the playing cutscene.
            EngineLoop.RunFrames(30);
            Assert.False(setupDone);
            Assert.Equal(DECutsceneState.Playing, CutsceneController.Instance.GetCutsceneState());

            // Once the clip ends, setup finishes within 120 more frames. The only new notification
            // is the dismissal of the persistent one.
            Assert.True(EngineLoop.RunUntil(() => setupDone, 120));
            Assert.Equal(DECutsceneState.Stopped, CutsceneController.Instance.GetCutsceneState());
            Assert.Equal(2, notifications.Received.Count);
            Assert.Equal(DESystemNotificationEventType.DismissPersistentNotification, notifications.Received[1].EventType);
            Assert.Equal(persistent.NotificationId, notifications.Received[1].DismissalNotificationId);
        }
        finally
        {
            // Removed so the shared observer does not keep feeding this listener in later tests.
            DESystemNotificationObserver.Instance.DeleteSubscriber(notifications);
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void InfoAlertShowsAWarningDialogWithItsText()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        DataKit.OpenDesktop("notificationController");
        // The alert is sent only after a loop step, once the desktop's notification controller has
        // been opened.
        EngineLoop.Step();

        DENotificationEvent.Sender.SendInfoAlert("InfoTitle", "InfoBody");
        EngineLoop.RunFrames(5);

        var shown = Assert.Single(DEWindowManager.Instance.GetAllWindowsOfSoftware(DESoftwareType.WarningDialog));
        // The new dialog takes focus and shows the alert's title, with its body in the description
        // child.
        Assert.Same(shown, DEWindowManager.Instance.GetCurrentFocusedWindow());
        Assert.Equal("InfoTitle", shown.GetWindowTitle());
        Assert.Equal("InfoBody", shown.transform.Find("description").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void TowerCommandOnTheLeverCompletesTheOrbPuzzle()
    {
        EngineLoop.Reset();
        var puzzle = StartPuzzle<DEPuzzleOrb>(DEPuzzleId.A_1AOrb);
        try
        {
            // Look on the lever leaves the puzzle uncleared; only Use clears it.
            DETowerEvent.Sender.SendInteractionRanEvent("int_F1OrbRoom_lever", TerminalCommandType.Look);
            EngineLoop.RunFrames(10);
            Assert.False(SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A_1AOrb));

            DETowerEvent.Sender.SendInteractionRanEvent("int_F1OrbRoom_lever", TerminalCommandType.Use);
            Assert.True(EngineLoop.RunUntil(() => SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A_1AOrb), 120));
        }
        finally
        {
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void MallConversationReachesTheWindowsOptions()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        new GameObject("EventSystem").AddComponent<EventSystem>();
        DataKit.OpenDesktop();
        var window = WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Mall)).GetAwaiter().GetResult().GetComponent<NextRoomWindowController>();
        EngineLoop.Step();

        var asked = false;
        var ask = new DENextRoomsDialogue { dialogueId = "Ask", dialogueLocKeys = new[] { "Test_Ask_Option" } };
        var leave = new DENextRoomsDialogue { dialogueId = "Leave", dialogueLocKeys = new[] { "Generic_Leave_Option" } };
        // options name other dialogues by dialogueId. The dictionary maps those dialogues to the
        // action run when their button is pressed.
        var greeting = new DENextRoomsDialogue { dialogueId = "Greeting", dialogueLocKeys = new[] { "Test_Greeting" }, options = new[] { "Ask", "Leave" } };
        DEMallEvent.Sender.SendConversationEvent(greeting, new Dictionary<DENextRoomsDialogue, Action> { [ask] = () => asked = true, [leave] = () => { } });
        EngineLoop.RunFrames(5);

        Assert.True(window.transform.Find("conversationUI").gameObject.activeSelf);
        var options = window.transform.Find("conversationOptionsContent").GetComponentsInChildren<NextRoomsUIButtonController>();
        // One button per option, in order: Ask gets the default state and Leave gets the leave
        // state.
        Assert.Equal(new[] { NextRoomsUIBUttonState.Default, NextRoomsUIBUttonState.Leave }, options.Select(o => o.ButtonState));
        Assert.Equal("Test_Ask_Option", options[0].transform.Find("nextRoomsButtonText").GetComponent<TMP_Text>().text);
        // The press runs the mapped action synchronously, with no frame in between.
        options[0].OnPointerDown();
        Assert.True(asked);
    }

    [Fact]
    public void FinishingTheBrokenCircuitsInSketchyCompletesTheirPuzzle()
    {
        EngineLoop.Reset();
        var puzzle = StartPuzzle<DEPuzzleBrokenCircuitsA>(DEPuzzleId.BrokenCircuitsA);
        try
        {
            // Finishing the B drawing does not count for puzzle A; only A's path clears it.
            DESketchyEvent.Sender.SendFinishBrokenCircuits("janitorCloset/brokenCircuits_B.skt");
            EngineLoop.RunFrames(10);
            Assert.False(SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA));

            DESketchyEvent.Sender.SendFinishBrokenCircuits("janitorCloset/brokenCircuits_A.skt");
            Assert.True(EngineLoop.RunUntil(() => SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA), 120));
        }
        finally
        {
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void NavigatingToTheHelpUsFindPageCountsAsVisitingIt()
    {
        var puzzle = StartPodiumEnd();
        try
        {
            // The flag is checked straight after each send, so it is set synchronously, and only
            // by the second address.
            DEWebSurferEvent.Sender.SendDidNavigateToUrlEvent("nextsocial.com");
            Assert.False(CavePersistenceRepository.Instance.GetHasVisitedHelpUsFind());

            DEWebSurferEvent.Sender.SendDidNavigateToUrlEvent("helpusfind.com/021299mfs");
            Assert.True(CavePersistenceRepository.Instance.GetHasVisitedHelpUsFind());
        }
        finally
        {
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void SelectingTheLastEntryInTheMainChronologAfterAnotherWindowStillPlaysTheChapterEnd()
    {
        var puzzle = StartPodiumEnd();
        // The spawner and cutscene controller are created after the puzzle. The first selection
        // below happens with no chronolog window open.
        NewObject<WindowSpawnerController>("WindowSpawnerController", WindowPrefabs.Fill);
        NewObject<CutsceneController>("CutsceneController", c => Set(c, "playableDirector", c.gameObject.AddComponent<PlayableDirector>()));
        try
        {
            DEChronologEvent.Sender.SendEntrySelectedEvent("outside/01-24-1998.res", ChronologUser.Halibut);
            var chronolog = WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Chronolog, "soft_Chronolog")).GetAwaiter().GetResult();
            EngineLoop.Step();

            // Selected again from the open window, the cutscene uses that window as its last
            // spawned cutscene object.
            DEChronologEvent.Sender.SendEntrySelectedEvent("outside/01-24-1998.res", ChronologUser.Halibut);
            Assert.Same(chronolog.gameObject, CutsceneController.LastSpawnedCutsceneGameObject);
        }
        finally
        {
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void OnlyTheChatAddressLocksTheBrowserInTheEpilogue()
    {
        EngineLoop.Reset();
        // Boots the Guppy desktop so the browser window can be spawned from it.
        Assert.True(Boot(DEScene.GuppyDesktop));
        var puzzle = StartPuzzle<DEPuzzleEpilogue>(DEPuzzleId.G_Epilogue);
        try
        {
            var browser = WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Browser)).GetAwaiter().GetResult();
            EngineLoop.Step();
            var address = browser.GetComponentInChildren<ToolbarAddressController>().addressBarInput;

            // An empty submit leaves the browser closable; only the chat address locks it.
            address.text = "";
            address.onSubmit.Invoke(address.text);
            EngineLoop.Step();
            Assert.True(browser.IsClosable);

            address.text = "nextsocial.com/chats/id/m4xl0v3l4c3";
            address.onSubmit.Invoke(address.text);
            EngineLoop.Step();
            Assert.False(browser.IsClosable);
        }
        finally
        {
            puzzle.OnDestroy();
        }
    }

    [Fact]
    public void ColorLensFilterUpdateReachesTheLensCamera()
    {
        EngineLoop.Reset();
        var lensCamera = NewObject<ColorLensCameraController>("ColorLensCamera", c => Wire(c));
        var camera = lensCamera.GetComponentInChildren<Camera>();
        // Each value is a single-bit mask for its named layer. ANDing the culling mask with both
        // bits isolates just these two.
        int red = 1 << LayerMask.NameToLayer("RedMaskImg"), excludeRed = 1 << LayerMask.NameToLayer("ExcludeRedMask");

        DEColorLensEvent.Sender.SendFilterUpdate(ColorLensFilter.Red);
        // Red turns the red layer on and the exclude-red layer off; None does the opposite.
        Assert.Equal(red, camera.cullingMask & (red | excludeRed));

        DEColorLensEvent.Sender.SendFilterUpdate(ColorLensFilter.None);
        Assert.Equal(excludeRed, camera.cullingMask & (red | excludeRed));
    }

    [Fact]
    public void ANewUserStartsPizarrosSystemTipsFromTheFirst()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        var pizarro = NewObject<PizarroFactory>("PizarroFactory");
        // The private index is preset to 2 so a reset can be seen. Switching the current user
        // alone brings it back to 0, which is read through reflection.
        Set(pizarro, "currentSystemTipIndex", 2);

        SaveDataManager.Instance.SetCurrentUser(DEUser.Maximus);

        Assert.Equal(0, typeof(PizarroFactory).GetField("currentSystemTipIndex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pizarro));
    }

    [Fact]
    public void DirectionalInteractableIsFoundWhenThePlayerFacesIt()
    {
        EngineLoop.Reset();
        var player = NewObject<PlayerInteractionController>("Player", c => Wire(c));
        var splatter = NewObject<BloodSplatterController>("BloodSplatter", c => Set(c, "hasDialogue", false));
        splatter.gameObject.AddComponent<BoxCollider>();
        // The splatter sits 2 units along +z, the direction an unrotated transform faces. A half
        // turn about y puts it behind the player, and nothing is found.
        splatter.transform.position = new Vector3(0, 0, 2);
        player.ActivateCheckForInteractions();
        EngineLoop.RunFrames(10);
        Assert.Same(splatter, player.GetCurrentInteractable());

        player.transform.rotation = Quaternion.Euler(0, 180, 0);
        EngineLoop.RunFrames(10);
        Assert.Null(player.GetCurrentInteractable());
    }

    [Fact]
    public void NosShellFileIsReadWithItsOwnConverter()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        NewObject<FileFactory>("FileFactory");
        // The file's data holds only noCloseMode. StartupCommand is not in the JSON, so its value
        // comes from reading the file as DENosShell.
        WriteDirectory(DEUser.Maximus, "shells", "{\"filename\":\"boot\",\"type\":\".nsh\",\"parentDirectoryID\":\"shells\",\"data\":{\"noCloseMode\":true}}");

        DEDirectory shells = null;
        // ContinueWith stores the directory, and Run waits until that continuation has finished.
        Run(FileIO.ReadDirectoryFromIDAsync("shells", DEUser.Maximus).ContinueWith(directory => { shells = directory; }));

        var shell = Assert.IsType<DENosShell>(Assert.Single(shells.fileList).data);
        Assert.Equal("bootcopy", shell.StartupCommand);
        Assert.True(shell.NoCloseMode);
    }

    [Fact]
    public void MazeScreenSaverStopsTheMusicItPlays()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        SaveDataManager.Instance.SetCurrentUser(DEUser.Maximus);
        // The save flag is set before the maze controller exists.
        NextRoomsPersistenceRepository.Instance.SetPlayerLockedInScreenSaverMaze(true);
        NewObject<AudioController>("AudioController", c => c.gameObject.AddComponent<FMODEvents>());
        NewObject<InputController>("InputController");
        var music = NewObject<MusicManager>("MusicManager");
        NewObject<TaskbarController>("Taskbar");
        var maze = NewObject<MazeScreenSaverController>("MazeScreenSaver", c => Wire(c));
        EngineLoop.Step();

        maze.ActivateScreenSaver();
        EngineLoop.RunFrames(5);
        // Playing and stopping are both checked on the aquarium screen saver's track.
        Assert.Equal(MusicPlayerState.Playing, music.GetSoftwareTrackState(DESoftwareType.AquariumScreenSaver));

        maze.DeactivateScreenSaver();
        EngineLoop.RunFrames(5);
        Assert.Equal(MusicPlayerState.Stopped, music.GetSoftwareTrackState(DESoftwareType.AquariumScreenSaver));
    }

    [Fact]
    public void DeadBodyCanBeReachedOnceItsNextRoomsCutsceneEnds()
    {
        EngineLoop.Reset();
        Run(NewObject<SaveDataManager>("SaveDataManager").Initialize());
        // The body has hasDialogue off, and its collider starts disabled.
        var body = NewObject<DeadBodyController>("DeadBody", c => Set(Wire(c), "hasDialogue", false));
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        timeline.CreateTrack<PlayableTrack>().CreateClip<AnimatorBoolClip>().duration = 1;
        var cutscenes = NewObject<NextRoomsCutsceneController>("NextRoomsCutscenes", c =>
        {
            Set(c, "playableDirector", c.gameObject.AddComponent<PlayableDirector>());
            // DirectorWrapMode.None lets the director stop at the end of the 1-second clip instead
            // of looping or holding.
            Set(c, "nextRoomCutsceneTimelines", new Dictionary<DENextRoomCutscene, DENextRoomCutsceneTimeline>
                { [DENextRoomCutscene.JanitorClosetDeadBody] = new() { playableAsset = timeline, directorWrapMode = DirectorWrapMode.None } });
        });
        EngineLoop.Step();
        var collider = body.GetComponentInChildren<Collider>();
        Assert.False(collider.enabled);

        cutscenes.PlayCutscene(DENextRoomCutscene.JanitorClosetDeadBody);
        // Still disabled 30 frames in, while the clip plays. It becomes enabled within 120 more
        // frames, once the clip ends.
        EngineLoop.RunFrames(30);
        Assert.False(collider.enabled);

        Assert.True(EngineLoop.RunUntil(() => collider.enabled, 120));
    }
}
