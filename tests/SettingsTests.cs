/*
 * Tests the settings system: default values, where each setting is saved on disk, fallback when
 * stored data is out of range or unreadable, per-user values, the control panel applying
 * wallpaper, theme and screen saver, and the Settings window's apply and cancel buttons. xUnit
 * builds one instance per test, so each test starts with its own data folder from DataKit, and
 * Dispose drops every folder the test added. Stored reads a settings JSON file back from disk so
 * that asserts can check the strings that were written. Desktop tests boot a scene through
 * Host.BootScene and step EngineLoop so that async work finishes.
 */
using DEInput;
using Desktop;
using Event;
using Models;
using Newtonsoft.Json;
using OS;
using OS.ScreenSaver;
using OS.Themes;
using OS.UI;
using Program;
using Program.Settings;
using Progress;
using Settings;
using SODefinitions.Themes;
using StringConstants;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Windows;
using Xunit;
using static Host.BootScene;
using static Host.SceneParts;

namespace Tests;

public class SettingsTests : IDisposable
{
    /// <summary>
    /// Extra folders a test creates are added to this list so that Dispose removes them as well.
    /// </summary>
    private readonly List<string> dataFolders = new() { DataKit.NewDataFolder() };

    public void Dispose() => DataKit.DropDataFolders(dataFolders, resetSettings: true);

