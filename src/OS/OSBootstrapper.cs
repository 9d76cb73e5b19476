/*
 * Boots the OS scene as a persistent singleton. Initialize brings up the main-thread dispatcher,
 * daemon metrics, file system and settings in that order. It then applies the stored audio
 * volumes, language and screen resolution, and finally initializes and preloads Addressables. The
 * settings lookups only work after DESettingsProvider.LoadSettings has finished, which is why they
 * follow it. A separate restart path wipes save data, migration state, in-memory daemon data, the
 * file system and game-specific settings, while quitting flushes daemon data.
 */
using System.Collections;
using System.Linq;
using FMODUnity;
using Audio;
using Desktop;
using Files;
using Progress;
using Progress.Migrations;
using OS.Daemon;
using Settings;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Windows;
using AudioController = Audio.AudioController;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

// Disable warning about fields that are never assigned, their values are assigned in the inspector.
#pragma warning disable CS0649
namespace OS
{
    public class OSBootstrapper : SceneBootstrappable
    {
        /// <summary>
        /// Assigned in the inspector and used only by RunPendingMigrations.
        /// </summary>
        [SerializeField] private MigrationRunner migrationRunner;
        
        /// <summary>
        /// Set by Awake to the first instance; later duplicates destroy themselves.
        /// </summary>
        public static OSBootstrapper Instance;

        /// <summary>
        /// Initialize caches these three settings after loading; each is null if the lookup yields
        /// another setting type, because of the as casts.
        /// </summary>
        StringDESetting screenResolutionSetting;
        BoolDESetting firstTimePlayingDeSetting;
        StringDESetting localeCodeSetting;

        /// <summary>
        /// Returns a one-element array holding default(DESceneType), the value zero.
        /// </summary>
        public override DESceneType[] GetTargetScenes()
        {
            return new DESceneType[1];
        }

        /// <summary>
        /// Daemon data is initialized before its boot counter is incremented, and every setting
        /// read below depends on LoadSettings having completed.
        /// </summary>
        public override async UniTask Initialize()
        {
            // Required to ensure not being created from a different thread
            Utils.DEMainThreadDispatcher.Initialize();
            
            // Early data setup
            DaemonSystemDataController.Initialize();
            DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.TimesOSBootedUp);
            
            await FileSysBootstrap.Initialize();
            await DESettingsProvider.LoadSettings();
            
            screenResolutionSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.ScreenResolution, DEUser.NotSet) as StringDESetting;
            firstTimePlayingDeSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.FirstTimeStartup, DEUser.NotSet) as BoolDESetting;
            localeCodeSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.SelectedLanguage, DEUser.NotSet) as StringDESetting;

            // Set audio settings
            var ambientVolumeSetting = DESettingsProvider.GetSettingFromKey<float>(DESettingKey.AmbientVolume, DEUser.NotSet) as FloatDESetting;
            var masterVolumeSetting = DESettingsProvider.GetSettingFromKey<float>(DESettingKey.MasterVolume, DEUser.NotSet) as FloatDESetting;
            var sfxVolumeSetting = DESettingsProvider.GetSettingFromKey<float>(DESettingKey.SFXVolume, DEUser.NotSet) as FloatDESetting;
            var musicVolumeSetting = DESettingsProvider.GetSettingFromKey<float>(DESettingKey.MusicVolume, DEUser.NotSet) as FloatDESetting;
            var ambientMutedSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.AmbientMuted, DEUser.NotSet) as BoolDESetting;
            var masterMutedSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.MasterMuted, DEUser.NotSet) as BoolDESetting;
            var sfxMutedSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.SFXMuted, DEUser.NotSet) as BoolDESetting;
            var musicMutedSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.MusicMuted, DEUser.NotSet) as BoolDESetting;

            // Apply audio settings to AudioController
            float ambientVolume = ambientVolumeSetting?.GetValue() ?? 1f;
            float masterVolume = masterVolumeSetting?.GetValue() ?? 0.5f;
            float sfxVolume = sfxVolumeSetting?.GetValue() ?? 1f;
            float musicVolume = musicVolumeSetting?.GetValue() ?? 1f;
            bool ambientMuted = ambientMutedSetting?.GetValue() ?? false;
            bool masterMuted = masterMutedSetting?.GetValue() ?? false;
            bool sfxMuted = sfxMutedSetting?.GetValue() ?? false;
            bool musicMuted = musicMutedSetting?.GetValue() ?? false;

            if (!ambientMuted)
            {
                AudioController.Instance.SetAudioChannelVolume(AudioChannel.Ambience, ambientVolume);
            }
            if (!masterMuted)
            {
                AudioController.Instance.SetAudioChannelVolume(AudioChannel.Master, masterVolume);
            }
            if (!sfxMuted)
            {
                AudioController.Instance.SetAudioChannelVolume(AudioChannel.SFX, sfxVolume);
            }
            if (!musicMuted)
            {
                AudioController.Instance.SetAudioChannelVolume(AudioChannel.Music, musicVolume);
            }
            
            // Set language
            var locale = localeCodeSetting?.GetValue() ??
                         LocalizationSettings.AvailableLocales.Locales.Find(locale =>
                             locale.Identifier.Code == "en-US").Identifier.Code;
            // On a first boot no language is stored yet, so the default chosen above is saved for
            // later boots.
            if (localeCodeSetting.GetValue() == null)
            {
                // Initialize the locale default when null
                await DESettingsProvider.SELECTED_LANGUAGE.SetNewValue(locale);
            }
            
            Debug.Log("Setting locale "+ locale);
            // Waits for the localization system to finish initializing before switching language.
            await LocalizationSettings.InitializationOperation;
            Utils.DesktopExplorerUtils.SetLanguageFromLocaleCode(locale);

            // Resolution detection
            var currentScreenResolution = screenResolutionSetting?.GetValue();
            var isCurrentResolutionSupported = Utils.DesktopExplorerUtils.IsCurrentResolutionSupported(currentScreenResolution);
            // A missing first-startup setting counts as not the first time.
            var isFirstTimePlaying = firstTimePlayingDeSetting != null && firstTimePlayingDeSetting.GetValue();
            // Force English if its the first time playing
            if (isFirstTimePlaying)
            {
                // Runs after the language was applied above, so on a first boot English replaces
                // the selected locale for this session and the game file language is saved as
                // en-US.
                LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales
                    .Find(locale => locale.Identifier.Code == "en-US");
                Debug.Log("Setting first time locale en-US");
                await DESettingsProvider.GAMEFILE_LANGUAGE.SetNewValue("en-US");
            }

            // Best fit resolution
            if (!isCurrentResolutionSupported || isFirstTimePlaying)
            {
                // Have to wait a frame for the display to be positioned to primary
                await MoveToPrimaryDisplay().ToUniTask();
                // Read only after the move; the result is applied as a fullscreen window and, when
                // the setting exists, saved as a resolution string.
                var optimalResolution = Screen.currentResolution;
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                Screen.SetResolution(optimalResolution.width, optimalResolution.height, Screen.fullScreenMode);
                currentScreenResolution = Utils.DesktopExplorerUtils.GetResolutionString(optimalResolution);
                if (screenResolutionSetting != null)
                {
                    await screenResolutionSetting.SetNewValue(currentScreenResolution);
                }
                Debug.Log("Best Fit Resolution Found: " + currentScreenResolution);
            }
            // Setup addressables
            await InitializeAddressables();
        }
        
        /// <summary>
        /// Moves the window only when there are two or more displays, to the first entry of the
        /// layout at half its width and height. Yielding the operation keeps the coroutine, and the
        /// UniTask awaiting it, running until the move completes. With a single display it ends at
        /// once.
        /// </summary>
        private IEnumerator MoveToPrimaryDisplay()
        {
            var displays = new System.Collections.Generic.List<DisplayInfo>();
            Screen.GetDisplayLayout(displays);

            if (displays?.Count > 1)
            {
                var primaryDisplay = displays[0];
                var operation = Screen.MoveMainWindowTo(ref primaryDisplay, new Vector2Int(displays[0].width / 2, displays[0].height / 2));
                yield return operation;
            }
        }

        /// <summary>
        /// Keeps a single bootstrapper across scene loads; any later copy destroys its GameObject
        /// and returns before replacing Instance.
        /// </summary>
        public void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Sound stops at once, but the save reset is fire-and-forget, so this returns before the
        /// data is cleared.
        /// </summary>
        public void RestartBuildAndSaveData()
        {
            AudioController.Instance.StopAllSound();
            RestartSaveData().Forget();
        }
        
        /// <summary>
        /// Deletes the save first, then resets migration state for a fresh save, drops in-memory
        /// daemon data, rebuilds the file system and removes game-specific settings, while general
        /// and device settings are kept.
        /// </summary>
        public async UniTask RestartSaveData()
        {
            // clear the user
            await SaveDataManager.Instance.DeleteSaveDataAsync();

            // re-init migration and filesys
            MigrationDataManager.Delete();
            MigrationDataManager.InitializeForNewSave();
            DaemonSystemDataController.ClearInMemoryDaemonData();
            FileSysBootstrap.RestartFileSys();
            
            // clear game specific settings
            DeleteAllGameFilePlayerPrefs();
        }

        void DeleteAllGameFilePlayerPrefs()
        {
            //Delete all game specific
            var settingsToDelete = DESettingsProvider.AllSettings.Except(DESettingsProvider.GeneralSettings.Union(DESettingsProvider.DeviceSettings));
            foreach (var setting in settingsToDelete)
            {
                setting.DeleteSetting();   
            }
        }

        /// <summary>
        /// Addressables must finish initializing before the load, which brings every GameObject
        /// asset under the "Preload" key into memory.
        /// </summary>
        async UniTask InitializeAddressables()
        {
            await Addressables.InitializeAsync();
            Debug.Log("Addressables initialized successfully");

            // Preload all the addressable assets into memory
            await Addressables.LoadAssetsAsync<GameObject>("Preload");
            Debug.Log("Preload Addressable AssetReferences");
        }

        /// <summary>
        /// Flushes daemon metrics, including the boot count captured in Initialize, when the
        /// application quits.
        /// </summary>
        void OnApplicationQuit()
        {
            // save and flush data on quit event
            DaemonSystemDataController.SaveDaemonData();
        }

        public async UniTask RunPendingMigrations()
        {
            await migrationRunner.RunPendingMigrations();
        }
    }
}
