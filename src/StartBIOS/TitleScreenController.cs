/*
 * Drives the title screen. On start it applies the saved language, resumes or starts the title
 * music, wires the buttons and initializes save data; in demo builds it also shows the demo label
 * and wishlist button. Each frame it keeps the UI selection, runs timed glitch effects and watches
 * arrow or WASD presses for a six-step sequence that swaps the music for a one-shot track and
 * unlocks an achievement. Starting opens either a save-found dialog or a language notice. The
 * public StartNewGame, ContinueGame and DidDismissSaveFileDialog are the entry points for those
 * dialogs, and both game paths end in TransitionToBootup.
 */
using System;
using AOT;
using Cysharp.Threading.Tasks;
using DEInput;
using FMOD.Studio;
using OS;
using OS.Daemon;
using OS.MusicManagement;
using Settings;
using Steam;
using StartBIOS.BIOSSettings;
using Files;
using Progress;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

namespace StartBIOS
{
    public class TitleScreenController : MenuSelectionController
    {
        [Header("Title Screen UI")] [SerializeField] private TitleScreenButtonController startGameButton;
        [SerializeField] private SaveFileDialogController saveFileDialog;
        [SerializeField] private StartNewGameDialogController startNewGameDialog;
        [SerializeField] private LanguageAlertDialogController newGameLanguageAlertDialog;
        [SerializeField] private LanguageAlertDialogController languageChangedNoticeDialog;
        [SerializeField] private TMP_Text newGameLabel;
        [SerializeField] private TitleScreenButtonController optionsButton;
        [SerializeField] private TitleScreenButtonController discordButton;
        [SerializeField] private TitleScreenButtonController exitButton;
        [SerializeField] private TitleScreenButtonController wishlistButton;
        [SerializeField] private TMP_Text versionNumberLabel;
        [SerializeField] private TitleScreenFadeController fadeController;
        [SerializeField] private float glitchDuration;
        [SerializeField] private float minGlitchInterval;
        [SerializeField] private float maxGlitchInterval;
        [SerializeField] private TMP_Text demoLabel;
        [SerializeField] private bool skipBootup;
        /// <summary>
        /// Key under which the secret one-shot is registered with AudioController, so a later Start
        /// can recognize that instance as still playing.
        /// </summary>
        private readonly string BIOS_BOLERO_ID = "BIOS_BOLERO";
        private bool areGlitchEffectsActive;
        private PlayerControls controls;
        /// <summary>
        /// Seconds since the last glitch cycle ended; compared against glitchInterval, which is a
        /// whole number of seconds.
        /// </summary>
        private float elapsedTime;
        private float glitchInterval;

        private Coroutine navigationRepeatCoroutine;

        private System.Random random;

        // Track Parameters
        private readonly string TitleScreenTrackStartGameParameterName = "GameStart";

        /// <summary>
        /// Sent together with the parameter name to the playing bootup track by TransitionToBootup
        /// when a game starts.
        /// </summary>
        private readonly int TitleScreenTrackStartGameParameterValue = 1;

        // Skip Bootup Secret
        private EventInstance biosBoleroInstance;

        /// <summary>
        /// True while the secret one-shot plays. It blocks further sequence input and stops Start
        /// from launching the bootup music, and BiosBoleroCallback clears it.
        /// </summary>
        private bool isPlayingBiosBolero;

        /// <summary>
        /// Directions must arrive in this order, one key per frame: up, left, down, right, down,
        /// left.
        /// </summary>
        private static readonly Vector2[] SecretSequence =
        {
            Vector2.up,
            Vector2.left,
            Vector2.down,
            Vector2.right,
            Vector2.down,
            Vector2.left
        };

        /// <summary>
        /// Position of the next expected direction in SecretSequence; it returns to 0 or 1 after a
        /// completion or a wrong key.
        /// </summary>
        private int secretSequenceIndex;

        private readonly string DiscordURL = "https://discord.gg/NY7eJxZWBH";
        private readonly string QQGroupURL = "https://qm.qq.com/q/pUGsF3SIYE";
        /// <summary>
        /// When the selected locale has this code, the community button opens the QQ group instead
        /// of Discord.
        /// </summary>
        private readonly string ChineseSimplifiedLocaleCode = "zh-CN";

