/*
 * Runs the settings screen. On Start it reads the stored settings into their pickers. While the
 * user browses, picker callbacks only record each choice in a current* field; nothing is stored
 * until the apply or reset handler pushes those fields through the settings provider and
 * ControlPanelController, then unbinds and reloads every picker. Volume sliders work differently:
 * each slider change is sent out as it happens, with SFX, music and ambience going through a
 * debouncer that spaces out saves. Exit restores the stored locale and loads the title scene. A
 * CRT sub-container can replace the other category containers.
 */
using DEInput;
using Settings;
using StartBIOS.BIOSSettings;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using OS;
using Cysharp.Threading.Tasks;
using System;
using Audio;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Sirenix.Utilities;
using Random = UnityEngine.Random;

namespace StartBIOS
{
    /// <summary>
    /// Members used here but not declared here, such as IsInitialSelection,
    /// ResetInitialSelectionFlag and PreserveUISelection, come from MenuSelectionController.
    /// </summary>
    public class SettingsScreenController : MenuSelectionController
    {
        [Header("Setting Pickers")]
        [SerializeField]
        private SettingSelectorController resolutionPicker;
        [SerializeField]
        private SettingSelectorController firstSelectedSetting;
        /// <summary>
        /// The attribute lets scene data stored under the name fullscreenPicker still bind to this
        /// field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("fullscreenPicker")]
        private SettingSelectorController displayModePicker;
        [SerializeField]
        private SettingSelectorController antiAliasingPicker;
        [SerializeField]
        private SettingSelectorController CRTFilterPicker;
        [SerializeField, FormerlySerializedAs("scanlineStrengthPicker")]
        private SettingSelectorController scanlinesPicker;
        [SerializeField]
        private SettingSelectorController lensDistortionPicker;
        [SerializeField]
        private SettingSelectorController chromaticAberrationPicker;
        [SerializeField]
        private SettingSelectorController filmGrainPicker;
        [SerializeField]
        private SettingSelectorController masterVolumePicker;
        [SerializeField]
        private SettingSelectorController musicVolumePicker;
        [SerializeField]
        private SettingSelectorController sfxVolumePicker;
        [SerializeField]
        private SettingSelectorController ambienceVolumePicker;
        [SerializeField]
        private SettingSelectorController languagePicker;
        [SerializeField] List<DEScanlineStrengthMapping> scanlineStrengthMappings;
        [SerializeField] List<BIOSSettingCategoryContainerController> containers;
        [SerializeField] Button crtContainerBtn;
        [SerializeField] Button crtContainerBackBtn;
        /// <summary>
        /// Shown on its own while every entry of containers is hidden; see EnableCrtContainer and
        /// DisableCrtContainer.
        /// </summary>
        [SerializeField] BIOSSettingCategoryContainerController crtContainer;

        // Settings
        private StringDESetting screenResolutionSetting;
        /// <summary>
        /// These setting objects come from DESettingsProvider through an "as" cast, so each is null
        /// when the provider returns a different type, and the load methods then only log a
        /// warning.
        /// </summary>
        private EnumDESetting<DEAntiAliasingMode> antiAliasingSetting;
        private BoolDESetting chromaticAberrationEnabledSetting;
        private BoolDESetting scanlineStrengthEnabledSetting;
        private BoolDESetting lensDistortionEnabledSetting;
        private BoolDESetting filmGrainEnabledSetting;

        // Selected settings
        private EnumDESetting<FullScreenMode> selectedDisplayModeSetting;

        // Picker Lists
        List<string> screenResolutionOptions;
        List<string> chromaticAberrationOptions;
        List<string> scanlineStrengthOptions;

        // for caching the settings that are currently loaded
        private string currentSelectedResolution;
        /// <summary>
        /// Pending choices: picker callbacks overwrite these fields, and only ApplySettings or
        /// ResetSettingsClickButton sends them on. Until the user changes a picker, they hold the
        /// stored values read at load time.
        /// </summary>
        private bool currentChromaticAberrationEnabled;
        private bool currentScanlineEnabled;
        private bool currentLensDistortionEnabled;
        private bool currentFilmGrainEnabled;
        private FullScreenMode currentDisplayMode;
        private DEAntiAliasingMode currentAntiAliasingMode;

