using Audio;
using Cysharp.Threading.Tasks;
using DavidFDev.DevConsole;
using DebugMenu;
using DEInput;
using Event;
using FMODUnity;
using OS;
using OS.MusicManagement;
using Progress;
using System.Reflection;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Settings;
using SODefinitions.Puzzle;
using Steam;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Utils;
using Windows;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests;

/// <summary>What the title, login, terminal and service tests share: a fresh engine and data folder, the save data, the log.</summary>
internal static class Front
{
    private static string dataFolder;

    /// <summary>Resets the engine over an empty data folder (the previous test's is deleted); the chapter repositories (plain statics) are dropped, to load anew.</summary>
    public static void Fresh()
    {
        var previous = dataFolder;
        dataFolder = Path.Combine(Path.GetTempPath(), "t-front-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataFolder);
        EngineLoop.Reset();
        try { if (previous != null) Directory.Delete(previous, true); }
        catch (IOException) { } // a write of the previous test still going on: the folder stays in the temp folder
        foreach (var repository in new[] { typeof(CavePersistenceRepository), typeof(NextRoomsPersistenceRepository),
                     typeof(TowerPersistenceRepository), typeof(GuppyPersistenceRepository) })
            repository.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
    }

    /// <summary>Steps the loop until the task is done.</summary>
    public static void Await(Cysharp.Threading.Tasks.UniTask task, int maxFrames = 60) =>
        Assert.True(EngineLoop.RunUntil(() => task.Status != Cysharp.Threading.Tasks.UniTaskStatus.Pending, maxFrames), "the task did not finish");

    /// <summary>Runs the action inside the next frame, as the game's calls run in the player loop (async void work then
    /// continues on the loop, not on the test's context, which would wait for it).</summary>
    public static void InFrame(Action action)
    {
        Action run = null;
        run = () =>
        {
            EngineLoop.EarlyUpdate -= run;
            action();
        };
        EngineLoop.EarlyUpdate += run;
        EngineLoop.Step();
    }

    /// <summary>Registers a scene of the game (its objects made by build) and loads it, as the game's objects live in its scenes.</summary>
    public static void Scene(DEScene scene, Action build = null)
    {
        var name = DESceneUtils.GetSceneName(scene);
        SceneManager.RegisterScene(name, _ => build?.Invoke());
        SceneManager.LoadScene(name);
    }

    public static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>A window prefab of the OS (not yet interactable, as spawned windows start): canvas group, content, handle,
    /// close and minimize buttons, title and canvas.</summary>
    public static WindowController WindowPrefab(string name)
    {
        var root = EngineLoop.MarkAsPrefab(new GameObject(name));
        var window = root.AddComponent<WindowController>();
        var canvasGroup = root.AddComponent<CanvasGroup>();
        canvasGroup.interactable = false;
        Host.BootScene.Set(window, "canvasGroup", canvasGroup);
        Host.BootScene.Set(window, "appWindow", Child(root, "AppWindow"));
        Host.BootScene.Set(window, "windowHandle", Child(root, "Handle").AddComponent<Image>());
        Host.BootScene.Set(window, "closeButton", Child(root, "Close"));
        Host.BootScene.Set(window, "minimizeButton", Child(root, "Minimize"));
        window.windowTitle = Child(root, "Title").AddComponent<TextMeshProUGUI>();
        window.localWindowCanvas = root.AddComponent<Canvas>();
        return window;
    }

    public static GameObject WindowCanvas() => Make<Canvas>("WindowCanvas").gameObject;

    public static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    /// <summary>A SaveDataManager with its data loaded (a new save in the fresh folder).</summary>
    public static SaveDataManager Saves(DEUser user = DEUser.NotSet)
    {
        var saves = Make<SaveDataManager>("SaveDataManager");
        Await(saves.Initialize());
        if (user != DEUser.NotSet) saves.SetCurrentUser(user);
        return saves;
    }

    /// <summary>Runs the action with the console (Debug and DevConsole write there) captured; returns what was written.</summary>
    public static string Log(Action action)
    {
        var previous = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(previous); }
        return writer.ToString();
    }

    public static EventReference Event(string path) => EventReference.Find(path);
}

public class ServicesTests
{
    private class OSEvents : IDESubscriber<DEOSEvent>
    {
        public readonly List<DEOSEventType> Received = new();
        public void ReceiveMessage(DEOSEvent message) => Received.Add(message.OSEventType);
    }

    private static float Bus(string path)
    {
        RuntimeManager.GetBus(path).getVolume(out var volume);
        return volume;
    }

