/*
 * Tests game services on the test engine loop: a debug console command, keyboard input routed to
 * OS events, desktop and software music tracks, audio bus volumes taken from settings, the debug
 * menu in a release build, and Steam achievements while Steam is not running. Front is the shared
 * helper. Fresh gives each test a new temp data folder and a reset engine, and it clears the
 * chapter repositories' static instances through reflection. Await and InFrame step EngineLoop so
 * that async game code moves forward, and Log captures console output for asserts. Every test here
 * calls Front.Fresh first, then boots a scene or creates objects, steps frames and checks state.
 */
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
    /// <summary>
    /// The current test's folder, kept in a static so that the next Fresh call can delete it.
    /// </summary>
    private static string dataFolder;

    /// <summary>Resets the engine over an empty data folder (the previous test's is deleted); the chapter repositories (plain statics) are dropped, to load anew.</summary>
    public static void Fresh()
    {
        var previous = dataFolder;
        // The "N" format gives 32 hex digits with no hyphens, so each test gets a folder name of
        // its own under the temp path.
        dataFolder = Path.Combine(Path.GetTempPath(), "t-front-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        // The variable is set before EngineLoop.Reset so that the reset engine takes the new
        // folder as its persistent data path.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataFolder);
        EngineLoop.Reset();
        // The old folder is deleted only after the engine has been reset onto the new one.
        try { if (previous != null) Directory.Delete(previous, true); }
        catch (IOException) { } // a write of the previous test still going on: the folder stays in the temp folder
        // Each repository's private static "instance" is set to null so that the next access
        // builds a new one from the new folder. The ! turns a missing field into an immediate
        // NullReferenceException instead of a silent skip.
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
        // The delegate is declared first so that the lambda can refer to itself when it
        // unsubscribes.
        Action run = null;
        run = () =>
        {
            // It unsubscribes before the action runs, so the action runs exactly once, in this
            // frame, even if later frames are stepped.
            EngineLoop.EarlyUpdate -= run;
            action();
        };
        EngineLoop.EarlyUpdate += run;
        // One Step is one frame. Any work the action awaits resumes on the later frames that the
        // caller steps.
        EngineLoop.Step();
    }

    /// <summary>A SaveDataManager with its data loaded (a new save in the fresh folder).</summary>
    public static SaveDataManager Saves()
    {
        var saves = Host.SceneParts.NewObject<SaveDataManager>("SaveDataManager");
        // Initialize returns a UniTask, so Await steps the loop until it is no longer pending.
        Await(saves.Initialize());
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

    /// <summary>
    /// Resolves an FMOD event path, such as "event:/Music/GoIn", into the EventReference that the
    /// FMODEvents fields take.
    /// </summary>
    public static EventReference Event(string path) => EventReference.Find(path);
}

public class ServicesTests
{
    /// <summary>
    /// Records the type of each OS event in the order it arrives, so tests can count or look for a
    /// type.
    /// </summary>
    private class OSEvents : IDESubscriber<DEOSEvent>
    {
        public readonly List<DEOSEventType> Received = new();
        public void ReceiveMessage(DEOSEvent message) => Received.Add(message.OSEventType);
    }

    /// <summary>
    /// Reads the volume an FMOD bus is currently set to, given a path such as "bus:/SFX".
    /// </summary>
    private static float Bus(string path)
    {
        RuntimeManager.GetBus(path).getVolume(out var volume);
        return volume;
    }

    /// <summary>
    /// The started list is expected to print as " ..." and the cleared list to hold only P1Inanna,
    /// each under its heading. RunCommand must return true for the command to count as run.
    /// </summary>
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
        Assert.True(Host.BootScene.Boot(DEScene.TitleScreen));
        var input = InputController.Instance;
        var events = new OSEvents();
        // The subscriber is removed in the finally block because the observer instance is shared
        // across tests.
        DEOSObserver.Instance.AddSubscriber(events);
        try
        {
            DESceneUtils.LoadScene(DEScene.Login);
            // One step after loading lets the login scene become active before the key action is
            // triggered.
            EngineLoop.Step();
            Assert.True(input.PlayerControls.Gameplay.KeyboardInput.Trigger());
            Assert.Equal(2, events.Received.Count(e => e == DEOSEventType.KeyboardInput)); // pressed and released

            // Loads the title screen through SceneManager by name; the events are then cleared so
            // that only the second trigger is checked.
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

    /// <summary>
    /// Builds an in-memory desktop track whose localisation key is just the id's name. The empty
    /// parameter list is given rather than left null.
    /// </summary>
    private static DEDesktopTrack Track(DETrackId id, ConditionContainer conditions)
    {
        var track = ScriptableObject.CreateInstance<DEDesktopTrack>();
        track.trackId = id;
        track.trackNameLocKey = id.ToString();
        track.triggerConditions = conditions;
        track.customParameters = new List<DETrackParameter>();
        return track;
    }

    /// <summary>
    /// Called with no arguments, it gives an empty list; GoIn uses this as its "needs nothing"
    /// condition set.
    /// </summary>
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
        Assert.True(Host.BootScene.Boot(DEScene.HalibutDesktop));
        // FMOD events are assigned to the music fields so that both tracks have something to play.
        FMODEvents.Instance.hal_pzl_1_bgm_cave = Front.Event("event:/Music/GoIn");
        FMODEvents.Instance.titleScreen = Front.Event("event:/Music/TitleScreen");
        // This condition requires P1Inanna cleared, and a fresh save has not cleared it, so
        // TitleScreenBootup is not eligible.
        var locked = new DEPuzzleCompletedCondition();
        Host.BootScene.Set(locked, "requiredCompletedPuzzles", new List<Progress.Puzzles.DEPuzzleId> { Progress.Puzzles.DEPuzzleId.P1Inanna });
        // The listener's track list is replaced so that the test alone decides which desktop
        // tracks exist.
        var listener = UnityEngine.Object.FindObjectOfType<DesktopTrackListener>();
        listener.halibutDesktopTracks = new List<DEDesktopTrack>
        {
            Track(DETrackId.GoIn, Conditions()),
            Track(DETrackId.TitleScreenBootup, Conditions(locked)),
        };
        return (MusicManager.Instance, AudioController.Instance);
    }

    [Fact]
    public void TrackTriggerPlaysTheUsersEligibleDesktopTrack()
    {
        Front.Fresh();
        var (music, audio) = Music();

        // The trigger is sent inside a frame, and two more frames let the music system start the
        // eligible track.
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
        // The GoIn instance still exists and reports paused, so the desktop track was paused
        // rather than stopped.
        audio.GetUserEventInstanceByTrackId(DETrackId.GoIn).Value.getPaused(out var paused);
        Assert.True(paused);

        // Stopping the software track should bring back GoIn, unpaused and in the Playing state.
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
        // The current values are saved and restored in finally because DESettingsProvider settings
        // are static and outlast Front.Fresh.
        var music = DESettingsProvider.MUSIC_VOLUME.GetValue();
        var sfx = DESettingsProvider.SFX_VOLUME.GetValue();
        var sfxMuted = DESettingsProvider.SFX_MUTED.GetValue();
        try
        {
            DESettingsProvider.MUSIC_VOLUME.ApplyValue(0.3f);
            DESettingsProvider.SFX_VOLUME.ApplyValue(0.8f);
            // SetNewValue returns a UniTask, so it is stepped to completion; ApplyValue is called
            // without waiting.
            Front.Await(DESettingsProvider.SFX_MUTED.SetNewValue(true));

            // The controller is created only after the settings are set, so the first bus checks
            // show it reads them when it starts.
            var audio = Host.SceneParts.NewObject<AudioController>("AudioController");
            audio.gameObject.AddComponent<FMODEvents>();
            Assert.Equal(0.3f, Bus("bus:/Music"));
            // The SFX bus is at 0 while muted even though SFX volume is 0.8.
            Assert.Equal(0f, Bus("bus:/SFX"));

            // Unmuting brings back the stored 0.8. A later music volume change reaches both the
            // controller's channel and the bus.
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
            // A finally block cannot step the loop here, so the mute restore is started with
            // Forget and is not awaited.
            DESettingsProvider.SFX_MUTED.SetNewValue(sfxMuted).Forget();
        }
    }

    [Fact]
    public void DebugMenuStaysClosedInAReleaseBuild()
    {
        Front.Fresh();
        Assert.True(Host.BootScene.Boot(DEScene.TitleScreen));
        var input = InputController.Instance;

        // This guard makes the test meaningful only in a release configuration; under a dev, QA,
        // debug or showcase build the assert fails at once.
        Assert.False(DEBuildConfig.IsBuildDevOrQa() || DEBuildConfig.IsDebugBuild() || BuildType.IsShowcase);
        // Both debug menu actions must fire, and after one step neither the menu window nor the
        // virtual cursor may exist.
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
        var service = Host.SceneParts.NewObject<SteamAchievementService>("SteamAchievementService");
        // Two frames let the service start up before it is used.
        EngineLoop.RunFrames(2);

        var log = Front.Log(() => service.UnlockAchievement(SteamAchievementsConstants.KojamiCodeOnTitleScreen));

        // Assert.Same shows the service registered itself as the Instance. The log must show the
        // not-initialized notice and no SetAchievement call, and the achievement must read as
        // locked.
        Assert.Same(service, SteamAchievementService.Instance);
        Assert.Contains("[SteamAchievementService] Steam is not initialized.", log);
        Assert.DoesNotContain("SetAchievement=", log);
        Assert.False(service.IsAchievementUnlocked(SteamAchievementsConstants.KojamiCodeOnTitleScreen));
    }
}