        private BoolDESetting crtFilterEnabledSetting;
        private bool currentCrtFilterEnabled;

        /// <summary>
        /// Fetched again in ExitSettingsScreen, so leaving the screen restores the stored language
        /// rather than the one previewed in the picker.
        /// </summary>
        private StringDESetting persistedLocaleSetting;
        private string currentSelectedLocaleCode;

        [Header("Setting Options")]
        // Operation buttons
        [SerializeField]
        private Button applySettingsButton;
        /// <summary>
        /// Not serialized, so OnEnable attaches the reset handler only when this field holds a
        /// button.
        /// </summary>
        private Button resetToDefaultSettingsButton;
        [SerializeField]
        private Button escButton;

        /// <summary>
        /// This is the shared PlayerControls instance from InputController, so enabling or
        /// disabling its SettingsScreen map here affects every other user of that instance.
        /// </summary>
        private PlayerControls controls;

        private Coroutine navigationRepeatCoroutine;  //for smooth repeating presses while navigating through settings screen

        //DEBOUNCERS

        //Volume SLIDER SAVE DEBOUNCER
        private readonly float repeatDelay = 0.4f;    //Interval to wait before starting repeated action for each key hold (initial)
        private readonly float repeatRate = 0.1f;     //Interval (smaller=faster) between actions while holding down a key down and a selected setting option slider is selected (how fast volume changes)
        /// <summary>
        /// Disposed in OnDestroy.
        /// </summary>
        private readonly VolumeSaveDebouncer volumeSaveDebouncer = new(0.25f);  //how often sliders are actually saved + written to disk to persist

        #region DEFAULT SETTING VALUES
        //Store the default (i.e. index 0) values to compare to current setting index values when resetting to defaults (i.e. default=0,other settings!=0)
        private int displayModeDefaultValueIndex;
        private int resolutionDefaultValueIndex;
        private int aaDefaultValueIndex;
        private int crtFilterDefaultValueIndex;
        private int scanlinesDefaultValueIndex;
        private int lensDistDefaultValueIndex;
        private int chromaticOffsetDefaultValueIndex;
        private int filmGrainDefaultValueIndex;
        private int masterVolumeDefaultValue;
        private int musicVolumeDefaultValue;
        private int sfxVolumeDefaultValue;
        private int ambientVolumeDefaultValue;
        #endregion

        /// <summary>
        /// Filled by LoadResolutionSetting. OnResolutionChanged maps picker indexes back to strings
        /// through this list, so the picker options and this list must stay the same list.
        /// </summary>
        private List<string> supportedResolutions;
        private List<string> displayModeOptions;

        /// <summary>
        /// Hooks the keyboard/controller actions and the on-screen buttons to the same handlers,
        /// then enables the SettingsScreen action map so ExitSettings and Submit start firing.
        /// </summary>
        private void OnEnable()
        {
            controls = InputController.Instance.PlayerControls;

            // Operation buttons
            controls.SettingsScreen.ExitSettings.performed += ExitSettingsScreen;
            // Button clicks go through small wrappers because the shared handlers take an
            // InputAction.CallbackContext, which a UnityEvent listener cannot supply.
            escButton.onClick.AddListener(ExitSettingsClickButton);
            controls.SettingsScreen.Submit.performed += ApplySettings;
            applySettingsButton.onClick.AddListener(ApplySettingsClickButton);

            if(resetToDefaultSettingsButton) resetToDefaultSettingsButton.onClick.AddListener(ResetSettingsClickButton);

            crtContainerBtn.onClick.AddListener(EnableCrtContainer);
            crtContainerBackBtn.onClick.AddListener(DisableCrtContainer);

            // Enable actions
            controls.SettingsScreen.Enable();
        }