    [Fact]
    public void ProgressCheckCommandPrintsThePuzzlesOfTheSaveData()
    {
        Front.Fresh();
        Front.Saves().SetPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna);

        var log = Front.Log(() => Assert.True(DevConsole.RunCommand("pcheck")));

        Assert.Contains("StartedPuzzles: \n ...", log);
        Assert.Contains("ClearedPuzzles: \n P1Inanna", log);
    }

    [Fact]
    public void KeyboardInputReachesTheOSOnlyInScenesThatBindIt()
    {
        Front.Fresh();
        Front.Scene(DEScene.TitleScreen, () =>
        {
            Front.WindowCanvas();
            new GameObject("BIOSController");
        });
        Front.Make<AudioController>("AudioController").gameObject.AddComponent<FMODEvents>();
        var input = Front.Make<InputController>("InputController");
        EngineLoop.Step();
        var events = new OSEvents();
        DEOSObserver.Instance.AddSubscriber(events);
        try
        {
            Front.Scene(DEScene.Login, () => Front.WindowCanvas());
            EngineLoop.Step();
            Assert.True(input.PlayerControls.Gameplay.KeyboardInput.Trigger());
            Assert.Equal(2, events.Received.Count(e => e == DEOSEventType.KeyboardInput)); // pressed and released

            SceneManager.LoadScene(DESceneUtils.GetSceneName(DEScene.TitleScreen));
            EngineLoop.Step();
            events.Received.Clear();
            Assert.True(input.PlayerControls.Gameplay.KeyboardInput.Trigger());
            Assert.DoesNotContain(DEOSEventType.KeyboardInput, events.Received);
        }
        finally
        {
            DEOSObserver.Instance.DeleteSubscriber(events);
        }
    }

    private static DEDesktopTrack Track(DETrackId id, ConditionContainer conditions)
    {
        var track = ScriptableObject.CreateInstance<DEDesktopTrack>();
        track.trackId = id;
        track.trackNameLocKey = id.ToString();
        track.triggerConditions = conditions;
        track.customParameters = new List<DETrackParameter>();
        return track;
    }

    private static ConditionContainer Conditions(params DECondition[] conditions)
    {
        var container = ScriptableObject.CreateInstance<ConditionContainer>();
        container.conditions = conditions.ToList();
        return container;
    }

    // The audio and music systems of a desktop, with events for two tracks; the Halibut desktop lists a track
    // that needs P1Inanna cleared and one (GoIn) that needs nothing.
    private static (MusicManager music, AudioController audio) Music()
    {
        Front.Scene(DEScene.HalibutDesktop);
        Front.Saves(DEUser.Halibut);
        var audio = Front.Make<AudioController>("AudioController");
        var events = audio.gameObject.AddComponent<FMODEvents>();
        events.hal_pzl_1_bgm_cave = Front.Event("event:/Music/GoIn");
        events.titleScreen = Front.Event("event:/Music/TitleScreen");
        var music = Front.Make<MusicManager>("MusicManager");
        var locked = new DEPuzzleCompletedCondition();
        Host.BootScene.Set(locked, "requiredCompletedPuzzles", new List<Progress.Puzzles.DEPuzzleId> { Progress.Puzzles.DEPuzzleId.P1Inanna });
        var listener = Front.Make<DesktopTrackListener>("DesktopTrackListener");
        listener.halibutDesktopTracks = new List<DEDesktopTrack>
        {
            Track(DETrackId.GoIn, Conditions()),
            Track(DETrackId.TitleScreenBootup, Conditions(locked)),
        };
        return (music, audio);
    }

    [Fact]
    public void TrackTriggerPlaysTheUsersEligibleDesktopTrack()
    {
        Front.Fresh();
        var (music, audio) = Music();

        Front.InFrame(DETrackTriggerEvent.Sender.SendTrackTriggerEvent);
        EngineLoop.RunFrames(2);

        Assert.Equal(DETrackId.GoIn, music.GetPlayingTrackId());
        Assert.Equal(MusicPlayerState.Playing, music.GetState());
        Assert.True(audio.GetIsTrackPlaying(DETrackId.GoIn));
        Assert.False(audio.GetIsTrackPlaying(DETrackId.TitleScreenBootup));
    }

    [Fact]
    public void SoftwareTrackPausesTheDesktopTrackAndStoppingItResumesIt()
    {
        Front.Fresh();
        var (music, audio) = Music();
        Front.InFrame(DETrackTriggerEvent.Sender.SendTrackTriggerEvent);
        EngineLoop.RunFrames(2);

        Front.InFrame(() => music.PlaySoftwareMusicTrack(Program.DESoftwareType.MusicPlayer, DETrackId.TitleScreenBootup, "title"));
        EngineLoop.RunFrames(200); // the 3 s fade out, then the pause
        Assert.Equal(DETrackId.TitleScreenBootup, music.GetPlayingTrackId());
        Assert.True(audio.GetIsTrackPlaying(DETrackId.TitleScreenBootup));
        audio.GetUserEventInstanceByTrackId(DETrackId.GoIn).Value.getPaused(out var paused);
        Assert.True(paused);

        Front.InFrame(() => music.StopSoftwareTrack(Program.DESoftwareType.MusicPlayer));
        EngineLoop.RunFrames(2);
        Assert.Equal(DETrackId.GoIn, music.GetPlayingTrackId());
        Assert.Equal(MusicPlayerState.Playing, music.GetState());
        audio.GetUserEventInstanceByTrackId(DETrackId.GoIn).Value.getPaused(out paused);
        Assert.False(paused);
    }

    [Fact]
    public void AudioBusesTakeTheirVolumesAndMutesFromTheSettings()
    {
        Front.Fresh();
        var music = DESettingsProvider.MUSIC_VOLUME.GetValue();
        var sfx = DESettingsProvider.SFX_VOLUME.GetValue();
        var sfxMuted = DESettingsProvider.SFX_MUTED.GetValue();
        try
        {
            DESettingsProvider.MUSIC_VOLUME.ApplyValue(0.3f);
            DESettingsProvider.SFX_VOLUME.ApplyValue(0.8f);
            Front.Await(DESettingsProvider.SFX_MUTED.SetNewValue(true));

            var audio = Front.Make<AudioController>("AudioController");
            audio.gameObject.AddComponent<FMODEvents>();
            Assert.Equal(0.3f, Bus("bus:/Music"));
            Assert.Equal(0f, Bus("bus:/SFX"));

            Front.Await(DESettingsProvider.SFX_MUTED.SetNewValue(false));
            Assert.Equal(0.8f, Bus("bus:/SFX"));
            DESettingsProvider.MUSIC_VOLUME.ApplyValue(0.6f);
            Assert.Equal(0.6f, audio.GetAudioChannelVolume(AudioChannel.Music));
            Assert.Equal(0.6f, Bus("bus:/Music"));
        }
        finally
        {
            DESettingsProvider.MUSIC_VOLUME.ApplyValue(music);
            DESettingsProvider.SFX_VOLUME.ApplyValue(sfx);
            DESettingsProvider.SFX_MUTED.SetNewValue(sfxMuted).Forget();
        }
    }

    [Fact]
    public void DebugMenuStaysClosedInAReleaseBuild()
    {
        Front.Fresh();
        Front.Scene(DEScene.TitleScreen, () => Front.WindowCanvas());
        var input = Front.Make<InputController>("InputController");
        var window = EngineLoop.MarkAsPrefab(new GameObject("DebugMenuWindow"));
        var manager = new GameObject("DebugMenuManager");
        manager.SetActive(false);
        var debugMenu = manager.AddComponent<DebugMenuManager>();
        Host.BootScene.Set(debugMenu, "debugMenuWindow", window);
        Host.BootScene.Set(debugMenu, "virtualCursor", EngineLoop.MarkAsPrefab(new GameObject("VirtualCursor")));
        manager.SetActive(true);

        Assert.False(DEBuildConfig.IsBuildDevOrQa() || DEBuildConfig.IsDebugBuild() || BuildType.IsShowcase);
        Assert.True(input.PlayerControls.DebugMenu.OpenCloseMenu.Trigger());
        Assert.True(input.PlayerControls.DebugMenu.ShowcaseDebug.Trigger());
        EngineLoop.Step();

        Assert.Null(GameObject.Find("DebugMenuWindow(Clone)"));
        Assert.Null(GameObject.Find("VirtualCursor(Clone)"));
    }

    [Fact]
    public void AchievementsAreNeitherUnlockedNorReadWhileSteamIsNotRunning()
    {
        Front.Fresh();
        var service = Front.Make<SteamAchievementService>("SteamAchievementService");
        EngineLoop.RunFrames(2);

        var log = Front.Log(() => service.UnlockAchievement(SteamAchievementsConstants.KojamiCodeOnTitleScreen));

        Assert.Same(service, SteamAchievementService.Instance);
        Assert.Contains("[SteamAchievementService] Steam is not initialized.", log);
        Assert.DoesNotContain("SetAchievement=", log);
        Assert.False(service.IsAchievementUnlocked(SteamAchievementsConstants.KojamiCodeOnTitleScreen));
    }
}