        private void Awake()
        {
            // Cached in Awake because OnEnable runs right after Awake and enables an action map on
            // it.
            controls = InputController.Instance.PlayerControls;
            elapsedTime = 0;
            areGlitchEffectsActive = false;
            random = new System.Random();
            // Both bounds are truncated to int and the upper bound is exclusive: min 5.7 and max
            // 10.2 give Next(5, 10), which yields 5 to 9. Equal bounds always return that value,
            // and Next throws if the truncated max is below the truncated min.
            glitchInterval = random.Next((int)minGlitchInterval,
                (int)maxGlitchInterval);
        }

        private void OnEnable()
        {
            // The TitleScreen action map is enabled only while this component is enabled.
            controls.TitleScreen.Enable();
        }

        private void OnDisable()
        {
            controls.TitleScreen.Disable();
        }

        private async void Start()
        {
            // Applies the saved language selection, or en-US when none is stored.
            DesktopExplorerUtils.SetLanguageFromLocaleCode(
                DESettingsProvider.SELECTED_LANGUAGE.GetValue() ?? "en-US");

            (string, EventInstance) playingOneShotEvent = Audio.AudioController.Instance.GetTempPlayingOneShotEvent();
            // An earlier title screen leaves the bolero registered unless its callback or
            // TransitionToBootup cleared it. Adopting that instance keeps the sequence locked, and
            // TransitionToBootup can still stop it.
            if (playingOneShotEvent.Item1 == BIOS_BOLERO_ID)
            {
                isPlayingBiosBolero = true;
                biosBoleroInstance = playingOneShotEvent.Item2;
            }

            if (!isPlayingBiosBolero)
                Audio.AudioController.Instance.PlayBGM(Audio.DETrackId.TitleScreenBootup);

            InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.BIOS);

            var gameVersion = "v" + Application.version;
            versionNumberLabel.text = "Game Version: " + gameVersion;

            // The listeners are attached before the save data await, so the buttons already
            // respond while initialization is still running.
            optionsButton.button.onClick.AddListener(LoadSettings);
            discordButton.button.onClick.AddListener(DiscordRedirect);
            exitButton.button.onClick.AddListener(ExitGame);
            startGameButton.button.onClick.AddListener(StartGame);

            // Everything below runs only after save data initialization finishes, possibly several
            // frames later.
            await SaveDataManager.Instance.Initialize();

            if (BuildType.IsDemo)
            {
                newGameLabel.text = await LocalizationUtils.GetLocalizedOSString("OS_TitleScreen_StartDemo");
                demoLabel.gameObject.SetActive(true);
                wishlistButton.gameObject.SetActive(true);
                wishlistButton.button.onClick.AddListener(WishlistRedirect);
            }
            else
            {
                demoLabel.gameObject.SetActive(false);
                wishlistButton.gameObject.SetActive(false);
            }

            IsInitialSelection = true;
            EventSystem.current.SetSelectedGameObject(startGameButton.gameObject);
            StartCoroutine(ResetInitialSelectionFlag());
        }

        private void Update()
        {
            PreserveUISelection();
            TriggerGlitchEffectInterval();
            CheckSecretSequence();
        }

        /// <summary>
        /// Toggles all five buttons, including the wishlist button, which stays inactive outside
        /// demo builds.
        /// </summary>
        private void EnableAllButtons()
        {
            optionsButton.ToggleEnabled(true);
            exitButton.ToggleEnabled(true);
            startGameButton.ToggleEnabled(true);
            discordButton.ToggleEnabled(true);
            wishlistButton.ToggleEnabled(true);
        }

        private void DisableAllButtons()
        {
            optionsButton.ToggleEnabled(false);
            exitButton.ToggleEnabled(false);
            startGameButton.ToggleEnabled(false);
            discordButton.ToggleEnabled(false);
            wishlistButton.ToggleEnabled(false);
        }