        /// <summary>
        /// Reverses OnEnable and the picker subscriptions made during loading, and disposes the
        /// volume debouncer.
        /// </summary>
        private void OnDestroy()
        {
            // Operation buttons
            controls.SettingsScreen.ExitSettings.performed -= ExitSettingsScreen;
            controls.SettingsScreen.Submit.performed -= ApplySettings;
            // RemoveAllListeners clears every listener on these two buttons, including any added
            // outside this class.
            applySettingsButton.onClick.RemoveAllListeners();
            escButton.onClick.RemoveAllListeners();

            // Disable actions
            controls.SettingsScreen.Disable();

            //Unsubscribe from audio slider change events
            volumeSaveDebouncer.Dispose();

            //remove all the pickers bindings
            ResetPickerBindings();
        }

        /// <summary>
        /// Unsubscribes every handler that LoadSettings and LoadAdvCrtSettings attach. In C#,
        /// removing a handler that is not subscribed does nothing, so calling this more than once
        /// is harmless. Apply and reset call it before reloading so that the reload's += does not
        /// stack a second copy of each handler.
        /// </summary>
        private void ResetPickerBindings()
        {
            // Unity's implicit bool test is false for both null and destroyed objects, so
            // unassigned pickers are skipped.
            if(languagePicker) {
                languagePicker.OnOptionChanged -= HandleLanguageChanged;
            }
            if (resolutionPicker)
            {
                resolutionPicker.OnOptionChanged -= OnResolutionChanged;
            }
            if (displayModePicker)
            {
                displayModePicker.OnOptionChanged -= OnDisplayModeChanged;
            }
            if (CRTFilterPicker)
            {
                CRTFilterPicker.OnOptionChanged -= OnCrtEnabledChanged;
            }
            if (antiAliasingPicker)
            {
                antiAliasingPicker.OnOptionChanged -= OnAntiAliasingChanged;
            }

            //Audio channels
            if (masterVolumePicker)
            {
                masterVolumePicker.OnVolumeChanged -= OnMasterVolumePickerChanged;
            }
            if (musicVolumePicker)
            {
                musicVolumePicker.OnVolumeChanged -= OnMusicVolumePickerChanged;
            }
            if (sfxVolumePicker)
            {
                sfxVolumePicker.OnVolumeChanged -= OnSFXVolumePickerChanged;
            }
            if (ambienceVolumePicker)
            {
                ambienceVolumePicker.OnVolumeChanged -= OnAmbienceVolumePickerChanged;
            }

            //CRT and Display Settings
            if (CRTFilterPicker)
            {
                // Each -= removes one subscription. LoadSettings and LoadAdvCrtSettings each add
                // OnCrtEnabledChanged, so it is removed once more here.
                CRTFilterPicker.OnOptionChanged -= OnCrtEnabledChanged;
            }
            if (scanlinesPicker)
            {
                scanlinesPicker.OnOptionChanged -= OnScanlinesEnabledChanged;
            }
            if (lensDistortionPicker)
            {
                lensDistortionPicker.OnOptionChanged -= OnLensDistortionChanged;
            }
            if (chromaticAberrationPicker)
            {
                chromaticAberrationPicker.OnOptionChanged -= OnChromaticAberrationChanged;
            }
            if (filmGrainPicker)
            {
                filmGrainPicker.OnOptionChanged -= OnFilmGrainChanged;
            }
        }

        /// <summary>
        /// LoadSettings is async void and is not awaited. LoadAdvCrtSettings and the selection code
        /// below can therefore run while LoadSettings is still waiting for the display-mode
        /// options.
        /// </summary>
        private void Start()
        {
            LoadSettings();
            LoadAdvCrtSettings();

            // Highlight the first element when the screen starts
            IsInitialSelection = true;
            EventSystem.current.SetSelectedGameObject(firstSelectedSetting.gameObject);
            StartCoroutine(ResetInitialSelectionFlag());
        }

        private void Update()
        {
            // Runs every frame through the base class.
            PreserveUISelection();
        }

