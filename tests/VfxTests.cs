/*
 * Boots a desktop through Parts.BootDesktop, Boot or a bare EngineLoop.Reset, then calls
 * controller methods, sends tower events or runs dev-console commands, and checks the effects'
 * components and saved data. Global<T> reads the one component of a given type from the global
 * controller's volume profile, and most facts compare those components' active flags and parameter
 * values after each call. xUnit creates a new instance for each fact and disposes it afterwards,
 * so every fact gets its own data folder from DataKit. The daemon facts rely on EngineLoop.Reset
 * keeping that folder.
 */
using DavidFDev.DevConsole;
using Event.Tower;
using Models;
using OS;
using OS.Daemon;
using OS.PostProcessing;
using OS.PostProcessing.Ripple;
using OS.PostProcessing.SafeMode;
using OS.ScreenSaver;
using Program;
using Program.FileExplorer;
using Progress;
using Progress.Puzzles;
using Progress.SaveData.Tower;
using StringConstants;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Windows;
using Xunit;
using static Host.BootScene;
using static Host.SceneParts;
using Object = UnityEngine.Object;

namespace Tests;

// The screen effects: the global post-processing volume driven by the display settings and the game's glitches, its copy in
// screen saver scenes, the tower's ripple, the desktop glitch levels and the daemon's metrics, over the booted desktop (host/BootScene).
public class VfxTests : IDisposable
{
    private readonly string dataFolder = DataKit.NewDataFolder();

    /// <summary>
    /// Drops this fact's data folder and resets the settings once the fact ends.
    /// </summary>
    public void Dispose() => DataKit.DropDataFolders(new[] { dataFolder }, resetSettings: true);

    /// <summary>
    /// Single throws unless the profile holds exactly one component of type T, and IsAssignableFrom
    /// asserts the type and returns it cast.
    /// </summary>
    private static T Global<T>() where T : VolumeComponent =>
        Assert.IsAssignableFrom<T>(Parts.Get<Volume>(PostProcessingVFXController.Instance, "postProcessVolume").profile.components.Single(c => c is T));

    // ---- the global volume ----