        /// <summary>
        /// Called every frame from Update. Only the first matching direction counts in a frame, in
        /// the order up, down, left, right. The method suspends only after a full sequence, while
        /// the bootup music stops.
        /// </summary>
        private async void CheckSecretSequence()
        {
            if (isPlayingBiosBolero) return;

            var keyboard = Keyboard.current;
            if (keyboard == null) return;

            Vector2 detectedKey;

            if (keyboard.upArrowKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame)
                detectedKey = Vector2.up;
            else if (keyboard.downArrowKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame)
                detectedKey = Vector2.down;
            else if (keyboard.leftArrowKey.wasPressedThisFrame || keyboard.aKey.wasPressedThisFrame)
                detectedKey = Vector2.left;
            else if (keyboard.rightArrowKey.wasPressedThisFrame || keyboard.dKey.wasPressedThisFrame)
                detectedKey = Vector2.right;
            else
                return;

            // A matching key advances the index. Once all six keys have matched, the index wraps
            // to 0 and the secret fires.
            if (detectedKey == SecretSequence[secretSequenceIndex])
            {
                secretSequenceIndex++;

                if (secretSequenceIndex >= SecretSequence.Length)
                {
                    // The index is reset before the await, so the next attempt starts clean even
                    // if the flag below is set later.
                    secretSequenceIndex = 0;
                    await Audio.AudioController.Instance
                        .ImmediateStopPlayingBGM(Audio.DETrackId.TitleScreenBootup);
                    biosBoleroInstance = Audio.AudioController.Instance.PlayOneShotEventWithCallback(
                        Audio.FMODEvents.Instance.bios_bolero, BiosBoleroCallback);
                    Audio.AudioController.Instance.RegisterPlayingOneShotEvent(BIOS_BOLERO_ID,
                        biosBoleroInstance);
                    // The unlock is requested only while the achievement is still locked.
                    if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants
                            .KojamiCodeOnTitleScreen))
                        SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants
                            .KojamiCodeOnTitleScreen);