        /// <summary>
        /// The display mode is awaited first, and the rest loads in order after it. The
        /// anti-aliasing load is async void and is not awaited, so it can finish after the audio
        /// and language pickers.
        /// </summary>
        private async void LoadSettings()
        {
            //Display mode and Resolution will be opposite depending on current setting
            await LoadDisplayModeSetting();

            // Resolution
            LoadResolutionSetting();

            //CRT and Display settings
            LoadBooleanSetting(CRTFilterPicker, DESettingKey.FullCRTMode, ref crtFilterEnabledSetting, ref currentCrtFilterEnabled);
            // This subscription is in addition to the one LoadAdvCrtSettings makes.
            if (CRTFilterPicker)
            {
                CRTFilterPicker.OnOptionChanged += OnCrtEnabledChanged;
            }
            LoadAntiAliasingSetting();

            // Audio Channel
            LoadAudioChannelPicker(masterVolumePicker, AudioChannel.Master);
            // The volume callbacks are attached only after the stored volumes are written into the
            // sliders, so a change event raised while loading does not reach the save handlers.
            LoadAudioChannelPicker(musicVolumePicker, AudioChannel.Music);
            LoadAudioChannelPicker(sfxVolumePicker, AudioChannel.SFX);
            LoadAudioChannelPicker(ambienceVolumePicker, AudioChannel.Ambience);

            //Register Audio Picker Slider Change callbacks
            if (masterVolumePicker)
            {
                masterVolumePicker.OnVolumeChanged += OnMasterVolumePickerChanged;
            }
            if (musicVolumePicker)
            {
                musicVolumePicker.OnVolumeChanged += OnMusicVolumePickerChanged;
            }
            if (sfxVolumePicker)
            {
                sfxVolumePicker.OnVolumeChanged += OnSFXVolumePickerChanged;
            }
            if (ambienceVolumePicker)
            {
                ambienceVolumePicker.OnVolumeChanged += OnAmbienceVolumePickerChanged;
            }

            //Localization
            LoadLanguageSetting();
        }

        /// <summary>
        /// Attaches the sub-effect handlers, then loads each sub-effect's stored bool into its
        /// picker and its current* field.
        /// </summary>
        private void LoadAdvCrtSettings()
        {
            //CRT Settings
            if (CRTFilterPicker)
            {
                CRTFilterPicker.OnOptionChanged += OnCrtEnabledChanged;
            }
            if (scanlinesPicker)
            {
                scanlinesPicker.OnOptionChanged += OnScanlinesEnabledChanged;
            }
            if (lensDistortionPicker)
            {
                lensDistortionPicker.OnOptionChanged += OnLensDistortionChanged;
            }
            if (chromaticAberrationPicker)
            {
                chromaticAberrationPicker.OnOptionChanged += OnChromaticAberrationChanged;
            }
            if (filmGrainPicker)
            {
                filmGrainPicker.OnOptionChanged += OnFilmGrainChanged;
            }

            LoadBooleanSetting(scanlinesPicker, DESettingKey.Scanlines, ref scanlineStrengthEnabledSetting, ref currentScanlineEnabled);
            LoadBooleanSetting(lensDistortionPicker, DESettingKey.LensDistortion, ref lensDistortionEnabledSetting, ref currentLensDistortionEnabled);
            LoadBooleanSetting(chromaticAberrationPicker, DESettingKey.ChromaticOffset, ref chromaticAberrationEnabledSetting, ref currentChromaticAberrationEnabled);
            LoadBooleanSetting(filmGrainPicker, DESettingKey.FilmGrain, ref filmGrainEnabledSetting, ref currentFilmGrainEnabled);
        }

        /// <summary>
        /// The picker index is taken from DesktopExplorerUtils.SupportedDisplayModes, and
        /// OnDisplayModeChanged maps back through the same list. The option strings must therefore
        /// be in the same order as SupportedDisplayModes.
        /// </summary>
        async UniTask LoadDisplayModeSetting()
        {
            if (displayModePicker)
            {
                displayModePicker.OnOptionChanged += OnDisplayModeChanged;
                displayModeOptions = await DesktopExplorerUtils.GetDisplayModeOptions();
                displayModePicker.InitializeOptions(displayModeOptions);   //FullScreen options with index 0          
                selectedDisplayModeSetting = DESettingsProvider.GetSettingFromKey<FullScreenMode>(DESettingKey.DisplayMode) as EnumDESetting<FullScreenMode>;

                if (selectedDisplayModeSetting != null)
                {
                    currentDisplayMode = selectedDisplayModeSetting.GetValue();
                    int displayModeSelectedIndex = DesktopExplorerUtils.SupportedDisplayModes.IndexOf(currentDisplayMode);
                    displayModePicker.SetCurrentIndex(displayModeSelectedIndex);              
                }
                else
                {
                    Debug.LogWarning("Failed to get fullscreen mode setting, should default to true");
                }
            }            
        }