    /// <summary>
    /// Points the engine back at an existing folder, unlike DataKit.NewDataFolder, and resets it so
    /// that the folder's files are read again.
    /// </summary>
    private static void UseDataFolder(string dir)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
        EngineLoop.Reset();
    }

    /// <summary>
    /// The cast assumes the key holds an enum setting of type T; with a mismatched type
    /// GetSettingFromKey gives null, as the float lookup of a theme key shows.
    /// </summary>
    private static EnumDESetting<T> Setting<T>(DESettingKey key, DEUser user) where T : Enum =>
        (EnumDESetting<T>)DESettingsProvider.GetSettingFromKey<T>(key, user);

    /// <summary>
    /// The path parts are joined under persistentDataPath. For example, (GameDataFileSysPath,
    /// "Maximus", UserSettingsFilePath, UserSettingsFileID + ".json") reaches Maximus's own
    /// settings file. Values come back as strings under keys such as "MasterVolume_1".
    /// </summary>
    private static Dictionary<string, string> Stored(params string[] path) =>
        JsonConvert.DeserializeObject<DEUserSettings>(File.ReadAllText(Path.Combine(new[] { Application.persistentDataPath }.Concat(path).ToArray()))).settings;

    [Fact]
    public void SettingsStartAtTheirDefaultsAndLoadBackWhatWasSaved()
    {
        EngineLoop.Reset();
        DataKit.Run(DESettingsProvider.LoadSettings());
        var maxTheme = Setting<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.Maximus);
        // The defaults are master volume 0.5, language en-US and the Maximus theme for Maximus.
        Assert.Equal((0.5f, "en-US", DEThemeId.Maximus), (DESettingsProvider.MASTER_VOLUME.GetValue(), DESettingsProvider.SELECTED_LANGUAGE.GetValue(), maxTheme.GetValue()));

        DataKit.Run(DESettingsProvider.MASTER_VOLUME.SetNewValue(0.3f));
        DataKit.Run(DESettingsProvider.SELECTED_LANGUAGE.SetNewValue("fr-FR"));
        DataKit.Run(maxTheme.SetNewValue(DEThemeId.Sea));
        DataKit.Run(DESettingsProvider.MAX_NPGWORDWRAP.SetNewValue(true));
        // The settings land in three files: master volume in the device file, language in the
        // general file, and theme and word wrap in Maximus's user file. Values are written as
        // strings, so 0.3 becomes "0.3", true becomes "True" and an enum is written by its name.
        Assert.Equal("0.3", Stored(FileSysConstants.DeviceSettingsDataFilepath, FileSysConstants.DeviceSettingsDataFileId + ".json")["MasterVolume_1"]);
        Assert.Equal("fr-FR", Stored(FileSysConstants.SaveDataPath, FileSysConstants.GeneralSettingsDataFileId + ".json")["SelectedLanguage_1"]);
        var maxSettings = Stored(FileSysConstants.GameDataFileSysPath, "Maximus", FileSysConstants.UserSettingsFilePath, FileSysConstants.UserSettingsFileID + ".json");
        Assert.Equal(("Sea", "True"), (maxSettings["CurrentDETheme_1"], maxSettings["NpgWordWrapEnabled_1"]));

        // Another save folder has only defaults; back on this one, the saved values load again.
        var saved = Application.persistentDataPath;
        // NewDataFolder switches the engine to an empty folder, as the defaults loaded next show.
        dataFolders.Add(DataKit.NewDataFolder());
        EngineLoop.Reset();
        DataKit.Run(DESettingsProvider.LoadSettings());
        // maxTheme was fetched before both reloads and still reports the current value, so
        // LoadSettings changes the values held by the setting objects rather than replacing them.
        Assert.Equal((0.5f, DEThemeId.Maximus), (DESettingsProvider.MASTER_VOLUME.GetValue(), maxTheme.GetValue()));
        UseDataFolder(saved);
        DataKit.Run(DESettingsProvider.LoadSettings());
        Assert.Equal((0.3f, "fr-FR", DEThemeId.Sea, true),
            (DESettingsProvider.MASTER_VOLUME.GetValue(), DESettingsProvider.SELECTED_LANGUAGE.GetValue(), maxTheme.GetValue(), DESettingsProvider.MAX_NPGWORDWRAP.GetValue()));
    }

    [Fact]
    public void StoredSettingsOutOfRangeOrUnreadableFallBackAndEachUserKeepsItsOwn()
    {
        EngineLoop.Reset();
        var deviceFolder = Path.Combine(Application.persistentDataPath, FileSysConstants.DeviceSettingsDataFilepath);
        Directory.CreateDirectory(deviceFolder);
        // The master volume is stored as "7", above its range, and SFX is a valid 0.25. The
        // general file that follows is not valid JSON.
        File.WriteAllText(Path.Combine(deviceFolder, FileSysConstants.DeviceSettingsDataFileId + ".json"), "{\"settings\":{\"MasterVolume_1\":\"7\",\"SFXVolume_1\":\"0.25\"}}");
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, FileSysConstants.SaveDataPath));
        File.WriteAllText(Path.Combine(Application.persistentDataPath, FileSysConstants.SaveDataPath, FileSysConstants.GeneralSettingsDataFileId + ".json"), "{ not json");

        DataKit.Run(DESettingsProvider.LoadSettings());

        // The 7 is brought down to 1, and the device file is rewritten with "1". The unreadable
        // general file leaves the language and the first-startup flag at their defaults.
        Assert.Equal((1f, 0.25f), (DESettingsProvider.MASTER_VOLUME.GetValue(), DESettingsProvider.SFX_VOLUME.GetValue()));
        Assert.Equal("1", Stored(FileSysConstants.DeviceSettingsDataFilepath, FileSysConstants.DeviceSettingsDataFileId + ".json")["MasterVolume_1"]);
        Assert.Equal(("en-US", true), (DESettingsProvider.SELECTED_LANGUAGE.GetValue(), DESettingsProvider.FIRST_TIME_STARTUP.GetValue()));

        // Setting Maximus's theme leaves Halibut's unchanged, and NotSet reads the Halibut theme
        // too.
        DataKit.Run(Setting<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.Maximus).SetNewValue(DEThemeId.Gothic));
        Assert.Equal(DEThemeId.Halibut, Setting<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.Halibut).GetValue());
        Assert.Equal(DEThemeId.Halibut, Setting<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.NotSet).GetValue());
        // Once GMaximus is logged in, the current-user lookup returns Maximus's Gothic, so
        // GMaximus shares Maximus's settings.
        DataKit.LogIn(DEUser.GMaximus);
        Assert.Equal(DEThemeId.Gothic, ((EnumDESetting<DEThemeId>)DESettingsProvider.GetSettingForCurrentUserFromKey<DEThemeId>(DESettingKey.CurrentDETheme)).GetValue());
        Assert.Null(DESettingsProvider.GetSettingFromKey<float>(DESettingKey.CurrentDETheme, DEUser.Maximus));
    }

    /// <summary>
    /// Maps a screen saver to its scene name, for example Pipes to "Screensaver_Pipes".
    /// </summary>
    private static string ScreenSaverScene(DEScreenSaver screenSaver) => "Screensaver_" + screenSaver;

    /// <summary>
    /// Gives each wallpaper a red channel from its enum value, for example value 3 gives (0.03,
    /// 0.5, 0.5), so the background colour shows which wallpaper was applied.
    /// </summary>
    private static Color WallpaperColor(DEDesktopWallpaper wallpaper) => new((int)wallpaper / 100f, 0.5f, 0.5f);

    [Fact]
    public void DesktopShowsTheUsersStoredWallpaperThemeAndScreenSaverAndTakesNewOnes()
    {
        EngineLoop.Reset();
        Assert.True(Boot(DEScene.MaxDesktop));
        // The values are stored before the control panel initialises, so Initialize must read
        // them.
        DataKit.Run(DESettingsProvider.MAX_WALLPAPER.SetNewValue(DEDesktopWallpaper.Fishes));
        DataKit.Run(DESettingsProvider.MAX_SCREENSAVER.SetNewValue(DEScreenSaver.Pipes));
        DataKit.Run(DESettingsProvider.MAX_THEME.SetNewValue(DEThemeId.Sea));
        // The host's control panel, its wallpapers each of a colour of its own.
        var controlPanel = UnityEngine.Object.FindObjectOfType<ControlPanelController>();
        // Replaces the wallpaper table with solid colours so that no image is needed and the
        // colour identifies the wallpaper.
        Set(controlPanel, "wallpaperToScreenNameDict", Enum.GetValues<DEDesktopWallpaper>().ToDictionary(w => w, w => new DEWallpaperMetadata { isSolidColor = true, color = WallpaperColor(w) }));
        var themes = Parts.Get<List<DEThemeMetadata>>(controlPanel, "themes");
        using var themeEvents = new DataKit.Recorder<DEThemeEvent>(DEThemeObserver.Instance);
        // Finds the theme asset for an id; Single throws unless exactly one entry matches.
        DETheme Theme(DEThemeId id) => themes.Single(t => t.themeIdId == id).deThemeScriptableObject;
        var background = GameObject.Find("BackgroundImage").GetComponent<Image>();

        DataKit.Run(controlPanel.Initialize());

        Assert.Equal(WallpaperColor(DEDesktopWallpaper.Fishes), background.color);
        // Last() takes the newest theme event.
        Assert.Same(Theme(DEThemeId.Sea), themeEvents.Received.Last().DETheme);
        Assert.Equal(DEScreenSaver.Pipes, controlPanel.GetCurrentScreenSaver());
        Assert.True(SceneManager.GetSceneByName(ScreenSaverScene(DEScreenSaver.Pipes)).isLoaded);

        DataKit.Run(controlPanel.SetScreenSaver(DEScreenSaver.Aquarium));
        // SetTheme is not awaited. The two frames that follow let the screen saver scenes swap and
        // the other changes settle before the checks.
        controlPanel.SetTheme(DEThemeId.Gothic);
        DataKit.Run(controlPanel.SetDesktopWallpaper(DEDesktopWallpaper.Shells));
        EngineLoop.RunFrames(2);

        Assert.False(SceneManager.GetSceneByName(ScreenSaverScene(DEScreenSaver.Pipes)).isLoaded);
        Assert.True(SceneManager.GetSceneByName(ScreenSaverScene(DEScreenSaver.Aquarium)).isLoaded);
        Assert.Same(Theme(DEThemeId.Gothic), themeEvents.Received.Last().DETheme);
        Assert.Equal(WallpaperColor(DEDesktopWallpaper.Shells), background.color);
        // The new choices are also written to Maximus's user file, by enum name.
        var maxSettings = Stored(FileSysConstants.GameDataFileSysPath, "Maximus", FileSysConstants.UserSettingsFilePath, FileSysConstants.UserSettingsFileID + ".json");
        Assert.Equal(("Aquarium", "Gothic"), (maxSettings["CurrentScreenSaver_1"], maxSettings["CurrentDETheme_1"]));
    }

    // Picks an option of a dropdown of the Settings window, as its list's item does.
    private static void Choose(Transform settings, string dropdown, string option)
    {
        // Setting the TMP_Dropdown value to the index of the option with matching text has the
        // same effect as picking that entry in its list.
        var tmpDropdown = settings.Find(dropdown).GetComponent<DEDropdownController>().tmpDropdown;
        tmpDropdown.value = tmpDropdown.options.FindIndex(o => o.text == option);
    }

    /// <summary>
    /// For example, "GeneralArea" presses "GeneralArea/applyButton".
    /// </summary>
    private static void Apply(Transform settings, string area) => Press(settings, area + "/applyButton");

    private static void Press(Transform settings, string button)
    {
        // The click runs inside a frame so that async handlers resume on the loop, and ten frames
        // let them finish.
        Front.InFrame(() => settings.Find(button).GetComponent<Button>().onClick.Invoke());
        EngineLoop.RunFrames(10);
    }

    // Boots the Halibut desktop and opens the Settings window on its first tab.
    private static WindowController OpenSettings()
    {
        EngineLoop.Reset();
        Assert.True(Boot(DEScene.HalibutDesktop));
        WindowController window = null;
        // The async lambda becomes an async void Action, so the spawn continues on the frames
        // stepped next. The window stays null if the spawn has not finished after those ten
        // frames.
        Front.InFrame(async () =>
        {
            window = await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Settings, "soft_Settings"));
            window.GetComponent<SettingsController>().ConfigureDefaultState();
        });
        EngineLoop.RunFrames(10);
        return window;
    }

    [Fact]
    public void SettingsAreasApplyTheThemeWallpaperAndScreenSaverChosenInThem()
    {
        var window = OpenSettings();
        var settings = window.transform;

        // Option texts are localisation keys. "Wallpaper_Fishies" ends up stored as "Fishes", and
        // "ScreenSaver_WaitTime_1" ends up stored as "60".
        Choose(settings, "GeneralArea/themeDropdown", "Theme_Sea");
        Choose(settings, "GeneralArea/wallpaperDropdown", "Wallpaper_Fishies");
        Apply(settings, "GeneralArea");
        // Tab 1 holds the screen saver area and tab 2 holds the cursor area. Each tab switch is
        // awaited and then given ten frames.
        Front.Await(window.GetComponent<SettingsController>().SetSettingsTabs(1));
        EngineLoop.RunFrames(10);
        Choose(settings, "ScreenSaverArea/screenSaverSelectionDropdown", "ScreenSaver_Aquarium");
        Choose(settings, "ScreenSaverArea/screenSaverWaitTimeDropdown", "ScreenSaver_WaitTime_1");
        Apply(settings, "ScreenSaverArea");
        Front.Await(window.GetComponent<SettingsController>().SetSettingsTabs(2));
        EngineLoop.RunFrames(10);
        // Cursor entries are buttons under entryListRef, found by their label text; the click
        // selects Pen and Apply saves it.
        var pen = settings.Find("CursorArea/entryListRef").Cast<Transform>().Single(e => e.Find("cursorLabel").GetComponent<TMP_Text>().text == "Pen");
        Front.InFrame(() => pen.GetComponent<Button>().onClick.Invoke());
        Apply(settings, "CursorArea");

        Assert.Equal(DECursor.Pen, InputController.Instance.GetVirtualCursorImage());
        // The cursor goes to the general settings file, while theme, wallpaper and screen saver go
        // to Halibut's user file.
        Assert.Equal("Pen", Stored(FileSysConstants.SaveDataPath, FileSysConstants.GeneralSettingsDataFileId + ".json")["SelectedCursor_1"]);
        var halibutSettings = Stored(FileSysConstants.GameDataFileSysPath, "Halibut", FileSysConstants.UserSettingsFilePath, FileSysConstants.UserSettingsFileID + ".json");
        Assert.Equal(("Sea", "Fishes", "Aquarium", "60"), (halibutSettings["CurrentDETheme_1"], halibutSettings["DesktopWallpaper_1"],
            halibutSettings["CurrentScreenSaver_1"], halibutSettings["ScreenSaverWaitTime_1"]));
    }

    [Fact]
    public void CancelAfterApplyKeepsTheAppliedScreenEffects()
    {
        var settings = OpenSettings().transform;
        // Setting isOn on a Unity Toggle raises its onValueChanged, as a click would.
        settings.Find("GeneralArea/scanlinesToggle").GetComponent<Toggle>().isOn = false;
        Apply(settings, "GeneralArea");
        // Cancel after Apply must not undo what was already applied, so scanlines stay off.
        Press(settings, "GeneralArea/cancelButton");

        Assert.False(DESettingsProvider.SCANLINES.GetValue());
    }

    [Fact]
    public void CancelInTheCursorAreaKeepsTheSavedCursor()
    {
        var window = OpenSettings();
        // A cursor saved earlier; the cursor area reads it when its tab first shows.
        DataKit.Run(DESettingsProvider.SELECTED_CURSOR.SetNewValue(DECursor.Pen));
        Front.Await(window.GetComponent<SettingsController>().SetSettingsTabs(2));
        EngineLoop.RunFrames(10);
        // Cancel must leave "Pen" in the general file instead of writing another cursor.
        Press(window.transform, "CursorArea/cancelButton");

        Assert.Equal("Pen", Stored(FileSysConstants.SaveDataPath, FileSysConstants.GeneralSettingsDataFileId + ".json")["SelectedCursor_1"]);
    }
}
