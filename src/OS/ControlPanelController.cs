/*
 * Owns the desktop's system settings: it applies and stores display and post-processing options,
 * sets the user's theme and wallpaper, and runs the idle screensaver. Start applies the global
 * display settings. ConfigureDesktopScene, reached through Initialize or OnSceneLoad, loads the
 * per-user screensaver, theme and wallpaper settings, loads the screensaver scene additively, and
 * then OnConfiguredTask completes. Update counts idle seconds and, once the per-user wait time is
 * reached, starts the transition; ReceiveMessage zeroes that count on mouse and keyboard events
 * and dismisses a showing screensaver. The flags isScreenSaverShowing, isLoadingScreensaver and
 * IsFullScreenSequenceActive are shared by these paths and decide whether input or the timer may
 * act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Cutscene;
using DEInput;
using Event;
using OS.Daemon;
using OS.ScreenSaver;
using OS.Themes;
using Program;
using Progress;
using Settings;
using Sirenix.Serialization;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

namespace OS
{
    public class ControlPanelController : SceneBootstrappable, IDESubscriber<DEOSEvent>
    {
        /// <summary>
        /// Desktop background Image; ConfigureDesktopScene replaces it with the object named
        /// BackgroundImage found in the loaded scene.
        /// </summary>
        [SerializeField]
        private Image backgroundImageRef;
        /// <summary>
        /// Runs the visual change between desktop and screensaver; ConfigureDesktopScene also looks
        /// it up again by name.
        /// </summary>
        [SerializeField]
        private ScreenSaverTransitioner screenSaverTransitioner;

        /// <summary>
        /// Theme entries that SetTheme searches for the one whose id matches.
        /// </summary>
        [SerializeField]
        private List<DEThemeMetadata> themes;

        [Header("CRT Filter Options")]
        [SerializeField] 
        private List<DEChromaticAberrationMapping> chromaticAberrationMappings;

        [SerializeField]
        private List<DEScanlineStrengthMapping> scanlineStrengthMappings;

        /// <summary>
        /// True from StartScreenSaverTransition until the desktop is restored; it blocks a second
        /// transition and makes counted input dismiss the screensaver.
        /// </summary>
        public bool isScreenSaverShowing = false;
        /// <summary>
        /// Set while a cutscene-type screensaver is selected; Update does not auto-start the
        /// screensaver while it is true.
        /// </summary>
        public bool IsFullScreenSequenceActive { get; private set; }

        /// <summary>
        /// ConfigureDesktopScene callers replace this with a fresh source before each run and
        /// complete it afterwards, so OnConfiguredTask hands out the task of the latest run.
        /// </summary>
        private UniTaskCompletionSource onConfiguredTaskSource = new UniTaskCompletionSource();
        public UniTask OnConfiguredTask 
        { 
            get { 
                return onConfiguredTaskSource.Task; 
            }
        }

        // Screensaver Scenes
        [SerializeField, OdinSerialize]
        private Dictionary<DEScreenSaver, DEScreenSaverMetadata>
            screenSaverToSceneNameDict = new Dictionary<DEScreenSaver, DEScreenSaverMetadata>();
        /// <summary>
        /// Most lookups in both dictionaries use the indexer, so an enum value missing from the map
        /// throws KeyNotFoundException; GetDesktopWallpaperFromEnum does not throw.
        /// </summary>
        [SerializeField, OdinSerialize]
        private Dictionary<DEDesktopWallpaper, DEWallpaperMetadata> wallpaperToScreenNameDict =
            new Dictionary<DEDesktopWallpaper, DEWallpaperMetadata>();

        /// <summary>
        /// Controller of the loaded screensaver scene; TriggerSS restores the desktop instead of
        /// activating it when this is missing.
        /// </summary>
        private ScreenSaverController currentScreenSaverController;
        
        private DEUser currentUser;

        // Screen Saver variables
        private bool isPreviewScreenSavers = false;
        /// <summary>
        /// True between starting a transition and TriggerSS; ReceiveMessage drops input meanwhile,
        /// so the transition cannot be cancelled half way.
        /// </summary>
        private bool isLoadingScreensaver = false;

        /// <summary>
        /// Seconds since the last counted input; Update advances it and compares it with the wait
        /// time and the showcase timeout.
        /// </summary>
        private float lastTimeSinceInteraction = 0;
        
        /// <summary>
        /// Camera captured at configuration; it is disabled while a screensaver shows and
        /// re-enabled on each restore path.
        /// </summary>
        private Camera mainDesktopCamera;

        // Settings
        private FloatDESetting selectedScreensaverWaitTime;
        /// <summary>
        /// Per-user settings loaded in ConfigureDesktopScene; the display settings below use
        /// DEUser.NotSet and are loaded in Start.
        /// </summary>
        private EnumDESetting<DEScreenSaver> selectedScreenSaverSetting;
        private EnumDESetting<DEThemeId> selectedThemeId;
        private EnumDESetting<DEDesktopWallpaper> selectedWallpaper;

        // Monitor / Display Settings
        private StringDESetting screenResolutionSetting;
        private BoolDESetting crtFilterEnabledSetting;
        private BoolDESetting chromaticOffsetSetting;
        private BoolDESetting scanlineEnabledSetting;
        private BoolDESetting lensDistortionSetting;
        private BoolDESetting filmGrainEnabledSetting;
        private EnumDESetting<DEAntiAliasingMode> antiAliasingSetting;

        // Cached Settings
        private FloatDESetting cachedScreensaverWaitTime;
        /// <summary>
        /// Read from the same per-user keys as the selections and used to remember the previous
        /// choice when SetScreenSaver or SetScreenSaverWaitTime is asked to cache it.
        /// </summary>
        private EnumDESetting<DEScreenSaver> cachedScreenSaverSetting;
        
        // Current wallpaper
        private bool isCurrentWallpaperCustom = false;
        private DEDesktopWallpaper currentDesktopWallpaper;

        // Max wait frames when waiting for the ScreenSaverController to initialize
        private const int ScreenSaverControllerMaxWaitFrames = 120;

        // Pizarro Settings
        private DEPizarroAnimation customPizarroAnimation;
        private bool overridePizarroDialogue;
        private bool disablePizarroReplyBubble;
        private string customPizarroDialogue;

        // Timer til showcase
        private float showcaseTimeout = 300; // 5 min
        
        /// <summary>
        /// Applies the global display settings in order: resolution, display mode, CRT, scanlines,
        /// lens distortion, chromatic offset, film grain and anti-aliasing. Each is looked up with
        /// DEUser.NotSet, and a setting that does not cast to the expected type is skipped. As
        /// async void, nothing can await this method.
        /// </summary>
        private async void Start()
        {
            // Subscribe to events
            DEOSObserver.Instance.AddSubscriber(this);

            // Load Display Settings
            screenResolutionSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.ScreenResolution, DEUser.NotSet) as StringDESetting;
            // SetScreenResolution also writes the value back and yields a frame before returning.
            await SetScreenResolution(screenResolutionSetting?.GetValue());

            var displayModeSetting = DESettingsProvider.GetSettingFromKey<FullScreenMode>(DESettingKey.DisplayMode, DEUser.NotSet) as EnumDESetting<FullScreenMode>;
            if (displayModeSetting != null)
            {
                var displayMode = displayModeSetting.GetValue();

                // Gives the setting the mode it already holds, so it is applied again, not
                // changed.
                await displayModeSetting.SetNewValue(displayMode);
            }

            crtFilterEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.FullCRTMode, DEUser.NotSet) as BoolDESetting;
            if (crtFilterEnabledSetting != null)
            {
                // The CRT filter is only applied here; unlike the effects below, its value is not
                // written back.
                PostProcessingVFXController.Instance.ToggleCrtFilter(crtFilterEnabledSetting.GetValue());
            }

            scanlineEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.Scanlines, DEUser.NotSet) as BoolDESetting;
            if (scanlineEnabledSetting != null)
            {
                // The Set helpers both apply the effect and store the value, so the loaded value
                // is stored again unchanged.
                await SetScanlinesEnabled(scanlineEnabledSetting.GetValue());
            }

            lensDistortionSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.LensDistortion, DEUser.NotSet) as BoolDESetting;
            if (lensDistortionSetting != null)
            {
                await SetLensDistortionEnabled(lensDistortionSetting.GetValue());
            }

            chromaticOffsetSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.ChromaticOffset, DEUser.NotSet) as BoolDESetting;
            if (chromaticOffsetSetting != null)
            {
                await SetChromaticOffsetEnabled(chromaticOffsetSetting.GetValue());
            }

            filmGrainEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.FilmGrain, DEUser.NotSet) as BoolDESetting;
            if (filmGrainEnabledSetting != null)
            {
                await SetFilmGrainEnabled(filmGrainEnabledSetting.GetValue());
            }

            antiAliasingSetting = DESettingsProvider.GetSettingFromKey<DEAntiAliasingMode>(DESettingKey.AntiAliasingMode, DEUser.NotSet) as EnumDESetting<DEAntiAliasingMode>;
            if (antiAliasingSetting != null)
            {
                // Applied without storing, since the value was just read.
                ApplyAASetting(antiAliasingSetting.GetValue());
            }
        }

        // Configure the desktop when scene is loaded
        private async UniTask ConfigureDesktopScene()
        {
            // A call made while IsLoadingDesktop is set returns at once; the finally block clears
            // the flag on every exit path.
            try
            {
                if (IsLoadingDesktop)
                {
                    return;
                }

                IsLoadingDesktop = true;

                // Idle time counts from the moment the desktop is configured.
                lastTimeSinceInteraction = 0f;
                
                mainDesktopCamera = Camera.main;

                // Objects are found by name, so renaming ScreenSaverTransitioner or
                // BackgroundImage in the desktop scene makes GetComponent run on null and throw.
                var screensaverTransitionerObject = GameObject.Find("ScreenSaverTransitioner");
                screenSaverTransitioner = screensaverTransitionerObject.GetComponent<ScreenSaverTransitioner>();
                currentUser = SaveDataManager.Instance.GetCurrentUserOverridingGuppy();

                selectedScreenSaverSetting = DESettingsProvider.GetSettingFromKey<DEScreenSaver>(DESettingKey.CurrentScreenSaver, currentUser) as EnumDESetting<DEScreenSaver>;
                if (selectedScreenSaverSetting != null)
                {
                    await selectedScreenSaverSetting.Load();
                }
                // Screensaver setting cache
                cachedScreenSaverSetting = DESettingsProvider.GetSettingFromKey<DEScreenSaver>(DESettingKey.CurrentScreenSaver, currentUser) as EnumDESetting<DEScreenSaver>;
                if (cachedScreenSaverSetting != null)
                {
                    await cachedScreenSaverSetting.Load();
                }
            
                selectedThemeId = DESettingsProvider.GetSettingFromKey<DEThemeId>(DESettingKey.CurrentDETheme, currentUser) as EnumDESetting<DEThemeId>;
                if (selectedThemeId != null)
                {
                    await selectedThemeId.Load();
                }
            
                selectedWallpaper = DESettingsProvider.GetSettingFromKey<DEDesktopWallpaper>(DESettingKey.DesktopWallpaper, currentUser) as EnumDESetting<DEDesktopWallpaper>;
                if (selectedWallpaper != null)
                {
                    await selectedWallpaper.Load();
                }

                // Screensaver could be null now because if it failed on load we simply return null
                if (selectedScreenSaverSetting != null) 
                {
                    // Loads the chosen screensaver's scene additively so its controller exists
                    // before the timer can fire.
                    await DESceneUtils.LoadSceneAdditively(screenSaverToSceneNameDict[selectedScreenSaverSetting.GetValue()].sceneName);
                }
                // FindObjectOfType searches all loaded scenes and returns the first match.
                currentScreenSaverController = FindObjectOfType<ScreenSaverController>();

                backgroundImageRef = GameObject.Find("BackgroundImage").GetComponent<Image>();
                
                selectedScreensaverWaitTime = DESettingsProvider.GetSettingFromKey<float>(DESettingKey.ScreenSaverWaitTime, currentUser) as FloatDESetting;
                if (selectedScreensaverWaitTime != null)
                {
                    await selectedScreensaverWaitTime.Load();
                }
                // Screensaver wait time cache
                cachedScreensaverWaitTime = DESettingsProvider.GetSettingFromKey<float>(DESettingKey.ScreenSaverWaitTime, currentUser) as FloatDESetting;
                if (cachedScreensaverWaitTime != null)
                {
                    await cachedScreensaverWaitTime.Load();
                }
                // Set before the theme and wallpaper are applied, so the timer runs as soon as the
                // wait time is known.
                didLoadScreensaverWaitTime = true;

                await SetCurrentUserTheme();

                if (selectedWallpaper != null)
                {
                    await SetDesktopWallpaper(selectedWallpaper.GetValue());
                }
            }
            finally
            {
                IsLoadingDesktop = false;
            }
        }

        /// <summary>
        /// Public and settable, so other code can read or set the guard that ConfigureDesktopScene
        /// checks.
        /// </summary>
        public bool IsLoadingDesktop { get; set; }

        /// <summary>
        /// Applies the mode first, then stores it; antiAliasingSetting must have been found in
        /// Start.
        /// </summary>
        public async UniTask SetAntiAliasingMode(DEAntiAliasingMode mode)
        {
            ApplyAASetting(mode);
            await antiAliasingSetting.SetNewValue(mode);
        }

        public void ApplyAASetting(DEAntiAliasingMode mode)
        {
            PostProcessingVFXController.Instance.SetAntiAliasing(mode);
            Debug.Log($"Applied Anti-Aliasing Mode: {mode}");
        }

        /// <summary>
        /// Keeps Update idle until the wait-time setting has been loaded.
        /// </summary>
        private bool didLoadScreensaverWaitTime = false;
        
        /// <summary>
        /// Example: with a wait time of 60, StartScreenSaverTransition is called after about 60
        /// seconds without counted input; any input in between restarts the count at zero.
        /// </summary>
        void Update()
        {
            if (!didLoadScreensaverWaitTime) {  return; }

            if (!IsFullScreenSequenceActive 
                && lastTimeSinceInteraction >= selectedScreensaverWaitTime.GetValue()
                && !isScreenSaverShowing)
            {
                // During a cutscene the count restarts, and StartScreenSaverTransition also
                // returns early during one, so the screensaver never starts over a cutscene.
                if (CutsceneController.Instance.IsCutscenePlaying()) 
                {
                    lastTimeSinceInteraction = 0f;
                }

                StartScreenSaverTransition();
            }

            // Showcase Timeout
            if (BuildType.IsShowcase && lastTimeSinceInteraction >= showcaseTimeout)
            {
                // Showcase builds restart the demo after 300 idle seconds; a default callback
                // context is passed because no input action triggered the restart.
                InputController.Instance.RestartDemo(default(InputAction.CallbackContext));
            }

            // Added after the checks, so this frame's comparisons use the time up to the previous
            // frame.
            lastTimeSinceInteraction += Time.deltaTime;
        }
        
        /// <summary>
        /// Unhooks the scene callback and the OS event subscription so the destroyed object gets no
        /// further calls.
        /// </summary>
        void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoad;
            DEOSObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Reconfigures when a desktop scene loads; the completion source is replaced first so
        /// awaiters of OnConfiguredTask wait for this run.
        /// </summary>
        private async void OnSceneLoad(Scene scene, LoadSceneMode sceneMode)
        {
            if (DesktopExplorerUtils.IsDesktopScene(scene))
            {
                onConfiguredTaskSource = new UniTaskCompletionSource();
                await ConfigureDesktopScene();
                onConfiguredTaskSource.TrySetResult();
            }
        }
        
        ///
        /// Receive messages to handle system variables
        ///
        public void ReceiveMessage(DEOSEvent deEvent)
        {
            // Only pointer and keyboard events count as interaction; other OS events leave the
            // idle timer running.
            var allowedEventTypes = new DEOSEventType[]
            {
                DEOSEventType.MouseUp,
                DEOSEventType.MouseDown,
                DEOSEventType.MouseMove,
                DEOSEventType.KeyboardInput,
            };
            
            if (!allowedEventTypes.Contains(deEvent.OSEventType))
            {
                return;
            }
            
            // Clicks on objects whose name contains PreviewButton are ignored, so the click that
            // starts a preview does not count as input that would dismiss it.
            if (deEvent.ClickedObject && deEvent.ClickedObject.name.Contains("PreviewButton"))
            {
                return;
            }

            // Input during the transition is dropped until TriggerSS clears the flag.
            if (isLoadingScreensaver)
            {
                return;
            }
            
            // Abstract this so FSS can unset the Screen Saver bool
            ResetTimeElapsedSinceInteraction();
        }

        ///
        /// SceneBootstrappable Implementation
        ///
        public override DESceneType[] GetTargetScenes()
        {
            // Bootstrapped only for the desktop scene type.
            return new[] {
                DESceneType.Desktop
            };
        }

        /// <summary>
        /// Same sequence as OnSceneLoad, for when the desktop is already the active scene at
        /// bootstrap.
        /// </summary>
        public override async UniTask Initialize()
        {
            if (DesktopExplorerUtils.IsDesktopScene(SceneManager.GetActiveScene())) {
                onConfiguredTaskSource = new UniTaskCompletionSource();
                await ConfigureDesktopScene();
                onConfiguredTaskSource.TrySetResult();
            }
        }

        ///
        /// Public API for Theme Settings
        ///

        private async UniTask SetCurrentUserTheme()
        {
            // Uses the loaded per-user theme id, so selectedThemeId must have been found in
            // ConfigureDesktopScene.
            await DEThemeManager.Instance.SetTheme(selectedThemeId.GetValue());
        }

        /// <summary>
        /// Sets every visual property each time, so a solid-colour wallpaper with a null sprite
        /// shows only the colour; preserveAspect is always turned off, and the custom flag is
        /// recorded.
        /// </summary>
        public void SetBackgroundImage(Sprite sprite, Color color, Image.Type backgroundImageType = Image.Type.Simple, float pixelsPerUnit = 1.0f, bool isCustom = false) {
            backgroundImageRef.sprite = sprite;
            backgroundImageRef.color = color;
            backgroundImageRef.type = backgroundImageType;
            backgroundImageRef.pixelsPerUnitMultiplier = pixelsPerUnit;
            backgroundImageRef.preserveAspect = false;
            isCurrentWallpaperCustom = isCustom;
        }

        ///
        /// Public API for Desktop Wallpaper Settings
        ///

        public async UniTask SetDesktopWallpaper(DEDesktopWallpaper wallpaper)
        {
            // Recorded before any await, so GetCurrentDesktopWallpaper reports the new choice even
            // while a localized sprite is still loading.
            currentDesktopWallpaper = wallpaper;
            
            var wallpaperMetadata = wallpaperToScreenNameDict[wallpaper];
            // Three cases: a solid colour draws the tint without a sprite, a localized wallpaper
            // loads its sprite by key asynchronously, and any other uses the sprite stored in the
            // metadata, untinted.
            if (wallpaperMetadata.isSolidColor)
            {
                SetBackgroundImage(null, wallpaperMetadata.color, Image.Type.Simple);
            }
            else if (wallpaperMetadata.isLocalizedWallpaper)
            {
                var locSprite = await LocalizationUtils.LoadLocalizedSpriteAsync(wallpaperMetadata.localizedWallpaperLocKey);
                SetBackgroundImage(locSprite, Color.white, Image.Type.Simple);
            }
            else
            {
                SetBackgroundImage(wallpaperMetadata.sprite, Color.white, Image.Type.Simple);
            }

            // Sent after the image is set, so listeners see the new background.
            DEOSEvent.Sender.SendDesktopWallpaperChanged();
        }
        
        public DEWallpaperMetadata GetDesktopWallpaperFromEnum(DEDesktopWallpaper wallpaper)
        {
            // Unlike the indexer used elsewhere, a missing key yields the type's default value
            // instead of throwing.
            wallpaperToScreenNameDict.TryGetValue(wallpaper, out var value);
            return value;
        }

        public DEDesktopWallpaper GetCurrentDesktopWallpaper()
        {
            return currentDesktopWallpaper;
        }

        public DEWallpaperMetadata GetCurrentDesktopWallpaperMetadata()
        {
            return GetDesktopWallpaperFromEnum(currentDesktopWallpaper);
        }
        
        ///
        /// Public API for Theme Settings
        ///
        
        public void SetTheme(DEThemeId themeId)
        {
            // Linear search over the inspector list; if ids repeat, the first matching entry wins.
            var deTheme = themes.FirstOrDefault(metadata => metadata.themeIdId == themeId);

            // Nothing is saved or broadcast unless the matched entry has a theme asset.
            if (deTheme.deThemeScriptableObject)
            {
                // The save is started but not awaited, and the theme event goes out immediately.
                selectedThemeId?.SetNewValue(themeId);
                DEThemeObserver.Instance.SendMessage(new DEThemeEvent(deTheme.deThemeScriptableObject));
            }
        }
        
        public DETheme GetTheme()
        {
            return DEThemeManager.Instance.GetTheme();
        }

        public DEThemeId GetThemeId()
        {
            return selectedThemeId.GetValue();
        }

        ///
        /// Public Screen Saver API 
        ///
        public async UniTask SetScreenSaver(DEScreenSaver screenSaver, bool cachePreviousScreenSaver = false)
        {
            // Choosing a screensaver counts as interaction, so the idle timer restarts even when
            // the choice is unchanged.
            ResetTimeElapsedSinceInteraction();

            var previousScreenSaver = selectedScreenSaverSetting.GetValue();

            // If the screen saver is already set, no need to proceed
            if (screenSaver == previousScreenSaver) 
            {
                return; 
            }

            // Cutscene-type screensavers set this flag, which stops Update from starting the idle
            // screensaver until a restore clears it.
            IsFullScreenSequenceActive = DesktopExplorerUtils.CheckIfScreensaverIsCutscene(screenSaver);

            // Load Fullscreen SS seperately and cache
            if (cachePreviousScreenSaver && !DesktopExplorerUtils.CheckIfScreensaverIsCutscene(previousScreenSaver)) 
            {
                // Only a regular screensaver is cached, so the cache keeps naming one that can be
                // reloaded after a cutscene.
                await cachedScreenSaverSetting.SetNewValue(previousScreenSaver);
            }

            // Unload non fullscreen ss
            string sceneName = screenSaverToSceneNameDict[previousScreenSaver].sceneName;
            
            // The previous screensaver's scene is unloaded only when it is loaded.
            var scene = SceneManager.GetSceneByName(sceneName);
            
            if (scene.isLoaded)
            {
                await SceneManager.UnloadSceneAsync(sceneName);
            }

            // Only set the ss if it's not a cutscene
            if (!DesktopExplorerUtils.CheckIfScreensaverIsCutscene(screenSaver)) 
            {
                // A cutscene screensaver is never saved as the selection, so the stored setting
                // still names the last regular one. Example: going from A to a cutscene keeps A
                // stored, and a later SetScreenSaver(A) returns early as unchanged.
                await selectedScreenSaverSetting.SetNewValue(screenSaver);
            }

            // Load the new ss scene if it isn't loaded yet, otherwise the game won't find its screen saver controller
            sceneName = screenSaverToSceneNameDict[screenSaver].sceneName;
            
            var fSSScene = SceneManager.GetSceneByName(sceneName);
            if (!fSSScene.isLoaded)
            {
                await DESceneUtils.LoadSceneAdditively(sceneName);
            }

            // Wait until the scene is fully loaded and initialized before getting the screen saver controller
            currentScreenSaverController = await WaitForScreenSaverController(sceneName);
        }

        /// <summary>
        /// Polls the named scene once per frame for up to ScreenSaverControllerMaxWaitFrames
        /// frames, because the controller may not exist right after the additive load; that is
        /// about two seconds at 60 frames per second. After logging, it returns null, and TriggerSS
        /// turns that into a desktop restore.
        /// </summary>
        private async UniTask<ScreenSaverController> WaitForScreenSaverController(string sceneName)
        {
            for (int frame = 0; frame < ScreenSaverControllerMaxWaitFrames; frame++)
            {
                var controller = DESceneUtils.FindObjectOfTypeInScene<ScreenSaverController>(sceneName);
                if (controller)
                {
                    return controller;
                }

                // wait one frame before retry
                await UniTask.Yield();
            }

            Debug.LogError($"ScreenSaverController not found in scene '{sceneName}' after waiting.");
            return null;
        }

        /// <summary>
        /// No check is made that the scene is loaded, so callers must pass a screensaver whose
        /// scene is loaded.
        /// </summary>
        public async UniTask UnloadFssScreensaver(DEScreenSaver screenSaver) 
        {
            string sceneName = screenSaverToSceneNameDict[screenSaver].sceneName;
            await SceneManager.UnloadSceneAsync(sceneName);
        }

        public DEScreenSaver GetCurrentScreenSaver()
        {
            return selectedScreenSaverSetting.GetValue();
        }

        public DEScreenSaver GetCachedScreenSaver()
        {
            return cachedScreenSaverSetting.GetValue();
        }

        /// <summary>
        /// With caching, the old wait time is stored before the new one replaces it; the timer is
        /// then reset, so the new wait counts from now.
        /// </summary>
        public async UniTask SetScreenSaverWaitTime(float waitTime, bool cachePreviousWaitTime = false)
        {
            if (cachePreviousWaitTime)
            {
                await cachedScreensaverWaitTime.SetNewValue(selectedScreensaverWaitTime.GetValue());
            }

            await selectedScreensaverWaitTime.SetNewValue(waitTime);

            ResetTimeElapsedSinceInteraction();
        }

        public float GetScreenSaverWaitTime()
        {
            return selectedScreensaverWaitTime.GetValue();
        }

        /// <summary>
        /// A stored value of zero counts as unset. Example: a cached 0 returns the setting's
        /// default, while a cached 45 returns 45.
        /// </summary>
        public float GetCachedScreenSaverWaitTime()
        {
            // Fall back to the default wait time if the cached value is unset
            if (cachedScreensaverWaitTime.GetValue() != 0) 
            {
                return cachedScreensaverWaitTime.GetValue();
            }

            return cachedScreensaverWaitTime.GetDefaultValue();
        }

        public async UniTask SetScreenResolution(string deScreenResolution)
        {
            // FullScreenWindow is used when no display-mode setting is found.
            var displayMode = (DESettingsProvider.GetSettingFromKey<FullScreenMode>(DESettingKey.DisplayMode, DEUser.NotSet) as EnumDESetting<FullScreenMode>)?.GetValue() ?? FullScreenMode.FullScreenWindow;
            
            // The resolution string becomes width and height, used as Item1 and Item2 below.
            var resolutionComponents = DesktopExplorerUtils.GetResolutionComponents(deScreenResolution);
            Screen.SetResolution(resolutionComponents.Item1, resolutionComponents.Item2, displayMode);
            Screen.fullScreenMode = displayMode;

            Debug.Log($"New Screen Resolution: {deScreenResolution}, fullscreen mode: {displayMode}");
            
            // Save the screen resolution to the user setting
            await screenResolutionSetting.SetNewValue(deScreenResolution);
            
            // Wait until the next frame to reposition the UI cursor
            await UniTask.Yield();
            
            InputController.Instance.OnScreenResolutionChange();
        }


        /// <summary>
        /// Each effect setter applies the change to PostProcessingVFXController first and then
        /// stores it, so the visual change shows before the save completes.
        /// </summary>
        public async UniTask SetCRTFilterEnabled(bool crtEnabled)
        {
            PostProcessingVFXController.Instance.ToggleCrtFilter(crtEnabled);
            Debug.Log($"CRT Filter enabled: {crtEnabled}");

            await crtFilterEnabledSetting.SetNewValue(crtEnabled);
        }

        public async UniTask SetScanlinesEnabled(bool scanlineEnabled)
        {
            PostProcessingVFXController.Instance.SetScanlineStrengthEnabled(scanlineEnabled);
            Debug.Log($"New Scanline Strength level: {scanlineEnabled}");

            await scanlineEnabledSetting.SetNewValue(scanlineEnabled);
        }

        public async UniTask SetLensDistortionEnabled(bool lensDistEnabled)
        {
            PostProcessingVFXController.Instance.ToggleLensDistortion(lensDistEnabled);
            Debug.Log($"Lens Distortion enabled: {lensDistEnabled}");

            await lensDistortionSetting.SetNewValue(lensDistEnabled);
        }

        public async UniTask SetChromaticOffsetEnabled(bool chromaticOffsetEnabled)
        {
            PostProcessingVFXController.Instance.SetChromaticAberrationEnabled(chromaticOffsetEnabled);
            Debug.Log($"Chromatic Offset: {chromaticOffsetEnabled}");

            await chromaticOffsetSetting.SetNewValue(chromaticOffsetEnabled);
        }

        public async UniTask SetFilmGrainEnabled(bool filmGrainEnabled)
        {
            PostProcessingVFXController.Instance.ToggleFilmGrain(filmGrainEnabled);
            Debug.Log($"FilmGrain enabled: {filmGrainEnabled}");

            await filmGrainEnabledSetting.SetNewValue(filmGrainEnabled);
        }

        ///
        /// Public API for Screen Saver Scene Management
        ///
        
        public DEScreenSaverMetadata GetScreenSaverMetadata(DEScreenSaver deScreenSaver)
        {
            // Throws KeyNotFoundException for a screensaver that is not in the dictionary.
            return screenSaverToSceneNameDict[deScreenSaver];
        }
        
        /// <summary>
        /// Does nothing while a screensaver shows or a cutscene plays. Otherwise it sets both
        /// flags, so input is ignored until TriggerSS runs, then announces the activation and
        /// starts the transitioner's change.
        /// </summary>
        public void StartScreenSaverTransition()
        {
            if (isScreenSaverShowing || (CutsceneController.Instance && CutsceneController.Instance.IsCutscenePlaying()))
            {
                return;
            }
                
            isScreenSaverShowing = true;
            isLoadingScreensaver = true;
            DEOSEvent.Sender.SendScreenSaverActivated();
            screenSaverTransitioner.TriggerChangeFrom();
        }

        /// <summary>
        /// Same path as the idle trigger; ReceiveMessage excludes preview buttons, so the click
        /// that started it does not undo it.
        /// </summary>
        public void PreviewScreenSaver()
        {
            StartScreenSaverTransition();
        }

        /// <summary>
        /// Final step of a transition: clears the loading flag so input counts again, then either
        /// activates the controller and hides the desktop camera, or, with no controller, resets
        /// both flags and shows the desktop again.
        /// </summary>
        void TriggerSS() 
        {
            isLoadingScreensaver = false;

            if (!currentScreenSaverController)
            {
                Debug.LogError("currentScreenSaverController is null; aborting screensaver and restoring desktop.");
                isScreenSaverShowing = false;
                IsFullScreenSequenceActive = false;
                mainDesktopCamera.gameObject.SetActive(true);
                screenSaverTransitioner.ShowDesktop(false); // Use !show to restore desktop
                return;
            }

            currentScreenSaverController.ActivateScreenSaver();
            mainDesktopCamera.gameObject.SetActive(false);
        }

        /// <summary>
        /// ShowScreenSaver and TriggerFSSScreenImmediate do the same thing: mark the screensaver as
        /// showing and run TriggerSS.
        /// </summary>
        public void ShowScreenSaver()
        {
            isScreenSaverShowing = true;
            TriggerSS();
        }

        public void TriggerFSSScreenImmediate() 
        {
            isScreenSaverShowing = true;
            TriggerSS();
        }

        /// <summary>
        /// Called for each counted input. Zeroes the timer, then returns if the controller reports
        /// it is locked in the screensaver, or if no screensaver shows; only otherwise is the
        /// screensaver cleared.
        /// </summary>
        public void ResetTimeElapsedSinceInteraction()
        {
            lastTimeSinceInteraction = 0f;
            
            if (currentScreenSaverController && currentScreenSaverController.IsLockedInScreenSaver())
            {
                return;
            }
            
            if (!isScreenSaverShowing)
            {
                return;
            }

            ClearScreenSaverOnDesktop();
        }

        /// <summary>
        /// Restores the desktop: stops the ambience, clears both flags so the timer can fire again,
        /// re-enables the desktop camera and deactivates the current controller.
        /// </summary>
        private void ClearScreenSaverOnDesktop()
        {
            AudioController.Instance.StopScreensaver3DAmbience();
            
            isScreenSaverShowing = false;
            IsFullScreenSequenceActive = false;
            
            mainDesktopCamera.gameObject.SetActive(true);
            screenSaverTransitioner.ShowDesktop(false); // Use !show to restore desktop
            
            currentScreenSaverController.DeactivateScreenSaver();
        }

        public void DeActivateScreenSaver()
        {
            ClearScreenSaverOnDesktop();
        }

        /// <summary>
        /// Variant for a full-screen screensaver given by the caller: deactivates that controller
        /// instead of the current one, then unloads its scene. As async void, callers cannot wait
        /// for the unload.
        /// </summary>
        public async void DeActivateScreenSaver(ScreenSaverController customFSSScreenSaver, DEScreenSaver screenSaver)
        {
            AudioController.Instance.StopScreensaver3DAmbience();

            isScreenSaverShowing = false;
            IsFullScreenSequenceActive = false;

            mainDesktopCamera.gameObject.SetActive(true);
            screenSaverTransitioner.ShowDesktop(false); // Use !show to restore desktop

            customFSSScreenSaver.DeactivateScreenSaver();

            // Unload FSS
            string sceneName = screenSaverToSceneNameDict[screenSaver].sceneName;
            await SceneManager.UnloadSceneAsync(sceneName);
        }

        /// <summary>
        /// Unloads and reloads the saved screensaver's scene, so that scene must be loaded;
        /// FindObjectOfType then searches all loaded scenes, not just this one.
        /// </summary>
        public async UniTask ReloadScreenSaver() 
        {
            // Load non fullscreen screen saver since we're returning from a fullscreen
            ResetTimeElapsedSinceInteraction();
            var screensaver = selectedScreenSaverSetting.GetValue();

            var sceneName = screenSaverToSceneNameDict[screensaver].sceneName;

            await SceneManager.UnloadSceneAsync(sceneName);

            await DESceneUtils.LoadSceneAdditively(screenSaverToSceneNameDict[screensaver].sceneName);
            currentScreenSaverController = FindObjectOfType<ScreenSaverController>();
        }

        /// <summary>
        /// The Pizarro animation and dialogue options are only stored here; within this class, only
        /// their getters read them.
        /// </summary>
        public DEPizarroAnimation GetCustomPizarroAnimation() 
        {
            return customPizarroAnimation;
        }

        public void SetCustomPizarroAnimation(DEPizarroAnimation selectedAnimation)
        {
            customPizarroAnimation = selectedAnimation;
        }

        public void SetOverridePizarroDialogue(bool overrideDialogue) 
        {
            overridePizarroDialogue = overrideDialogue;
        }
        
        public void SetDisablePizarroReply(bool disableReply) 
        {
            disablePizarroReplyBubble = disableReply;
        }

        public bool GetOverridePizarroDialogue() 
        {
            return overridePizarroDialogue;
        }

        public bool GetDisablePizarroReplyBubble() 
        {
            return disablePizarroReplyBubble;
        }

        public string GetCustomPizarroDialogue() 
        {
            return customPizarroDialogue;
        }

        public void SetCustomPizarroDialogue(string newDialogue) 
        {
            customPizarroDialogue = newDialogue;
        }

        void Awake()
        {
            // Keeps one instance: a later copy destroys its own GameObject before assigning
            // Instance, so the first copy stays registered.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        public static ControlPanelController Instance;

        private bool isFullScreenMode;

        public void SetFullScreenMode(bool fullScreenMode)
        {
            isFullScreenMode = fullScreenMode;
        }
    }
}