        /// <summary>
        /// A stored value is matched to the options by exact string. When it is missing from the
        /// list, IndexOf gives -1 and the picker keeps its initial index, but
        /// currentSelectedResolution still holds the stored string. Applying without touching this
        /// picker then sends the stored value again.
        /// </summary>
        private void LoadResolutionSetting()
        {
            if (!resolutionPicker)
            {
                return;
            }

            // Register the resolution picker
            resolutionPicker.OnOptionChanged += OnResolutionChanged;

            // Set the options
            supportedResolutions = DesktopExplorerUtils.GetSupportedResolutionOptions();
            resolutionPicker.InitializeOptions(supportedResolutions);

            // Get the current setting
            screenResolutionSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.ScreenResolution) as StringDESetting;
            if (screenResolutionSetting != null)
            {
                currentSelectedResolution = screenResolutionSetting.GetValue();

                int resolutionSelectedIndex = supportedResolutions.IndexOf(currentSelectedResolution);

                if (resolutionSelectedIndex >= 0)
                {
                    resolutionPicker.SetCurrentIndex(resolutionSelectedIndex);                    
                }
            }
            else
            {
                Debug.LogWarning("Failed to get current resolution setting, defaulting to setting index 0");
            }
        }
        /// <summary>
        /// Localized names for every enum value are fetched at the same time. UniTask.WhenAll
        /// returns results in input order, so option i matches the i-th value from Enum.GetValues.
        /// </summary>
        private async void LoadAntiAliasingSetting()
        {
            if (!antiAliasingPicker)
            {
                return;
            }

            // Register the AA picker
            antiAliasingPicker.OnOptionChanged += OnAntiAliasingChanged;

            // Set the options
            string[] localizedOptions = await UniTask.WhenAll(
                Enum.GetValues(typeof(DEAntiAliasingMode)).Cast<DEAntiAliasingMode>().Select(
                    mode =>
                    {
                        return mode.GetLocalizedName();
                    }));
            antiAliasingPicker.InitializeOptions(localizedOptions.ToList());

            // Get the current setting
            antiAliasingSetting = DESettingsProvider.GetSettingFromKey<DEAntiAliasingMode>(DESettingKey.AntiAliasingMode) as EnumDESetting<DEAntiAliasingMode>;
            if (antiAliasingSetting != null)
            {
                currentAntiAliasingMode = antiAliasingSetting.GetValue();
                // The enum value is used directly as the picker index, and OnAntiAliasingChanged
                // casts the index back. This holds only while the enum values are consecutive from
                // 0. For example, picking the third option gives index 2, which becomes
                // (DEAntiAliasingMode)2.
                antiAliasingPicker.SetCurrentIndex((int)currentAntiAliasingMode);
            }
            else
            {
                Debug.LogWarning("Failed to get current AA setting, should default to FXAA");
            }
        }

        /// <summary>
        /// The ref parameters let one helper fill both the setting object and the cached bool field
        /// of whichever effect it is given. When the setting is missing, both fields keep their
        /// previous values.
        /// </summary>
        private void LoadBooleanSetting(SettingSelectorController settingPicker, DESettingKey settingKey, ref BoolDESetting boolSetting, ref bool currentSettingEnabled)
        {
            if (!settingPicker)
            {
                return;
            }

            // Forget means the boolean options are not awaited, so SetCurrentIndex below can run
            // before this call completes.
            settingPicker.InitializeAsBoolean().Forget();

            boolSetting = DESettingsProvider.GetSettingFromKey<bool>(settingKey) as BoolDESetting;
            if (boolSetting != null)
            {
                currentSettingEnabled = boolSetting.GetValue();
                settingPicker.SetCurrentIndex(currentSettingEnabled ? 1 : 0); // 0 = false = disabled, 1 = true = enabled
            }
            else
            {
                Debug.LogWarning($"Failed to get {settingKey} setting, should default to true");
            }
        }