                    isPlayingBiosBolero = true;
                }
            }
            else
            {
                // On a wrong key, the index restarts, counting that key as step one if it is up.
                // For example, up, left, up leaves the index at 1, because the expected down was
                // missed but up opens the sequence again.
                secretSequenceIndex = detectedKey == SecretSequence[0] ? 1 : 0;
            }
        }

        /// <summary>
        /// MonoPInvokeCallback marks the method for native FMOD callbacks on ahead-of-time builds.
        /// The method ignores its arguments: it restarts the bootup music, reopens the secret
        /// sequence and clears the registration, so a later Start will not adopt the ended
        /// instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private FMOD.RESULT BiosBoleroCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            Audio.AudioController.Instance.PlayBGM(Audio.DETrackId.TitleScreenBootup);
            isPlayingBiosBolero = false;
            Audio.AudioController.Instance.ClearTempPlayingOneShotEvent();

            return FMOD.RESULT.OK;
        }

        /// <summary>
        /// Runs one glitch cycle per interval. With an interval of 7 and a duration of 2, one
        /// effect is switched on once elapsedTime reaches 7. At 9 all effects are switched off, the
        /// timer resets and a new interval is drawn.
        /// </summary>
        private void TriggerGlitchEffectInterval()
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= glitchInterval)
            {
                if (areGlitchEffectsActive == false)
                {
                    areGlitchEffectsActive = true;
                    // Next(1, 3) returns 1 or 2, so one of the two effects is chosen with equal
                    // odds.
                    switch (random.Next(1, 3))
                    {
                        case 1:
                            PostProcessingVFXController.Instance
                                .SetHorizontalGlitchDistortionActive(true);
                            break;
                        case 2:
                            PostProcessingVFXController.Instance
                                .SetDarkChromaticHorizontalGlitchActive(true);
                            break;
                    }
                }

                // elapsedTime minus glitchInterval is how long the current effect has been on.
                if (elapsedTime - glitchInterval >= glitchDuration)
                {
                    PostProcessingVFXController.Instance.DisableAllLimitlessGlitchEffects();
                    areGlitchEffectsActive = false;
                    elapsedTime = 0;
                    glitchInterval = random.Next((int)minGlitchInterval,
                        (int)maxGlitchInterval);
                }
            }
        }

        private void StartGame()
        {
            // Existing save data leads to the save-found dialog; otherwise the new game language
            // notice is shown first.
            if (FileIO.SaveDataExists())
            {
                ShowSaveFileDetectedDialog();
            }
            else
            {
                ShowNewGameLanguageNotice();
            }
        }

        public void DidDismissSaveFileDialog()
        {
            EnableAllButtons();
            // Re-enables the buttons and returns focus to the start button through the delayed
            // selection helper.
            DesktopExplorerUtils.UISelection.DelayedChangeUISelectedObject(startGameButton.gameObject, this);
        }

        public async void StartNewGame()
        {
            DisableAllButtons();

            // The save file's language is stamped with the current selection before the save data
            // is restarted, and ContinueGame later compares against this value.
            var currentSelectedLanguage = DESettingsProvider.SELECTED_LANGUAGE.GetValue() ?? "en-US";
            await DESettingsProvider.GAMEFILE_LANGUAGE.SetNewValue(currentSelectedLanguage);
            
            try
            {
                await OSBootstrapper.Instance.RestartSaveData();
            }
            catch (Exception e)
            {
                // A restart failure is only logged; the transition to bootup still runs.
                Debug.LogWarning("StartNewGame - RestartSaveData failed, " + e.Message);
            }

            await TransitionToBootup(currentSelectedLanguage);
        }

        private void ShowSaveFileDetectedDialog()
        {
            DisableAllButtons();
            saveFileDialog.gameObject.SetActive(true);
            saveFileDialog.InitDialog(this, startNewGameDialog);
        }

        private void ShowNewGameLanguageNotice()
        {
            DisableAllButtons();
            newGameLanguageAlertDialog.gameObject.SetActive(true);
            newGameLanguageAlertDialog.InitDialog(this, StartNewGame, DidDismissSaveFileDialog);
        }

        private void ShowContinueChangedLanguageAlert(string currentGameLanguage)
        {
            DisableAllButtons();
            languageChangedNoticeDialog.gameObject.SetActive(true);
            // On confirm, the transition uses the save file's language rather than the current
            // selection.
            languageChangedNoticeDialog.InitDialog(this,
                async () => await TransitionToBootup(currentGameLanguage),
                DidDismissSaveFileDialog);
        }

        public async void ContinueGame()
        {
            DisableAllButtons();

            var selectedLanguage = DESettingsProvider.SELECTED_LANGUAGE.GetValue() ?? "en-US";
            var fileLanguage = DESettingsProvider.GAMEFILE_LANGUAGE.GetValue();
            // A save without a stored language adopts the current selection, so it can never show
            // a mismatch.
            if (fileLanguage == null)
            {
                await DESettingsProvider.GAMEFILE_LANGUAGE.SetNewValue(selectedLanguage);
                fileLanguage = selectedLanguage;
            }

            if (selectedLanguage.Equals(fileLanguage))
            {
                // No Language Mismatch - Straight Continue
                await TransitionToBootup(fileLanguage);
            }
            else
            {
                // Language Mismatch detected   
                ShowContinueChangedLanguageAlert(fileLanguage);
            }
        }

        /// <summary>
        /// Reloads the game save settings and runs migrations before any audio or visual change. It
        /// then plays the start sound, sets the start parameter on the bootup track and fades out.
        /// After the fade it clears the glitches and the bolero, switches to the given locale and
        /// loads the login scene when skipBootup is set, or the bootup scene otherwise.
        /// </summary>
        private async UniTask TransitionToBootup(string withLocale)
        {
            await DESettingsProvider.ReloadGameSaveSettings();
            await OSBootstrapper.Instance.RunPendingMigrations();

            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.gameStartSelected, 0.100f);
            MusicManager.Instance.SetPlayingBGMParameter(new DEMusicTrack(Audio.DETrackId.TitleScreenBootup,
                TitleScreenTrackStartGameParameterName, TitleScreenTrackStartGameParameterValue));

            await fadeController.FadeOut();

            PostProcessingVFXController.Instance.DisableAllLimitlessGlitchEffects();
            Audio.AudioController.Instance.StopOneShotEvent(biosBoleroInstance);
            Audio.AudioController.Instance.ClearTempPlayingOneShotEvent();
            DesktopExplorerUtils.SetLanguageFromLocaleCode(withLocale);

            if (skipBootup)
                DESceneUtils.LoadScene(DEScene.Login, LoadSceneMode.Single);
            else
                DESceneUtils.LoadScene(DEScene.BootUp, LoadSceneMode.Single);
        }

        private async void LoadSettings()
        {
            // Glitch effects are cleared before the fade, so none stays active over the settings
            // scene load.
            PostProcessingVFXController.Instance.DisableAllLimitlessGlitchEffects();
            await fadeController.FadeOut();
            DESceneUtils.LoadScene(DEScene.BIOSSettings, LoadSceneMode.Single);
        }

        private async void ExitGame()
        {
            // Glitches are cleared and the fade is awaited before the application quits.
            PostProcessingVFXController.Instance.DisableAllLimitlessGlitchEffects();
            await fadeController.FadeOut();
            Application.Quit();
        }

        private void DiscordRedirect()
        {
            if (LocalizationSettings.SelectedLocale.Identifier.Code == ChineseSimplifiedLocaleCode)
                Application.OpenURL(QQGroupURL);
            else
                Application.OpenURL(DiscordURL);
        }

        private void WishlistRedirect()
        {
            // Only wired in demo builds, where the wishlist button is shown.
            Application.OpenURL("https://store.steampowered.com/app/2527160/Desktop_Explorer/");
        }
    }
}
