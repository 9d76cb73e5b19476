/*
 * Defines each configurable value of the simulated desktop as a setting object and groups those
 * objects into lists. Each setting is built from a key, a control type, a label, a default value,
 * a change callback and an owning user. LoadSettings loads every entry of AllSettings in list
 * order. ReloadGameSaveSettings later reloads only the entries that are in neither GeneralSettings
 * nor DeviceSettings. Lookups search AllSettings by key, user and value type, because one key such
 * as CurrentDETheme is declared once per user. The audio callbacks read each other's current
 * values to keep each channel's volume and mute state consistent.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using OS;
using OS.Daemon;
using OS.ScreenSaver;
using Progress;
using UnityEngine;
using Audio;

namespace Settings
{
    /// <summary>
    /// Static field initializers run in declaration order. A field read while the class initializes
    /// must therefore be declared above its reader, and the lists at the end must stay below every
    /// setting they name.
    /// </summary>
    public static class DESettingsProvider
    {
        //set up
        public static async UniTask LoadSettings()
        {
            // Each Load is awaited before the next one starts, so settings load one at a time in
            // the order of AllSettings. If a load throws, the entries after it are not loaded.
            foreach (var setting in AllSettings)
                await setting.Load();
        }

        public static async UniTask ReloadGameSaveSettings()
        {
            // Except removes every instance that appears in either the general or the device list
            // and also drops duplicates from the result. The settings left are GENERAL_THEME,
            // VIRTUAL_MOUSE_TRAIL, SELECTED_CURSOR and every per-user theme, screen saver,
            // wallpaper, wait time and word-wrap setting. A new setting added only to AllSettings
            // is therefore reloaded here as well.
            var reloadingGameSettings = AllSettings.Except(GeneralSettings.Union(DeviceSettings));
            // The loads are awaited one after another, as in LoadSettings, so later settings in
            // AllSettings are reloaded after earlier ones.
            foreach (var setting in reloadingGameSettings)
                await setting.Load();
        }
        
        // Getters (Exposed for debugging)
        [CanBeNull]
        public static object GetSettingFromKey<T>(DESettingKey settingKey, DEUser user = DEUser.NotSet)
        {
            // All three conditions must match, and Find returns the first match in list order. The
            // key alone is not enough, because CurrentDETheme belongs to GENERAL_THEME and to each
            // per-user theme. T must equal the type reported by GetValueType exactly, with no
            // conversion. For example, GetSettingFromKey<float>(DESettingKey.ScreenSaverWaitTime,
            // DEUser.Maximus) returns MAX_SCREENSAVER_WAIT_TIME, while the same call for
            // DEUser.PromoUser finds nothing.
            var retVal = AllSettings.Find(setting => setting.SettingKey == settingKey && user == setting.SettingUser && setting.GetValueType() == typeof(T));
                        
            if (retVal != null)
            {
                // The setting object itself is returned, not its value. Callers must cast it to
                // the concrete setting type before reading the value.
                return retVal;
            }
        
            // A wrong T gives the same message as a missing key or user, because the message names
            // the key and the user but not the type.
            Debug.LogError($"Cannot find Setting: {settingKey} for user: {user}");
            return null;
        }

        public static object GetSettingForCurrentUserFromKey<T>(DESettingKey settingKey)
        {
            // The user comes from the save data manager, so this lookup finds only settings owned
            // by that user. A setting owned by DEUser.NotSet, such as a volume, is found here only
            // when that call returns NotSet.
            return GetSettingFromKey<T>(settingKey, SaveDataManager.Instance.GetCurrentUserOverridingGuppy());
        }
        
#region Settings
        //General Settings
        public static readonly EnumDESetting<FullScreenMode> DISPLAY_MODE = new(DESettingKey.DisplayMode, DESettingType.List, "Display Mode", 1, FullScreenMode.FullScreenWindow, _ => {}, DEUser.NotSet);
        public static readonly EnumDESetting<DEAntiAliasingMode> ANTI_ALIASING_MODE = new(DESettingKey.AntiAliasingMode, DESettingType.List, "Anti-Aliasing", 1, DEAntiAliasingMode.TAA, _ => {}, DEUser.NotSet);
        /// <summary>
        /// On a change to false, the daemon metric is recorded before the filter is switched off.
        /// Turning the filter back on records nothing.
        /// </summary>
        public static readonly BoolDESetting FULL_CRT_MODE = new(DESettingKey.FullCRTMode, DESettingType.Toggle, "Full CRT Mode", 1, true,
            isFullCrtMode =>
            {
                // The controller is taken from its singleton each time the value changes, not when
                // the field is initialized.
                var postProcessingVFXController = PostProcessingVFXController.Instance;
                if (!isFullCrtMode)
                {
                    DaemonSystemDataController.CaptureData(DEDaemonMetric.RemovedCRTFilter, true);
                }
                postProcessingVFXController.ToggleCrtFilter(isFullCrtMode);
            }, DEUser.NotSet);
    
        /// <summary>
        /// These post-processing toggles have empty callbacks, so changing them here only stores
        /// the value. Any visual effect depends on code that reads the value.
        /// </summary>
        public static readonly BoolDESetting CHROMATIC_OFFSET = new(DESettingKey.ChromaticOffset, DESettingType.Toggle, "Chromatic Aberration", 1, true, _ => {}, DEUser.NotSet);
        public static readonly BoolDESetting SCANLINES = new(DESettingKey.Scanlines, DESettingType.Toggle, "Scanlines", 1, true, _ => {}, DEUser.NotSet);
        public static readonly BoolDESetting LENS_DISTORTION = new(DESettingKey.LensDistortion, DESettingType.Toggle, "Lens Distortion", 1, true, _ => {}, DEUser.NotSet);
        public static readonly BoolDESetting FILM_GRAIN = new(DESettingKey.FilmGrain, DESettingType.Toggle, "Film Grain", 1, true, _ => {}, DEUser.NotSet);
    
        //Accessibility
        public static BoolDESetting VIRTUAL_MOUSE_TRAIL = new(DESettingKey.VirtualMouseTrail, DESettingType.Value, "Virtual Mouse Trail", 1, false, isTrailEnabled => {}, DEUser.NotSet);
        
        //Appearance
        public static EnumDESetting<DEThemeId> GENERAL_THEME = new(DESettingKey.CurrentDETheme, DESettingType.List, "General Theme", 1, DEThemeId.Halibut, _ => {}, DEUser.NotSet);
    
        //Graphics
        public static StringDESetting SCREEN_RESOLUTION = new(DESettingKey.ScreenResolution, DESettingType.Value, "Screen Resolution", 1, "", _ => {}, DEUser.NotSet);
    
        //Hidden States
        public static BoolDESetting FIRST_TIME_STARTUP = new(DESettingKey.FirstTimeStartup, DESettingType.List, "First Time Startup", 1, true, _ => {}, DEUser.NotSet);
        /// <summary>
        /// These flags have empty labels and empty callbacks, and the value is only stored. Because
        /// they are in GeneralSettings, ReloadGameSaveSettings does not reload them.
        /// </summary>
        public static BoolDESetting HAS_SELECTED_LANGUAGE = new(DESettingKey.HasSelectedLanguage, DESettingType.List, "", 1, false, _ => {}, DEUser.NotSet);
        public static BoolDESetting HAS_BEATEN_GAME = new(DESettingKey.HasBeatenGame, DESettingType.List, "", 1, false, (hasBeatenGame) => {}, DEUser.NotSet);
        
        //Language and Region
        public static StringDESetting SELECTED_LANGUAGE = new(DESettingKey.SelectedLanguage, DESettingType.List, "Selected Language", 1, "en-US", _ => {}, DEUser.NotSet);
        /// <summary>
        /// The default is read from SELECTED_LANGUAGE while the class is initializing, before
        /// LoadSettings runs. The default is therefore whatever SELECTED_LANGUAGE holds at that
        /// moment, not a loaded value. If this field were moved above SELECTED_LANGUAGE, that field
        /// would still be null at this point and initialization would throw.
        /// </summary>
        public static StringDESetting GAMEFILE_LANGUAGE = new(DESettingKey.GameFileLanguage, DESettingType.List, "GameFile Language", 1, SELECTED_LANGUAGE.GetValue(), _ => {}, DEUser.NotSet);
    
        //Mouse and Cursor
        public static EnumDESetting<DECursor> SELECTED_CURSOR = new(DESettingKey.SelectedCursor, DESettingType.List, "Selected Cursor", 1, DECursor.Default, deCursor =>
        {
            // Each change pushes the chosen cursor to the input controller straight away.
            InputController.Instance.SetVirtualCursorImage(deCursor);
        }, DEUser.NotSet);
    
        //Audio
        public static FloatDESetting AMBIENT_VOLUME = new(DESettingKey.AmbientVolume, DESettingType.Value, "Ambient Volume", 1, 1f,
            value =>
            {
                // A new volume is applied to the channel only when the audio controller exists and
                // the channel is not muted. While the channel is muted, the value is only stored,
                // and the matching mute callback applies it on unmute.
                if(AudioController.Instance && !AMBIENT_MUTED.GetValue())
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.Ambience, value);
            }, DEUser.NotSet, minValue: 0f, maxValue: 1f);
    
        /// <summary>
        /// The master channel defaults to half volume, while the other three channels default to
        /// full volume. Every volume in this group is bounded between 0 and 1.
        /// </summary>
        public static FloatDESetting MASTER_VOLUME = new(DESettingKey.MasterVolume, DESettingType.Value, "Master Volume", 1, 0.5f,
            value =>
            {
                // Unity's overloaded bool conversion of the controller is false when the instance
                // is missing or destroyed, so no call is made then.
                if (AudioController.Instance && !MASTER_MUTED.GetValue())
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.Master, value);
            }, DEUser.NotSet, minValue: 0f, maxValue: 1f);
    
        /// <summary>
        /// This follows the same pattern as the ambient channel, with a guard that depends on
        /// SFX_MUTED.
        /// </summary>
        public static FloatDESetting SFX_VOLUME = new(DESettingKey.SFXVolume, DESettingType.Value, "SFX Volume", 1, 1f,
            value =>
            {
                if(AudioController.Instance && !SFX_MUTED.GetValue())
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.SFX, value);
            }, DEUser.NotSet, minValue: 0f, maxValue: 1f);
        
        /// <summary>
        /// This follows the same pattern as the ambient channel, with a guard that depends on
        /// MUSIC_MUTED.
        /// </summary>
        public static FloatDESetting MUSIC_VOLUME = new(DESettingKey.MusicVolume, DESettingType.Value, "Music Volume", 1, 1f,
            value =>
            {
                if(AudioController.Instance && !MUSIC_MUTED.GetValue())
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.Music, value);
            }, DEUser.NotSet, minValue: 0f, maxValue: 1f);

        /// <summary>
        /// Each mute toggle writes the channel volume directly rather than keeping a separate mute
        /// state on the controller. For example, when muted becomes true the master channel gets 0.
        /// When it becomes false, the channel gets MASTER_VOLUME's current value, such as 0.5 with
        /// the default.
        /// </summary>
        public static BoolDESetting MASTER_MUTED = new(DESettingKey.MasterMuted, DESettingType.Value, "Master Muted", 1, false,
            isMuted =>
            {
                // If the audio controller is absent when this fires, nothing is applied and no
                // later step in this class catches up.
                if (AudioController.Instance)
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.Master, isMuted ? 0f : MASTER_VOLUME.GetValue());
            }, DEUser.NotSet);
        
        /// <summary>
        /// This has the same mute-and-restore behaviour as master, using SFX_VOLUME.
        /// </summary>
        public static BoolDESetting SFX_MUTED = new(DESettingKey.SFXMuted, DESettingType.Value, "SFX Muted", 1, false,
            isMuted =>
            {
                if(AudioController.Instance)
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.SFX, isMuted ? 0f : SFX_VOLUME.GetValue());
            }, DEUser.NotSet);
        
        /// <summary>
        /// This has the same mute-and-restore behaviour as master, using MUSIC_VOLUME.
        /// </summary>
        public static BoolDESetting MUSIC_MUTED = new(DESettingKey.MusicMuted, DESettingType.Value, "Music Muted", 1, false,
            isMuted =>
            {
                if(AudioController.Instance)
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.Music, isMuted ? 0f : MUSIC_VOLUME.GetValue());
            }, DEUser.NotSet);
        
        /// <summary>
        /// This has the same mute-and-restore behaviour as master, using AMBIENT_VOLUME.
        /// </summary>
        public static BoolDESetting AMBIENT_MUTED = new(DESettingKey.AmbientMuted, DESettingType.Value, "Ambient Muted", 1, false,
            isMuted =>
            {
                if(AudioController.Instance)
                    AudioController.Instance.SetAudioChannelVolume(AudioChannel.Ambience, isMuted ? 0f : AMBIENT_VOLUME.GetValue());
            }, DEUser.NotSet);

        //Halibut UnavailableSettings
        private static readonly EnumDESetting<DEThemeId> HALIBUT_THEME = new(DESettingKey.CurrentDETheme, DESettingType.List, "Halibut Theme", 1, DEThemeId.Halibut, dEThemeId => { },
            DEUser.Halibut);

        /// <summary>
        /// The per-user groups reuse the same keys and differ only in owning user and default
        /// value. Every callback in these groups is empty, so changes are only stored.
        /// </summary>
        private static readonly EnumDESetting<DEScreenSaver> HALIBUT_SCREENSAVER = new(DESettingKey.CurrentScreenSaver, DESettingType.List, "Halibut Screen Saver", 1, DEScreenSaver.Maze, deScreenSaver => { },
            DEUser.Halibut);

        /// <summary>
        /// The wait time defaults to 300 for this user, which is the same default used by Maximus,
        /// Admin and Guppy.
        /// </summary>
        private static readonly FloatDESetting HALIBUT_SCREENSAVER_WAIT_TIME = new(DESettingKey.ScreenSaverWaitTime, DESettingType.Value, "Halibut Screen Saver Wait Time", 1, 300f, (screenSaverWaitTime) => { }, DEUser.Halibut, 0, 0);

        /// <summary>
        /// Being private, the Halibut group is reachable from outside only through AllSettings or
        /// the key-and-user lookup.
        /// </summary>
        private static readonly EnumDESetting<DEDesktopWallpaper> HALIBUT_WALLPAPER = new(DESettingKey.DesktopWallpaper, DESettingType.List, "Halibut Desktop Wallpaper", 1, DEDesktopWallpaper.Shells, deDesktopWallpaper => { },
            DEUser.Halibut);

        private static readonly BoolDESetting HALIBUT_NPGWORDWRAP = new(DESettingKey.NpgWordWrapEnabled, DESettingType.Toggle, "Halibut Notepage Word Wrap Enabled", 1, false, npgWordWrapEnabledValue => { },
            DEUser.Halibut);
        
        //Max Settings
        public static EnumDESetting<DEThemeId> MAX_THEME = new(DESettingKey.CurrentDETheme, DESettingType.List, "Max Theme", 1, DEThemeId.Maximus,
            dEThemeId => { }, DEUser.Maximus);

        /// <summary>
        /// The Maximus group is public, unlike the Halibut, SafeMode and Guppy groups.
        /// </summary>
        public static EnumDESetting<DEScreenSaver> MAX_SCREENSAVER = new(DESettingKey.CurrentScreenSaver, DESettingType.List,
            "Max Screen Saver", 1, DEScreenSaver.Aurora, deScreenSaver => { },
            DEUser.Maximus);

        public static FloatDESetting MAX_SCREENSAVER_WAIT_TIME = new(DESettingKey.ScreenSaverWaitTime, DESettingType.Value, "Max Screen Saver Wait Time", 1, 300f, (screenSaverWaitTime) => { }, DEUser.Maximus, 0, 0);

        public static EnumDESetting<DEDesktopWallpaper> MAX_WALLPAPER = new(DESettingKey.DesktopWallpaper, DESettingType.List, "Max Desktop Wallpaper", 1, DEDesktopWallpaper.TheSweaters, deDesktopWallpaper => { },
            DEUser.Maximus);

        public static BoolDESetting MAX_NPGWORDWRAP = new(DESettingKey.NpgWordWrapEnabled, DESettingType.Toggle, "Max Notepage Word Wrap Enabled", 1, false, npgWordWrapEnabledValue => { },
            DEUser.Maximus);

        //Admin Settings
        public static EnumDESetting<DEThemeId> ADMIN_THEME = new(DESettingKey.CurrentDETheme, DESettingType.List, "Admin Theme", 1, DEThemeId.Admin, dEThemeId => { },
            DEUser.Admin);

        /// <summary>
        /// The Admin group differs from the Maximus group in its defaults. Word wrap, for example,
        /// defaults to true here.
        /// </summary>
        public static EnumDESetting<DEScreenSaver> ADMIN_SCREENSAVER = new(DESettingKey.CurrentScreenSaver, DESettingType.List, "Admin Screen Saver", 1, DEScreenSaver.Text, deScreenSaver => { },
            DEUser.Admin);

        public static FloatDESetting ADMIN_SCREENSAVER_WAIT_TIME = new(DESettingKey.ScreenSaverWaitTime, DESettingType.Value, "Admin Screen Saver Wait Time", 1, 300f, (screenSaverWaitTime) => { }, DEUser.Admin, 0, 0);

        public static EnumDESetting<DEDesktopWallpaper> ADMIN_WALLPAPER = new(DESettingKey.DesktopWallpaper, DESettingType.List, "Admin Desktop Wallpaper", 1, DEDesktopWallpaper.AdminSpiral, deDesktopWallpaper => { },
            DEUser.Admin);

        public static BoolDESetting ADMIN_NPGWORDWRAP = new(DESettingKey.NpgWordWrapEnabled, DESettingType.Toggle, "Admin Notepage Word Wrap Enabled", 1, true, npgWordWrapEnabledValue => { },
            DEUser.Admin);
        
        //Promo User Settings
        public static EnumDESetting<DEThemeId> PROMOUSER_THEME = new(DESettingKey.CurrentDETheme, DESettingType.List, "PROMOUSER Theme", 1, DEThemeId.Admin, dEThemeId => { },
            DEUser.PromoUser);

        /// <summary>
        /// PromoUser has no wait-time or word-wrap setting. A lookup of those keys for this user
        /// logs an error and returns null.
        /// </summary>
        public static EnumDESetting<DEScreenSaver> PROMOUSER_SCREENSAVER = new(DESettingKey.CurrentScreenSaver, DESettingType.List, "PROMOUSER Screen Saver", 1, DEScreenSaver.Text, deScreenSaver => { },
            DEUser.PromoUser);

        public static EnumDESetting<DEDesktopWallpaper> PROMOUSER_WALLPAPER = new(DESettingKey.DesktopWallpaper, DESettingType.List, "PROMOUSER Desktop Wallpaper", 1, DEDesktopWallpaper.Shells, deDesktopWallpaper => { },
            DEUser.PromoUser);

        //Showcase Settings
        public static EnumDESetting<DEThemeId> SHOWCASE_THEME =  new (DESettingKey.CurrentDETheme, DESettingType.List, "Showcase Theme", 1, DEThemeId.Halibut, dEThemeId => { }, DEUser.ShowcaseDemoUser);
        /// <summary>
        /// ShowcaseDemoUser likewise has only a theme, a screen saver and a wallpaper.
        /// </summary>
        public static EnumDESetting<DEScreenSaver> SHOWCASE_SCREENSAVER = new (DESettingKey.CurrentScreenSaver, DESettingType.List, "Showcase Screensaver", 1, DEScreenSaver.Text, deScreenSaver => { }, DEUser.ShowcaseDemoUser);
        public static EnumDESetting<DEDesktopWallpaper> SHOWCASE_WALLPAPER = new (DESettingKey.DesktopWallpaper, DESettingType.List, "Showcase Desktop Wallpaper", 1, DEDesktopWallpaper.HalibutSolidPurple, deDesktopWallpaper => { }, DEUser.ShowcaseDemoUser);

        //SAFEMODE Settings
        private static readonly EnumDESetting<DEThemeId> SAFEMODE_THEME = new(DESettingKey.CurrentDETheme, DESettingType.List, "SAFEMODE Theme", 1, DEThemeId.Halibut, dEThemeId => { },
            DEUser.SafeMode);

        private static readonly EnumDESetting<DEScreenSaver> SAFEMODE_SCREENSAVER = new(DESettingKey.CurrentScreenSaver, DESettingType.List, "SAFEMODE Screen Saver", 1, DEScreenSaver.Maze, deScreenSaver => { },
            DEUser.SafeMode);

        /// <summary>
        /// SafeMode takes a much larger wait-time default than the other users' 300.
        /// </summary>
        private static readonly FloatDESetting SAFEMODE_SCREENSAVER_WAIT_TIME = new(DESettingKey.ScreenSaverWaitTime, DESettingType.Value, "SAFEMODE Screen Saver Wait Time", 1, 1e+17f, (screenSaverWaitTime) => { }, DEUser.SafeMode, 0, 0);

        private static readonly EnumDESetting<DEDesktopWallpaper> SAFEMODE_WALLPAPER = new(DESettingKey.DesktopWallpaper, DESettingType.List, "SAFEMODE Desktop Wallpaper", 1, DEDesktopWallpaper.nOSSafeMode, deDesktopWallpaper => { },
            DEUser.SafeMode);

        private static readonly BoolDESetting SAFEMODE_NPGWORDWRAP = new(DESettingKey.NpgWordWrapEnabled, DESettingType.Toggle, "SAFEMODE Notepage Word Wrap Enabled", 1, false, npgWordWrapEnabledValue => { },
            DEUser.SafeMode);
        
        // Guppy Settings
        private static readonly EnumDESetting<DEThemeId> GUPPY_THEME = new(DESettingKey.CurrentDETheme, DESettingType.List, "Guppy Theme", 1, DEThemeId.Halibut, dEThemeId => { },
            DEUser.Guppy);

        private static readonly EnumDESetting<DEScreenSaver> GUPPY_SCREENSAVER = new(DESettingKey.CurrentScreenSaver, DESettingType.List, "Guppy Screen Saver", 1, DEScreenSaver.Maze, deScreenSaver => { },
            DEUser.Guppy);

        private static readonly FloatDESetting GUPPY_SCREENSAVER_WAIT_TIME = new(DESettingKey.ScreenSaverWaitTime, DESettingType.Value, "Guppy Screen Saver Wait Time", 1, 300f, (screenSaverWaitTime) => { }, DEUser.Guppy, 0, 0);

        private static readonly EnumDESetting<DEDesktopWallpaper> GUPPY_WALLPAPER = new(DESettingKey.DesktopWallpaper, DESettingType.List, "Guppy Desktop Wallpaper", 1, DEDesktopWallpaper.Fishes, deDesktopWallpaper => { },
            DEUser.Guppy);

        private static readonly BoolDESetting GUPPY_NPGWORDWRAP = new(DESettingKey.NpgWordWrapEnabled, DESettingType.Toggle, "Guppy Notepage Word Wrap Enabled", 1, false, npgWordWrapEnabledValue => { },
            DEUser.Guppy);
        
        /// <summary>
        /// Only settings listed here are loaded, and only they can be found by the lookups above.
        /// The list holds the instances present when it was initialized, so reassigning one of the
        /// public, non-readonly fields later leaves this list pointing to the old object.
        /// </summary>
        public static List<ISetting> AllSettings = new()
        {
            DISPLAY_MODE,
            ANTI_ALIASING_MODE,
            GENERAL_THEME,
            
            HALIBUT_THEME,
            HALIBUT_SCREENSAVER,
            HALIBUT_WALLPAPER,
            HALIBUT_SCREENSAVER_WAIT_TIME,
            
            MAX_THEME,
            MAX_SCREENSAVER,
            MAX_WALLPAPER,
            MAX_SCREENSAVER_WAIT_TIME,
            
            ADMIN_THEME,
            ADMIN_SCREENSAVER,
            ADMIN_WALLPAPER,
            ADMIN_SCREENSAVER_WAIT_TIME,
            
            SHOWCASE_THEME,
            SHOWCASE_SCREENSAVER,
            SHOWCASE_WALLPAPER,
            
            PROMOUSER_THEME,
            PROMOUSER_SCREENSAVER,
            PROMOUSER_WALLPAPER,
            
            SAFEMODE_WALLPAPER,
            SAFEMODE_SCREENSAVER,
            SAFEMODE_SCREENSAVER_WAIT_TIME,
            SAFEMODE_THEME,
            SAFEMODE_NPGWORDWRAP,
            
            GUPPY_WALLPAPER,
            GUPPY_SCREENSAVER,
            GUPPY_SCREENSAVER_WAIT_TIME,
            GUPPY_THEME,
            GUPPY_NPGWORDWRAP,
            
            MASTER_VOLUME,
            SFX_VOLUME,
            MUSIC_VOLUME,
            VIRTUAL_MOUSE_TRAIL,
            SCREEN_RESOLUTION,
            SELECTED_LANGUAGE,
            FULL_CRT_MODE,
            AMBIENT_VOLUME,
            SELECTED_CURSOR,
            FIRST_TIME_STARTUP,
            HAS_SELECTED_LANGUAGE,
            HALIBUT_NPGWORDWRAP,
            MAX_NPGWORDWRAP,
            ADMIN_NPGWORDWRAP,
            
            CHROMATIC_OFFSET,
            SCANLINES,
            LENS_DISTORTION,
            FILM_GRAIN,
            MASTER_MUTED,
            SFX_MUTED,
            MUSIC_MUTED,
            AMBIENT_MUTED,
            GAMEFILE_LANGUAGE,
            HAS_BEATEN_GAME,
        };
        /// <summary>
        /// These settings are excluded from ReloadGameSaveSettings and are loaded only by
        /// LoadSettings.
        /// </summary>
        public static List<ISetting> GeneralSettings = new()
        {
            SELECTED_LANGUAGE,
            FIRST_TIME_STARTUP,
            HAS_SELECTED_LANGUAGE,
            GAMEFILE_LANGUAGE,
            HAS_BEATEN_GAME,
        };
        /// <summary>
        /// These are also excluded from ReloadGameSaveSettings. They hold the same instances as
        /// AllSettings, so the exclusion relies on matching those instances.
        /// </summary>
        public static List<ISetting> DeviceSettings= new()
        {
            CHROMATIC_OFFSET,
            SCANLINES,
            LENS_DISTORTION,
            FILM_GRAIN,
            DISPLAY_MODE,
            ANTI_ALIASING_MODE,
            FULL_CRT_MODE,
            SCREEN_RESOLUTION,
            MASTER_VOLUME,
            SFX_VOLUME,
            AMBIENT_VOLUME,
            MUSIC_VOLUME,
            MASTER_MUTED,
            SFX_MUTED,
            MUSIC_MUTED,
            AMBIENT_MUTED,
        };
        /// <summary>
        /// This is a subset of the device list containing the four volumes and the four mute flags,
        /// again as the same instances.
        /// </summary>
        public static List<ISetting> AudioSettings = new()
        {
            MASTER_VOLUME,
            SFX_VOLUME,
            AMBIENT_VOLUME,
            MUSIC_VOLUME,
            MASTER_MUTED,
            SFX_MUTED,
            MUSIC_MUTED,
            AMBIENT_MUTED,
        };
#endregion
    }
}