        /// <summary>
        /// Unlike the other loaders, this does not check for null, so every volume picker passed in
        /// must be assigned.
        /// </summary>
        private void LoadAudioChannelPicker(SettingSelectorController settingPicker, AudioChannel channel)
        {
            float channelVolume = DesktopExplorerUtils.GetChannelVolume(channel);
            settingPicker.SetCurrentVolumeValue(channelVolume);
        }

        /// <summary>
        /// Picker entries follow SortedLocales. Each entry uses the curated display name when its
        /// code is in OrderedSupportedLocaleCodes, and otherwise the culture's native name.
        /// </summary>
        private void LoadLanguageSetting()
        {
            if (!languagePicker)
            {
                return;
            }

            // Register the language picker
            languagePicker.OnOptionChanged += HandleLanguageChanged;

            // Get the current setting
            persistedLocaleSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.SelectedLanguage) as StringDESetting;
            if (persistedLocaleSetting != null)
            {
                currentSelectedLocaleCode = persistedLocaleSetting.GetValue();
                var sortedLocales = DesktopExplorerUtils.SortedLocales();

                var allLocaleOptionsNames = sortedLocales
                    .Select(locale =>
                    {
                        int index = DesktopExplorerUtils.OrderedSupportedLocaleCodes.IndexOf(locale.Identifier.Code);
                        return index >= 0
                            ? DesktopExplorerUtils.OrderedSupportedLocaleDisplayNames[index]
                            : locale.Identifier.CultureInfo.NativeName;  // Fallback native name which will be localized for user
                    })
                    .ToList();
                int currentLocaleIndex = sortedLocales
    .Select(locale => locale.Identifier.Code)
    .ToList()
    .IndexOf(currentSelectedLocaleCode);
                // If the stored code is not among the locales, the picker starts on the first
                // sorted locale. currentSelectedLocaleCode still keeps the stored code until the
                // user changes this picker.
                if(currentLocaleIndex == -1) { currentLocaleIndex = 0; }
                languagePicker.InitializeOptions(allLocaleOptionsNames, currentLocaleIndex);

            }
            else
            {
                Debug.LogWarning("Failed to get current language setting, should default to english");
            }
        }

        /// <summary>
        /// Only the pending code and the picker's font change here; the language itself is switched
        /// in ApplySettings. The index is checked against SortedLocales but read from
        /// OrderedSupportedLocaleCodes, so both lists are assumed to share the same order.
        /// </summary>
        private void HandleLanguageChanged(int index, string optionName)
        {
            var sortedLocales = DesktopExplorerUtils.SortedLocales();

            // First update the current selection
            if (index >= 0 && index < sortedLocales.Count)
            {
                currentSelectedLocaleCode = DesktopExplorerUtils.OrderedSupportedLocaleCodes[index];
                languagePicker.ReLocalizeLanguagePickerFont(sortedLocales[index]);
            }
        }

        private void OnResolutionChanged(int index, string option)
        {
            // Only the upper bound is checked; picker indexes are taken to be non-negative.
            if(index < supportedResolutions.Count)
            {
                currentSelectedResolution = supportedResolutions[index];
            }
        }

        private void OnDisplayModeChanged(int index, string option)
        {
            // The picker index is used directly on SupportedDisplayModes, the same list used to
            // set the index during loading.
            currentDisplayMode = DesktopExplorerUtils.SupportedDisplayModes[index];
        }

        private void OnAntiAliasingChanged(int index, string option)
        {
            currentAntiAliasingMode = (DEAntiAliasingMode)index;
            Debug.Log($"Selected AA Mode Index: {index}, Mode: {currentAntiAliasingMode}");
        }

        /// <summary>
        /// The master toggle enables the CRT sub-container button and forces all four sub-effect
        /// flags to its own value. Turning it off and applying disables every sub-effect, and
        /// turning it on enables them all, whatever the sub-pickers show.
        /// </summary>
        private void OnCrtEnabledChanged(int index, string option)
        {            
            OnBoolSettingChanged(index, option, ref currentCrtFilterEnabled);

            //MAKE SCREEN CUSTOMIZATION SETTINGS INTERACTABLE BASED ON MASTER FILTER TOGGLE
            crtContainerBtn.interactable = currentCrtFilterEnabled;
            currentChromaticAberrationEnabled = currentCrtFilterEnabled;
            currentScanlineEnabled = currentCrtFilterEnabled;
            currentLensDistortionEnabled = currentCrtFilterEnabled;
            currentFilmGrainEnabled = currentCrtFilterEnabled;
        }

        private void OnScanlinesEnabledChanged(int index, string option)
        {
            OnBoolSettingChanged(index, option, ref currentScanlineEnabled);
        }

        private void OnLensDistortionChanged(int index, string option)
        {
            OnBoolSettingChanged(index, option, ref currentLensDistortionEnabled);
        }

        private void OnChromaticAberrationChanged(int index, string option)
        {
            OnBoolSettingChanged(index, option, ref currentChromaticAberrationEnabled);
        }

        private void OnFilmGrainChanged(int index, string option)
        {
            OnBoolSettingChanged(index, option, ref currentFilmGrainEnabled);
        }

        private void OnBoolSettingChanged(int index, string option, ref bool currentEnabled)
        {
            // Index 0 means disabled and any higher index means enabled; for example, index 1
            // gives true.
            currentEnabled = (index > 0);
        }

        private void OnMasterVolumePickerChanged(float value)
        {
            // The master channel calls SetNewValue directly instead of going through the
            // debouncer, and the returned task is not awaited.
            DesktopExplorerUtils.GetVolumeSettingForChannel(AudioChannel.Master).SetNewValue(value).Forget();
        }

        private void OnSFXVolumePickerChanged(float value)
        {
            // The debouncer handles both applying and saving, spacing out saves by the 0.25 second
            // interval it was built with.
            volumeSaveDebouncer.ApplyAndRequestSave(AudioChannel.SFX, value);
        }

        private void OnMusicVolumePickerChanged(float value)
        {
            volumeSaveDebouncer.ApplyAndRequestSave(AudioChannel.Music, value);
        }

        private void OnAmbienceVolumePickerChanged(float value)
        {
            volumeSaveDebouncer.ApplyAndRequestSave(AudioChannel.Ambience, value);
        }

        private void ApplySettingsClickButton()
        {
            // A default context is enough here because ApplySettings never reads its context.
            ApplySettings(new InputAction.CallbackContext());
        }

        /// <summary>
        /// The display mode is written from its provider default. Every other value is taken from
        /// the same current* fields that ApplySettings uses, followed by the same unbind-and-reload
        /// sequence.
        /// </summary>
        private async void ResetSettingsClickButton()
        {
            // Apply and save the default display mode
            await selectedDisplayModeSetting.SetNewValue(DESettingsProvider.DISPLAY_MODE.GetDefaultValue());

            // Resolution
            await ControlPanelController.Instance.SetScreenResolution(currentSelectedResolution);
           
            await ControlPanelController.Instance.SetAntiAliasingMode(currentAntiAliasingMode);

            // CRT backgrounds
            await ControlPanelController.Instance.SetCRTFilterEnabled(currentCrtFilterEnabled);
            await ControlPanelController.Instance.SetScanlinesEnabled(currentScanlineEnabled);
            await ControlPanelController.Instance.SetLensDistortionEnabled(currentLensDistortionEnabled);
            await ControlPanelController.Instance.SetChromaticOffsetEnabled(currentChromaticAberrationEnabled);
            await ControlPanelController.Instance.SetFilmGrainEnabled(currentFilmGrainEnabled);
            await DESettingsProvider.SELECTED_LANGUAGE.SetNewValue(currentSelectedLocaleCode);
            DesktopExplorerUtils.SetLanguageFromLocaleCode(currentSelectedLocaleCode);

            ResetPickerBindings();
            LoadSettings();
            LoadAdvCrtSettings();
        }

        /// <summary>
        /// Each write is awaited in turn, so the steps run in this order. The language is stored
        /// first and then applied, so the live locale matches the stored one.
        /// </summary>
        private async void ApplySettings(InputAction.CallbackContext context)
        {
            // Display Mode
            await selectedDisplayModeSetting.SetNewValue(currentDisplayMode);

            // Resolution
            await ControlPanelController.Instance.SetScreenResolution(currentSelectedResolution);

            await ControlPanelController.Instance.SetAntiAliasingMode(currentAntiAliasingMode);

            // CRT backgrounds
            await ControlPanelController.Instance.SetCRTFilterEnabled(currentCrtFilterEnabled);
            await ControlPanelController.Instance.SetScanlinesEnabled(currentScanlineEnabled);
            await ControlPanelController.Instance.SetLensDistortionEnabled(currentLensDistortionEnabled);
            await ControlPanelController.Instance.SetChromaticOffsetEnabled(currentChromaticAberrationEnabled);
            await ControlPanelController.Instance.SetFilmGrainEnabled(currentFilmGrainEnabled);
            await DESettingsProvider.SELECTED_LANGUAGE.SetNewValue(currentSelectedLocaleCode);
            DesktopExplorerUtils.SetLanguageFromLocaleCode(currentSelectedLocaleCode);

            // The unbind must come before the reload, or every picker callback would be attached
            // again on each apply.
            ResetPickerBindings();
            LoadSettings();
            LoadAdvCrtSettings();
        }

        private void ExitSettingsClickButton()
        {
            ExitSettingsScreen(new InputAction.CallbackContext());
        }

        /// <summary>
        /// Any language previewed but not applied is discarded by switching back to the stored
        /// locale code. en-US is used only when the stored value is null.
        /// </summary>
        private void ExitSettingsScreen(InputAction.CallbackContext context)
        {
            // Restore the persisted locale, falling back to en-US
            persistedLocaleSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.SelectedLanguage) as StringDESetting;
            string localeCodeToSet = persistedLocaleSetting?.GetValue();
            if(localeCodeToSet == null)
            {
                localeCodeToSet = LocalizationSettings.AvailableLocales.Locales
                                .Find(locale => locale.Identifier.Code == "en-US").Identifier.Code;
            }

            DesktopExplorerUtils.SetLanguageFromLocaleCode(localeCodeToSet);
            // LoadSceneMode.Single replaces the loaded scenes in Unity, which destroys this screen
            // and runs OnDestroy.
            DESceneUtils.LoadScene(DEScene.TitleScreen, LoadSceneMode.Single);
        }

        /// <summary>
        /// Deselects every listed container except the one passed in; the one passed in is left as
        /// it is.
        /// </summary>
        public void RenderContainerStates(BIOSSettingCategoryContainerController containerController)
        {
            containers.Where(x => x != containerController).ForEach(x => x.DeselectContainer());
        }

        private void EnableCrtContainer()
        {
            //select some setting with keyboard/controller to be able to go back
            //disable other setting selectors
            EventSystem.current.SetSelectedGameObject(scanlinesPicker.gameObject);

            // Everything is hidden first and crtContainer shown afterwards, so it ends up visible
            // even if it is also in containers.
            containers.ForEach(x => x.gameObject.SetActive(false));
            crtContainer.gameObject.SetActive(true);
            crtContainer.SetSelectedContainer();
        }

        private void DisableCrtContainer()
        {
            //select some setting with keyboard/controller to be able to go back
            //enable other setting selectors
            EventSystem.current.SetSelectedGameObject(crtContainerBtn.gameObject);

            // Running in the reverse order leaves crtContainer hidden even if it is also in
            // containers. Focus returns to the button that opened it.
            containers.ForEach(x => x.gameObject.SetActive(true));
            crtContainer.gameObject.SetActive(false);
        }
    }
}