    [Fact]
    public void DisplaySettingsSwitchTheCrtFilterWithItsLensDistortionAndFilmGrainOnTheGlobalVolume()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);
        var (crt, lens, grain) = (Global<CRTFilterVolume>(), Global<LensDistortion>(), Global<FilmGrain>());
        Assert.True(crt.active && lens.active && grain.active);
        // These are the filter's starting values with every display setting on.
        Assert.Equal((0.0005f, 0.15f, 0.564f), (crt.chromaticOffset.value, crt.scanlineContrast.value, crt.curvature.value));
        var panel = ControlPanelController.Instance;

        // Turning off lens distortion also changes the CRT curvature, from 0.564 to 0.5.
        Parts.Run(panel.SetLensDistortionEnabled(false));
        Assert.Equal((false, 0.5f), (lens.active, crt.curvature.value));
        // Turning off the CRT filter switches off all three components and records the
        // RemovedCRTFilter daemon metric.
        Parts.Run(panel.SetCRTFilterEnabled(false));
        Assert.False(crt.active || lens.active || grain.active);
        Assert.Equal(true, DaemonSystemDataController.GetData(DEDaemonMetric.RemovedCRTFilter));

        // Back on, the filter brings film grain along, but not the lens distortion that its own setting keeps off.
        Parts.Run(panel.SetCRTFilterEnabled(true));
        Assert.Equal((true, false, true), (crt.active, lens.active, grain.active));
        // Turning off scanlines and chromatic offset sets their values to 0 rather than
        // deactivating the filter.
        Parts.Run(panel.SetScanlinesEnabled(false));
        Parts.Run(panel.SetChromaticOffsetEnabled(false));
        Parts.Run(panel.SetFilmGrainEnabled(false));
        Assert.Equal((0f, 0f, false), (crt.chromaticOffset.value, crt.scanlineContrast.value, grain.active));
    }

    // The host's screen saver scene, with its own volume, as its SS_PostProcessingVFXController expects.
    private static SS_PostProcessingVFXController ScreenSaverScene()
    {
        // Builds the host's screen saver scene, then an object whose volume holds the three filter
        // components. The volume is stored in the controller's private postProcessVolume field.
        BuildScreenSaverScene();
        return NewObject<SS_PostProcessingVFXController>("PostProcessing", vfx =>
        {
            var volume = vfx.gameObject.AddComponent<Volume>();
            volume.profile.Add<CRTFilterVolume>();
            volume.profile.Add<LensDistortion>();
            volume.profile.Add<FilmGrain>();
            Set(vfx, "postProcessVolume", volume);
        });
    }

    [Fact]
    public void AScreenSaverSceneTakesTheDesktopsFilterSettingsWhenLoadedAndFollowsLaterChanges()
    {
        // Registers a builder under the screen saver scene's name, so loading the Stardust saver
        // runs ScreenSaverScene.
        Parts.BootDesktop(DEScene.HalibutDesktop, () => SceneManager.RegisterScene("Screensaver_" + DEScreenSaver.Stardust, _ => ScreenSaverScene()));
        var panel = ControlPanelController.Instance;
        // These settings are changed before the screen saver exists, to show that it copies them
        // when it loads.
        Parts.Run(panel.SetScanlinesEnabled(false));
        Parts.Run(panel.SetFilmGrainEnabled(false));

        Parts.Run(panel.SetScreenSaver(DEScreenSaver.Stardust));
        var volume = Parts.Get<Volume>(Object.FindObjectOfType<SS_PostProcessingVFXController>(), "postProcessVolume").profile;
        volume.TryGet(out CRTFilterVolume crt);
        volume.TryGet(out LensDistortion lens);
        volume.TryGet(out FilmGrain grain);
        // The copy matches the desktop settings: scanline contrast is 0 and film grain is off,
        // while the CRT filter and lens distortion stay on.
        Assert.Equal((true, true, false), (crt.active, lens.active, grain.active));
        Assert.Equal((0.0005f, 0f, 0.564f), (crt.chromaticOffset.value, crt.scanlineContrast.value, crt.curvature.value));

        // Changes made after loading still reach the screen saver's volume.
        Parts.Run(panel.SetCRTFilterEnabled(false));
        Assert.False(crt.active || lens.active);
        Parts.Run(panel.SetLensDistortionEnabled(false));
        Assert.Equal(0.5f, crt.curvature.value);
    }

    [Fact]
    public void AGlitchActionDistortsTheScreenForItsDurationAndTheTitleCanSwitchEveryGlitchOff()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);
        var (distortion, blur) = (Global<LimitlessGlitch8>(), Global<Limitless_Glitch1>());
        // Both glitches start off, so any activation below comes from the glitch action.
        distortion.active = blur.active = false;

        var glitch = new DEPlayGlitchEffect();
        // Sets the action's private fields: half a second of glitch, plus the horizontal blur.
        Set(glitch, "glitchDuration", 0.5f);
        Set(glitch, "withHorizontalBlurDistortion", true);
        DECoroutineRunner.Instance.StartCoroutine(glitch.Execute());
        // Both effects turn on as soon as the coroutine starts.
        Assert.True(distortion.active && blur.active);
        // After 20 frames the glitch is still on, and after 40 frames both effects are off.
        EngineLoop.RunFrames(20);
        Assert.True(distortion.active);
        EngineLoop.RunFrames(20);
        Assert.False(distortion.active || blur.active);

        var vfx = PostProcessingVFXController.Instance;
        vfx.TriggerMegaGlitchWithDuration(0.2f);
        vfx.SetTvStaticActive(true);
        vfx.SetRgbDistortionActive(true);
        vfx.ToggleStopHorizontalGlitchDistortion(true);
        // Stopping the horizontal glitch distortion sets the distortion's speed to 0.
        Assert.Equal(0f, distortion.Speed.value);
        // DisableAllLimitlessGlitchEffects turns off the static, RGB and mega glitch effects
        // started just above.
        vfx.DisableAllLimitlessGlitchEffects();
        Assert.False(Global<LimitlessGlitch18>().active || Global<LimitlessGlitch20>().active || Global<LimitlessGlitch17>().active);
    }

    [Fact]
    public void RippleAndSafeModeVolumesTakeTheirSettingsAndSwitch()
    {
        Parts.BootDesktop(DEScene.HalibutDesktop);
        var vfx = PostProcessingVFXController.Instance;

        // The ripple takes the center, amount, speed, strength and tint as given. Turning the
        // ripple off only deactivates it and keeps those values.
        vfx.SetRippleVolumeSettings(new Vector2(0.2f, 0.8f), 12f, 3f, 0.5f, Color.red);
        vfx.SetRippleDistortionActive(false);
        var ripple = Global<RippleVolume>();
        Assert.Equal((12f, 3f, 0.5f), (ripple.rippleAmount.value, ripple.rippleSpeed.value, ripple.rippleStrength.value));
        Assert.Equal((new Vector2(0.2f, 0.8f), Color.red, false), (ripple.rippleCenter.value, ripple.tintColor.value, ripple.active));

        // The six safe-mode values map by position to the volume's parameters.
        vfx.SetSafeModeVolumeSettings(1f, 2f, 3f, new Vector2(4f, 5f), 6f, new Vector2(7f, 8f));
        vfx.SetSafeModeActive(true);
        var safeMode = Global<SafeModeVolume>();
        Assert.Equal((1f, 2f, 3f, 6f), (safeMode.ColorFuckUpStrength.value, safeMode.ColorFuckUpSpeed.value, safeMode.ScreenTearStrength.value, safeMode.ScreenTearSpeed.value));
        Assert.Equal((new Vector2(4f, 5f), new Vector2(7f, 8f)), (safeMode.XYMultiplier.value, safeMode.ScreenTearOffset.value));
        // Switching safe mode changes both the component's active flag and its On parameter.
        Assert.True(safeMode.active && safeMode.On.value);
        vfx.SetSafeModeActive(false);
        Assert.False(safeMode.active || safeMode.On.value);
    }

    // ---- the tower's ripple ----

    [Fact]
    public void TheTowerRippleEventSwitchesTheTowerVolumesRipple()
    {
        // Starts from a bare engine with no desktop. The tower object stays inactive while its
        // component gets the volume, so the component's startup sees the field already set when
        // the object is activated.
        EngineLoop.Reset();
        var tower = new GameObject("TowerDaemonVFX");
        tower.SetActive(false);
        var volume = tower.AddComponent<Volume>();
        var ripple = volume.profile.Add<RippleVolume>();
        Set(tower.AddComponent<TowerDaemonVFX>(), "postProcessVolume", volume);
        tower.SetActive(true);

        DETowerEvent.Sender.SendActivateTowerRipple(false);
        Assert.False(ripple.active);
        // A loaded tower section does not switch the ripple on by itself.
        DETowerEvent.Sender.SendHasLoadedTowerSectionEvent();
        Assert.False(ripple.active);
        DETowerEvent.Sender.SendActivateTowerRipple(true);
        Assert.True(ripple.active);

        // After the object is destroyed and a step has run, tower events no longer reach it, so
        // the ripple stays as it was.
        Object.Destroy(tower);
        EngineLoop.Step();
        DETowerEvent.Sender.SendActivateTowerRipple(false);
        Assert.True(ripple.active);
    }

    // ---- the desktop glitch ----

    private static float GlitchValue(Material material) => material.GetFloat(Shader.PropertyToID("_GlitchLevel"));

    [Fact]
    public void GuppysHalibutDesktopGlitchesItsWallpaperAtTheSavedLevelAndTheLevelCommandChangesIt()
    {
        // Guppy crosses from Max's desktop to Halibut's through its shortcut.
        Parts.BootDesktop(DEScene.MaxDesktop);
        // Level 2 is saved before the crossing, so the glitched desktop should start at that
        // level.
        GuppyPersistenceRepository.Instance.SetDesktopGlitchLevel(2);
        var shortcut = new DEShortcut(DESoftwareType.HalibutDesktop);
        // The shortcut's file points back at the shortcut as its data, and it is opened inside a
        // frame.
        shortcut.file = new DEFile { filename = "Halibut", type = DEFileType.shortcut, parentDirectoryID = FileSysConstants.DesktopDirectory, data = shortcut };
        DataKit.InFrame(() => shortcut.OpenFileAction(new WindowRecipe(DESoftwareType.HalibutDesktop)));
        // Waits up to 600 frames for the current glitch controller to be on the same object as a
        // DesktopBootstrapper.
        Assert.True(EngineLoop.RunUntil(() => DesktopGlitchController.Current && DesktopGlitchController.Current.GetComponent<DesktopBootstrapper>(), 600),
            "the glitched desktop did not start its glitch");
        Assert.Equal(DEUser.GHalibut, SaveDataManager.Instance.GetCurrentUser());
        // The host's wallpaper material, glitch profile and localized wallpaper.
        var desktop = Object.FindObjectOfType<DesktopBootstrapper>();
        // Reads the wallpaper material and glitch profile from the bootstrapper's fields.
        var (wallpaper, profile) = (Parts.Get<Material>(desktop, "gHalibutWallpaperMaterial"), Parts.Get<DesktopGlitchProfileSO>(desktop, "glitchProfile"));
        var sweaters = LocalizationSettings.AssetDatabase.GetLocalizedAssetAsync<Sprite>("ImageFiles", "wallpaper_sweaters").Result;
        var shown = desktop.GetComponentInParent<Canvas>().transform.Find("BackgroundImage").GetComponent<UnityEngine.UI.Image>().material;
        // The displayed image uses a separate material instance, and the glitch level is written
        // to that instance.
        Assert.NotSame(wallpaper, shown);
        Assert.Equal(profile.GetConfig(2).materialGlitchValue, GlitchValue(shown));
        Assert.Same(sweaters.texture, shown.GetTexture(Shader.PropertyToID("_Wallpaper_2")));
        var (staticDistortion, chromatic) = (Global<LimitlessGlitch6>(), Global<LimitlessGlitch7>());
        // At level 2 the static distortion glitch appears and then ends on its own within 60
        // frames.
        Assert.True(EngineLoop.RunUntil(() => staticDistortion.active, 120), "no glitch popped at level 2");
        Assert.True(EngineLoop.RunUntil(() => !staticDistortion.active, 60), "the glitch did not end");

        // Asking for level 7 stores 3 and applies level 3's material value, and at that level the
        // chromatic glitch appears instead of the static one.
        Assert.True(DevConsole.RunCommand("setdeskglitch 7"));
        Assert.Equal((profile.GetConfig(3).materialGlitchValue, 3), (GlitchValue(shown), GuppyPersistenceRepository.Instance.GetDesktopGlitchLevel()));
        Assert.True(EngineLoop.RunUntil(() => chromatic.active, 120), "no glitch popped at level 3");
        Assert.False(staticDistortion.active);

        // Level 0 restores the base material value, and no glitch appears over the next 60 frames.
        Assert.True(DevConsole.RunCommand("setdeskglitch 0"));
        Assert.Equal(profile.GetConfig(0).materialGlitchValue, GlitchValue(shown));
        EngineLoop.RunFrames(60);
        Assert.False(chromatic.active || staticDistortion.active);
    }

    // ---- the daemon's metrics ----

    private static string DaemonFile => Path.Combine(Application.persistentDataPath, FileSysConstants.DaemonDataFilepath, FileSysConstants.DaemonDataFileID + ".json");

    /// <summary>
    /// Waits up to 120 frames for the daemon file to exist and contain the given JSON fragment.
    /// </summary>
    private static void AwaitDaemonFile(string holding) =>
        Assert.True(EngineLoop.RunUntil(() => File.Exists(DaemonFile) && File.ReadAllText(DaemonFile).Contains(holding), 120), "the daemon data was not written");

    [Fact]
    public void TheDaemonCountsEveryBootAcrossRestartsAndItsReportSaysHowMany()
    {
        EngineLoop.Reset();
        Assert.True(Boot(DEScene.HalibutDesktop));
        // The first boot in a new data folder counts as 1, and the count is written to the daemon
        // file.
        Assert.Equal(1, Convert.ToInt32(DaemonSystemDataController.GetData(DEDaemonMetric.TimesOSBootedUp)));
        AwaitDaemonFile("\"TimesOSBootedUp\":1");

        // Reset keeps the data folder, so the second boot reads the saved count and raises it to
        // 2. The dmp command then reports that count.
        EngineLoop.Reset(); // the same data folder: the count goes on
        Assert.True(Boot(DEScene.HalibutDesktop));
        Assert.Equal(2, Convert.ToInt32(DaemonSystemDataController.GetData(DEDaemonMetric.TimesOSBootedUp)));
        var report = Front.Log(() => Assert.True(DevConsole.RunCommand("dmp TimesOSBootedUp")));
        Assert.Contains("Booted up computer 2 times", report);
    }

    [Fact]
    public void PuzzleTimesComeBackFromTheSavedDaemonDataAndUncapturedMetricsReportAnErrorOrNothing()
    {
        EngineLoop.Reset();
        // Initialize with no saved data leaves HintsAsked uncaptured. Without errors the metric
        // reads as null, and with errors it returns an error string whose length alone is
        // compared.
        DaemonSystemDataController.Initialize();
        Assert.Null(DaemonSystemDataController.GetStringifyDaemonSysMetric(DEDaemonMetric.HintsAsked, enabledErrors: false));
        Assert.Equal("ERROR - M!$SING#CAPTUR3D DAT4 FR@M METRIC".Length, DaemonSystemDataController.GetStringifyDaemonSysMetric(DEDaemonMetric.HintsAsked).Length);

        // The puzzle times are edited in the returned dictionary and then captured as a whole.
        var times = DaemonSystemDataController.GetPuzzleTimeSpentDictionary();
        times[DEPuzzleId.PRT1] = 1500f;
        times[DEPuzzleId.M_Arcade] = 2000f;
        DaemonSystemDataController.CaptureData(DEDaemonMetric.TimeSpentOnPuzzles, times);
        // Two increments of the same metric save a count of 2.
        DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.HintsAsked);
        DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.HintsAsked);
        AwaitDaemonFile("\"HintsAsked\":2");

        // Initializing again reads the puzzle times back from the saved file.
        DaemonSystemDataController.Initialize();
        Assert.Equal(new Dictionary<DEPuzzleId, float> { [DEPuzzleId.PRT1] = 1500f, [DEPuzzleId.M_Arcade] = 2000f },
            DaemonSystemDataController.GetPuzzleTimeSpentDictionary());
        // The report divides the stored values by 1000, so 1500 gives "1.5 Seconds". PRT1 is shown
        // as "Tutorial 1", while M_Arcade is shown as "Unknown Puzzle".
        Assert.Equal("Time taken to complete puzzle: Tutorial 1 was 1.5 Seconds\nTime taken to complete puzzle: Unknown Puzzle was 2 Seconds",
            DaemonSystemDataController.GetStringifyDaemonSysMetric(DEDaemonMetric.TimeSpentOnPuzzles));
        // With errors disabled, the full output lists only captured metrics, hints first and then
        // puzzle times.
        Assert.Equal(new[] { "2 hints asked", DaemonSystemDataController.GetStringifyDaemonSysMetric(DEDaemonMetric.TimeSpentOnPuzzles) },
            DaemonSystemDataController.GetFullStringifyDaemonSystemOutput(enabledErrors: false));
    }
}
