/*
 * Drives the general settings panel. Each time it is enabled it reads the current theme,
 * resolution, display mode, anti-aliasing, wallpaper and CRT effect settings, fills the dropdowns
 * and toggles, and records each starting value. User changes only update the current* fields or
 * the toggle states until ApplyGeneralSettings pushes them through ControlPanelController and the
 * setting objects and makes them the new baseline. CancelGeneralSettings writes the recorded
 * baseline back and closes the window. Setting objects are looked up once in Awake, which Unity
 * runs before OnEnable, and theme events recolour the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using OS;
using OS.UI;
using Progress;
using SODefinitions.Themes;
using Steam;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using Sirenix.OdinInspector;
using Windows;

namespace Settings
{
    public class GeneralSettingsController : SerializedMonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Image backgroundImage;
        [SerializeField] private WindowController settingsWindow;

        [Header("Settings")]
        [SerializeField] private DEDropdownController themeDropdown;
        [SerializeField] private DEDropdownController screenResolutionDropdown;
        [SerializeField] private DEDropdownController displayModeDropdown;
        [SerializeField] private DEDropdownController antiAliasingDropdown;
        [SerializeField] private DEDropdownController wallpaperDropdown;
        [SerializeField] private Toggle crtFilterToggle;
        [SerializeField] private Toggle scanlinesToggle;
        [SerializeField] private Toggle lensDistortionToggle;
        [SerializeField] private Toggle chromaticOffsetToggle;
        [SerializeField] private Toggle filmGrainToggle;
        /// <summary>
        /// Removed from the normal wallpaper list in OnEnable; the podium override there replaces
        /// that list outright and ignores this one.
        /// </summary>
        [SerializeField] private List<DEDesktopWallpaper> wallpapersDenyList;
        /// <summary>
        /// Theme IDs removed from the theme dropdown; if the current theme is one of them, its name
        /// isn't found and the dropdown gets index -1.
        /// </summary>
        [SerializeField] private List<DEThemeId> themesDenyList;

        private EnumDESetting<DEDesktopWallpaper> backgroundImageSetting;
        private BoolDESetting fullCRTSetting;
        private BoolDESetting scanlinesEnabledSetting;
        private BoolDESetting lensDistortionEnabledSetting;
        private BoolDESetting chromaticOffsetEnabledSetting;
        private BoolDESetting filmGrainEnabledSetting;

        private ControlPanelController controlPanelRef;

        /// <summary>
        /// Screen resolution currently selected by the users
        /// Not returning the cached screen resolution in the settings
        /// </summary>
        private string currentSelectedScreenResolution;

        /// <summary>
        /// Stores the user selected display mode. We do not use the cached version from the settings directly
        /// to avoid the game breaking due to the mismatch in displaymode and resolution at game boot.
        /// </summary>
        private FullScreenMode currentSelectedDisplayMode;

        /// <summary>
        /// Anti Aliasing selection the user has selected
        /// </summary>
        private DEAntiAliasingMode currentSelectedAA;

        /// <summary>
        /// Theme selected by the user
        /// </summary>
        private DEThemeId currentSelectedTheme;

        /// <summary>
        /// Wallpaper selected by the user
        /// </summary>
        private DEDesktopWallpaper currentSelectedWallpaper;

        /// <summary>
        /// Is Chromatic Offset selected by the user
        /// </summary>
        private bool isChromaticOffsetEnabled;

        /// <summary>
        /// Are scanlines selected by the user
        /// </summary>
        private bool isScanlinesEnabled;

        /// <summary>
        /// Locale code selected by the user
        /// </summary>
        private string currentSelectedLocaleCode;

        /// <summary>
        /// Default screen resolution
        /// </summary>
        private string initialSelectedScreenResolution;

        /// <summary>
        /// Default Display mode
        /// </summary>
        private FullScreenMode initialSelectedDisplayMode;

        /// <summary>
        /// Default Anti Aliasing order
        /// </summary>
        private DEAntiAliasingMode initialSelectedAA;

        /// <summary>
        /// Default Theme
        /// </summary>
        private DEThemeId initialSelectedTheme;

        /// <summary>
        /// Default wallpaper
        /// </summary>
        private DEDesktopWallpaper initialSelectedWallpaper;

        /// <summary>
        /// Default CRT Filter
        /// </summary>
        private bool initialCRTFilter;

        /// <summary>
        /// Default Scanlines setting
        /// </summary>
        private bool initialScanlines;
        /// <summary>
        /// Starting states of the remaining effect toggles, written back by CancelGeneralSettings.
        /// </summary>
        private bool initialLensDistortion;
        private bool initialChromaticOffset;
        private bool initialFilmGrain;
        /// <summary>
        /// Localized theme names, kept in the same order as filteredThemeIds so a dropdown index
        /// maps straight to a theme ID.
        /// </summary>
        private readonly List<string> themeOptions = new();

        /// <summary>
        /// Theme IDs available for selection in the Dropdown.
        /// </summary>
        private List<DEThemeId> filteredThemeIds = new();

        /// <summary>
        /// Options shown for the Screen Resolution Dropdown.
        /// </summary>
        private List<string> screenResolutionOptions;

        /// <summary>
        /// Options shown for the Display Mode Dropdown.
        /// </summary>
        private List<string> displayModeOptions;

        /// <summary>
        /// Options shown for the Anti Aliasing dropdown.
        /// </summary>
        private List<string> antiAliasingOptions;

        /// <summary>
        /// Localized wallpaper names and the wallpaper IDs they stand for, kept index-for-index in
        /// step for OnWallpaperChanged.
        /// </summary>
        private readonly List<string> wallpaperOptions = new();
        private List<DEDesktopWallpaper> filteredWallpaperIds = new();


        private StringDESetting screenResolutionSetting;
        private ThemeHandler themeHandler;
        private EnumDESetting<FullScreenMode> selectedDisplayModeSetting;
        private EnumDESetting<DEAntiAliasingMode> selectedAASetting;


        /// <summary>
        /// Creates the theme handler and fetches every setting object once; OnEnable and the apply
        /// and cancel methods reuse these references, and an `as` cast leaves a field null if the
        /// provider returns a different setting type.
        /// </summary>
        void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();

            controlPanelRef = ControlPanelController.Instance;

            // The wallpaper setting is per user, keyed by the user that
            // GetCurrentUserOverridingGuppy returns.
            DEUser currentUser = SaveDataManager.Instance.GetCurrentUserOverridingGuppy();
            backgroundImageSetting = DESettingsProvider.GetSettingFromKey<DEDesktopWallpaper>(
                DESettingKey.DesktopWallpaper, currentUser) as EnumDESetting<DEDesktopWallpaper>;
            // All settings other than the wallpaper are fetched with DEUser.NotSet rather than the
            // current user.
            screenResolutionSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.ScreenResolution, DEUser.NotSet) as StringDESetting;
            selectedDisplayModeSetting = DESettingsProvider.GetSettingFromKey<FullScreenMode>(DESettingKey.DisplayMode, DEUser.NotSet) as EnumDESetting<FullScreenMode>;
            selectedAASetting = DESettingsProvider.GetSettingFromKey<DEAntiAliasingMode>(DESettingKey.AntiAliasingMode, DEUser.NotSet) as EnumDESetting<DEAntiAliasingMode>;
            fullCRTSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.FullCRTMode, DEUser.NotSet) as BoolDESetting;
            scanlinesEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.Scanlines, DEUser.NotSet) as BoolDESetting;
            lensDistortionEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.LensDistortion, DEUser.NotSet) as BoolDESetting;
            chromaticOffsetEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.ChromaticOffset, DEUser.NotSet) as BoolDESetting;
            filmGrainEnabledSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.FilmGrain, DEUser.NotSet) as BoolDESetting;
        }

        /// <summary>
        /// Runs on every enable, so the option lists are cleared first to avoid duplicate entries
        /// when the panel is reopened; the awaits let the dropdowns fill over several frames.
        /// </summary>
        async void OnEnable()
        {
            themeOptions.Clear();
            wallpaperOptions.Clear();

            filteredThemeIds = Enum.GetValues(typeof(DEThemeId))
                                    .Cast<DEThemeId>()
                                    .Except(themesDenyList).ToList();

            // Names are awaited one by one in list order so themeOptions[i] always names
            // filteredThemeIds[i], which OnThemeChanged relies on.
            foreach (var theme in filteredThemeIds)
            {
                var themeName = await theme.ToThemeNameString();
                themeOptions.Add(themeName);
            }

            currentSelectedTheme = controlPanelRef.GetThemeId();
            initialSelectedTheme = currentSelectedTheme;
            // The current theme is found by its localized name, not its ID.
            int themeIndex = themeOptions.IndexOf(await currentSelectedTheme.ToThemeNameString());
            themeDropdown.InitializeDropdown(themeOptions, themeIndex);
            themeDropdown.SetOnValueChangedListener(OnThemeChanged);

            screenResolutionOptions = Utils.DesktopExplorerUtils.GetSupportedResolutionOptions();
            currentSelectedScreenResolution = screenResolutionSetting.GetValue();
            initialSelectedScreenResolution = currentSelectedScreenResolution;
            // Matched by exact string; a saved resolution missing from the supported list yields
            // -1.
            int screenResolutionIndex = screenResolutionOptions.IndexOf(currentSelectedScreenResolution);
            screenResolutionDropdown.InitializeDropdown(screenResolutionOptions, screenResolutionIndex);
            screenResolutionDropdown.SetOnValueChangedListener(OnScreenResolutionChanged);

            displayModeOptions = await Utils.DesktopExplorerUtils.GetDisplayModeOptions();
            currentSelectedDisplayMode = selectedDisplayModeSetting.GetValue();
            initialSelectedDisplayMode = currentSelectedDisplayMode;
            // The dropdown position comes from SupportedDisplayModes, so displayModeOptions is
            // treated as listed in that same order; OnDisplayModeChanged maps back the same way.
            int displayModeIndex = Utils.DesktopExplorerUtils.SupportedDisplayModes.IndexOf(currentSelectedDisplayMode);
            displayModeDropdown.InitializeDropdown(displayModeOptions, displayModeIndex);
            displayModeDropdown.SetOnValueChangedListener(OnDisplayModeChanged);

            var aaModeNames = Enum.GetValues(typeof(DEAntiAliasingMode))
                                    .Cast<DEAntiAliasingMode>()
                                    .Select(mode => mode.GetLocalizedName());

            // WhenAll fetches every anti-aliasing name together and returns them in enum
            // declaration order.
            var localizedStrings = await UniTask.WhenAll(aaModeNames);
            antiAliasingOptions = localizedStrings.ToList();

            currentSelectedAA = selectedAASetting.GetValue();
            initialSelectedAA = currentSelectedAA;
            // The enum's integer value doubles as the dropdown index, and OnAntiAliasingChanged
            // casts back; this holds only while DEAntiAliasingMode values run 0, 1, 2 and on in
            // declaration order.
            int antiAliasingIndex = (int)currentSelectedAA;
            antiAliasingDropdown.InitializeDropdown(antiAliasingOptions, antiAliasingIndex);
            antiAliasingDropdown.SetOnValueChangedListener(OnAntiAliasingChanged);

            // I did not add an option in the store for the wallpaper so I add this override
            var user = SaveDataManager.Instance.GetCurrentUserOverridingGuppy();
            // Only the user passed to ValidateForUser changes; the wallpaper setting itself stays
            // keyed to the user fetched in Awake.
            if (user == DEUser.Guppy)
            {
                user = DEUser.Halibut;
            }

            // Starts from every wallpaper, drops the deny list, then keeps only those
            // ValidateForUser accepts for that user.
            filteredWallpaperIds = Enum.GetValues(typeof(DEDesktopWallpaper))
                                    .Cast<DEDesktopWallpaper>()
                                    .Except(wallpapersDenyList).Where(wallpaper => wallpaper.ValidateForUser(user)).ToList();

            currentSelectedWallpaper = backgroundImageSetting.GetValue();

            // Once the PXPodium puzzle has started, the list becomes a single wallpaper picked by
            // the temple podium state, the dropdown is locked and the selection forced to it; the
            // saved setting only changes if ApplyGeneralSettings runs.
            if (SaveDataManager.Instance.IsPuzzleStarted(Progress.Puzzles.DEPuzzleId.PXPodium))
            {
                var podiumState = Utils.DesktopExplorerUtils.GetTemplePodiumState();

                if (podiumState == Utils.DesktopExplorerUtils.PodiumState.NoPaths)
                {
                    filteredWallpaperIds = new List<DEDesktopWallpaper>
                        { DEDesktopWallpaper.TempleCeiling };
                }
                else
                {
                    filteredWallpaperIds = new List<DEDesktopWallpaper>
                        { DEDesktopWallpaper.TemplePathChosen };
                }
                wallpaperDropdown.tmpDropdown.interactable = false;

                currentSelectedWallpaper = filteredWallpaperIds.First();
            }

            // Names are fetched in order so wallpaperOptions[i] matches filteredWallpaperIds[i].
            wallpaperOptions.Clear();
            foreach (var wallpaper in filteredWallpaperIds)
            {
                var wallpaperName = await wallpaper.ToWallpaperNameString();
                wallpaperOptions.Add(wallpaperName);
            }

            // Recorded after the podium override, so a forced wallpaper counts as the starting
            // value for Cancel and for the achievement check.
            initialSelectedWallpaper = currentSelectedWallpaper;
            int wallpaperIndex = wallpaperOptions.IndexOf(await currentSelectedWallpaper.ToWallpaperNameString());
            wallpaperDropdown.InitializeDropdown(wallpaperOptions, wallpaperIndex);
            wallpaperDropdown.SetOnValueChangedListener(OnWallpaperChanged);

            // The listener is attached before isOn is assigned, so loading a CRT value that
            // differs from the toggle's state fires OnCRTFilterToggle and sets all four effect
            // toggles to match; the next lines then overwrite them with their own saved values, so
            // they must stay after this one.
            crtFilterToggle.onValueChanged.AddListener(OnCRTFilterToggle);
            crtFilterToggle.isOn = fullCRTSetting.GetValue();
            initialCRTFilter = fullCRTSetting.GetValue();
            scanlinesToggle.isOn = scanlinesEnabledSetting.GetValue();
            initialScanlines = scanlinesEnabledSetting.GetValue();
            lensDistortionToggle.isOn = lensDistortionEnabledSetting.GetValue();
            initialLensDistortion = lensDistortionEnabledSetting.GetValue();
            chromaticOffsetToggle.isOn = chromaticOffsetEnabledSetting.GetValue();
            initialChromaticOffset = chromaticOffsetEnabledSetting.GetValue();
            filmGrainToggle.isOn = filmGrainEnabledSetting.GetValue();
            initialFilmGrain = filmGrainEnabledSetting.GetValue();

            DEUser currentDEUser = SaveDataManager.Instance.GetCurrentUser();
            // For these three users the wallpaper dropdown is locked; GetCurrentUser is used here,
            // not the Guppy-overriding lookup.
            if (currentDEUser == DEUser.GMaximus || currentDEUser == DEUser.GAdmin || currentDEUser == DEUser.GHalibut)
            {
                wallpaperDropdown.tmpDropdown.interactable = false;
            }
        }

        void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        /// <summary>
        /// Dropdown indices map straight into the parallel lists built in OnEnable; the passed
        /// display string is ignored.
        /// </summary>
        private void OnWallpaperChanged(int index, string stringValue)
        {
            currentSelectedWallpaper = filteredWallpaperIds[index];
        }

        private void OnThemeChanged(int index, string stringValue)
        {
            currentSelectedTheme = filteredThemeIds[index];
        }

        /// <summary>
        /// The resolution string itself is the stored value, taken from the options list by index.
        /// </summary>
        private void OnScreenResolutionChanged(int index, string stringValue)
        {
            currentSelectedScreenResolution = screenResolutionOptions[index];
        }

        private void OnDisplayModeChanged(int index, string stringValue)
        {
            currentSelectedDisplayMode = Utils.DesktopExplorerUtils.SupportedDisplayModes[index];
        }

        private void OnAntiAliasingChanged(int index, string stringValue)
        {
            currentSelectedAA = (DEAntiAliasingMode)index;
        }

        /// <summary>
        /// Switching the CRT filter drives all four effect toggles to the same state, and turning
        /// it off also locks them. Example: unticking CRT clears and disables scanlines, lens
        /// distortion, chromatic offset and film grain.
        /// </summary>
        private void OnCRTFilterToggle(bool isOn)
        {
            chromaticOffsetToggle.interactable = isOn;
            chromaticOffsetToggle.isOn = isOn;
            scanlinesToggle.interactable = isOn;
            scanlinesToggle.isOn = isOn;
            lensDistortionToggle.interactable = isOn;
            lensDistortionToggle.isOn = isOn;
            filmGrainToggle.interactable = isOn;
            filmGrainToggle.isOn = isOn;
        }

        /// <summary>
        /// Pushes the pending choices out in a fixed order: wallpaper setting, theme, wallpaper
        /// achievement, desktop wallpaper, display mode, resolution, anti-aliasing, then the five
        /// effects, awaiting each async step before the next. Effect values are read from the
        /// toggles, not from fields.
        /// </summary>
        public async void ApplyGeneralSettings()
        {
            await backgroundImageSetting.SetNewValue(currentSelectedWallpaper);
            controlPanelRef.SetTheme(currentSelectedTheme);

            // Unlocks the wallpaper achievement the first time an applied wallpaper differs from
            // the one the panel opened with or last applied.
            if (currentSelectedWallpaper != initialSelectedWallpaper && !SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.ChangeWallpaperId))
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.ChangeWallpaperId);
            }

            controlPanelRef.SetDesktopWallpaper(currentSelectedWallpaper);

            // The new display mode is saved before SetScreenResolution runs, so it is already
            // stored when the resolution changes.
            await selectedDisplayModeSetting.SetNewValue(currentSelectedDisplayMode);
            await controlPanelRef.SetScreenResolution(currentSelectedScreenResolution);
            await ControlPanelController.Instance.SetAntiAliasingMode(currentSelectedAA);

            await ControlPanelController.Instance.SetCRTFilterEnabled(crtFilterToggle.isOn);
            await ControlPanelController.Instance.SetScanlinesEnabled(scanlinesToggle.isOn);
            await ControlPanelController.Instance.SetLensDistortionEnabled(lensDistortionToggle.isOn);
            await ControlPanelController.Instance.SetChromaticOffsetEnabled(chromaticOffsetToggle.isOn);
            await ControlPanelController.Instance.SetFilmGrainEnabled(filmGrainToggle.isOn);

            // Makes the just-applied values the baseline, so a later Cancel returns to them rather
            // than to the values read in OnEnable.
            UpdateInitialReferences();
        }

        /// <summary>
        /// Copies theme, wallpaper, resolution and the five effect toggle states into their
        /// initial* fields.
        /// </summary>
        private void UpdateInitialReferences()
        {
            initialSelectedTheme = currentSelectedTheme;
            initialSelectedWallpaper = currentSelectedWallpaper;
            initialSelectedScreenResolution = currentSelectedScreenResolution;
            initialCRTFilter = crtFilterToggle.isOn;
            initialScanlines = scanlinesToggle.isOn;
            initialLensDistortion = lensDistortionToggle.isOn;
            initialChromaticOffset = chromaticOffsetToggle.isOn;
            initialFilmGrain = filmGrainToggle.isOn;
        }

        /// <summary>
        /// Restores theme and wallpaper on the control panel, writes the recorded resolution,
        /// wallpaper and effect values back to their settings, then closes the window once every
        /// write has finished.
        /// </summary>
        public async void CancelGeneralSettings()
        {
            controlPanelRef.SetTheme(initialSelectedTheme);
            controlPanelRef.SetDesktopWallpaper(initialSelectedWallpaper);

            await screenResolutionSetting.SetNewValue(initialSelectedScreenResolution);
            await backgroundImageSetting.SetNewValue(initialSelectedWallpaper);

            await fullCRTSetting.SetNewValue(initialCRTFilter);
            await scanlinesEnabledSetting.SetNewValue(initialScanlines);
            await lensDistortionEnabledSetting.SetNewValue(initialLensDistortion);
            await chromaticOffsetEnabledSetting.SetNewValue(initialChromaticOffset);
            await filmGrainEnabledSetting.SetNewValue(initialFilmGrain);
            settingsWindow.CloseWindow(DEWindowCloseAnimation.CenterAnimation, false, false);
        }

        /// <summary>
        /// Theme events from the subscription arrive here; only the background colour follows the
        /// theme.
        /// </summary>
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            this.backgroundImage.color = deTheme.DefaultBg;
        }
    }
}
