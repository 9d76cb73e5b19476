using Audio;
using DEInput;
using StartBIOS.BIOSSettings;
using Login;
using OS;
using Program;
using Progress;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Settings;
using SODefinitions.Themes;
using StartBIOS;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Windows;
using Xunit;
using static Host.BootScene;

namespace Tests;

public class TitleAndLoginTests
{
    // What a scene holds besides the host's bootstrapper (the scene's own objects), by scene name, made when it loads.
    private readonly Dictionary<string, Action> scenes = new();

    private void Holds(DEScene scene, Action build) => scenes[DESceneUtils.GetSceneName(scene)] = build;

    // Starts the game in a scene, as the game starts before the title screen: the systems that live across scenes come up there.
    private void Boot(DEScene first)
    {
        Register();
        SceneManager.sceneLoaded += (scene, _) =>
        {
            if (scene == SceneManager.GetActiveScene() && scenes.TryGetValue(scene.name, out var build)) build();
        };
        DESceneUtils.LoadScene(first);
        Assert.True(EngineLoop.RunUntil(() => SceneBootstrapper.HasBootstrapCompleted, 300), "the boot did not complete");
    }

    private static void NotificationLayout() => new GameObject("SystemNotificationLayout") { tag = "SystemNotificationLayout" };

    private static bool In(DEScene scene) => SceneManager.GetActiveScene().name == DESceneUtils.GetSceneName(scene);

    private static bool Reaches(DEScene scene, int frames = 300) => EngineLoop.RunUntil(() => In(scene), frames, 0.1f);

    private static GameObject Child(GameObject parent, string name, bool active = true) => Front.Child(parent, name, active);

    private static TMP_Text Text(GameObject parent, string name) => Child(parent, name).AddComponent<TextMeshProUGUI>();

    private static Button Button(GameObject parent, string name) => Child(parent, name).AddComponent<Button>();

    /// <summary>A left click on a UI object, in a frame.</summary>
    private static void Click(Component target)
    {
        Front.InFrame(() => ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler));
        EngineLoop.Step();
    }

    // ---- boot-up and title cards ----

    private void TitleCards()
    {
        Holds(DEScene.IntroSequence, () =>
        {
            var go = new GameObject("TitleCards");
            go.SetActive(false);
            var cards = go.AddComponent<TitleCardsController>();
            Set(cards, "canvasGroup", go.AddComponent<CanvasGroup>());
            Set(cards, "steps", 2);
            Set(cards, "totalDuration", 0.3f);
            foreach (var card in new[] { "whiteScreen", "welteDorTitleCard", "publisherTitleCard", "engineTitleCard" })
                Set(cards, card, Child(go, card, false));
            go.SetActive(true);
        });
    }

    [Fact]
    public void TitleCardsLeadToTheLanguagePickerOnTheFirstStartThenToTheTitleScreen()
    {
        Front.Fresh();
        TitleCards();
        Holds(DEScene.TitleScreen, () => new GameObject("BIOSController"));
        Boot(DEScene.IntroSequence);
        Assert.True(DESettingsProvider.FIRST_TIME_STARTUP.GetValue()); // a fresh install

        Assert.True(Reaches(DEScene.LanguagePicker));
        Assert.False(DESettingsProvider.FIRST_TIME_STARTUP.GetValue());

        DESceneUtils.LoadScene(DEScene.IntroSequence);
        Assert.True(Reaches(DEScene.TitleScreen));
    }

    // ---- title screen ----

    private TitleScreenController title;
    private Button newGame, options, saveDialogContinue, saveDialogNewGame, languageContinue, changedLanguageContinue, startOver;

    // The BIOS title screen: its buttons, the save-file, start-over and language dialogs (hidden), labels and the fade.
    private void TitleScreen(bool skipBootup = false)
    {
        Holds(DEScene.TitleScreen, () =>
        {
            Front.Make<EventSystem>("EventSystem");
            var bios = new GameObject("BIOSController");
            bios.SetActive(false);
            title = bios.AddComponent<TitleScreenController>();
            Button TitleButton(string field)
            {
                var go = Child(bios, field);
                var button = go.AddComponent<TitleScreenButtonController>();
                button.button = go.AddComponent<Button>();
                Set(button, "buttonTitle", Text(go, "Label"));
                Set(button, "parentSelectionMenu", title);
                Set(title, field, button);
                return button.button;
            }
            T Dialog<T>(string field) where T : Component
            {
                var dialog = Child(bios, field, false).AddComponent<T>();
                Set(title, field, dialog);
                return dialog;
            }
            newGame = TitleButton("startGameButton");
            options = TitleButton("optionsButton");
            TitleButton("discordButton");
            TitleButton("exitButton");
            TitleButton("wishlistButton");
            var saveDialog = Dialog<SaveFileDialogController>("saveFileDialog");
            Set(saveDialog, "continueGameButton", saveDialogContinue = Button(saveDialog.gameObject, "Continue"));
            Set(saveDialog, "newGamebutton", saveDialogNewGame = Button(saveDialog.gameObject, "NewGame"));
            Set(saveDialog, "cancelButton", Button(saveDialog.gameObject, "Cancel"));
            var startOverDialog = Dialog<StartNewGameDialogController>("startNewGameDialog");
            Set(startOverDialog, "startOverButton", startOver = Button(startOverDialog.gameObject, "StartOver"));
            Set(startOverDialog, "backButton", Button(startOverDialog.gameObject, "Back"));
            foreach (var (field, button) in new[] { ("newGameLanguageAlertDialog", "languageContinue"), ("languageChangedNoticeDialog", "changedLanguageContinue") })
            {
                var dialog = Dialog<LanguageAlertDialogController>(field);
                var continueButton = Button(dialog.gameObject, "Continue");
                Set(dialog, "continueGameButton", continueButton);
                Set(dialog, "cancelButton", Button(dialog.gameObject, "Cancel"));
                if (button == "languageContinue") languageContinue = continueButton; else changedLanguageContinue = continueButton;
            }
            Set(title, "newGameLabel", Text(bios, "NewGameLabel"));
            Set(title, "versionNumberLabel", Text(bios, "Version"));
            Set(title, "demoLabel", Text(bios, "Demo"));
            var fade = Child(bios, "Fade").AddComponent<TitleScreenFadeController>();
            Set(fade, "canvasGroup", fade.gameObject.AddComponent<CanvasGroup>());
            Set(fade, "steps", 2);
            Set(fade, "totalDuration", 0.2f);
            Set(title, "fadeController", fade);
            Set(title, "minGlitchInterval", 30f);
            Set(title, "maxGlitchInterval", 31f);
            Set(title, "glitchDuration", 0.5f);
            Set(title, "skipBootup", skipBootup);
            bios.SetActive(true);
        });
        Holds(DEScene.BootUp, () => { });
    }

    [Fact]
    public void NewGameWithoutASaveStartsAfterTheLanguageNoticeAndBootsUp()
    {
        Front.Fresh();
        TitleScreen();
        ToTitleScreen(() => { });

        Click(newGame);
        Assert.True(languageContinue.gameObject.activeInHierarchy);
        Assert.False(newGame.interactable);
        Click(languageContinue);

        Assert.True(Reaches(DEScene.BootUp));
        Assert.Equal(DESettingsProvider.SELECTED_LANGUAGE.GetValue(), DESettingsProvider.GAMEFILE_LANGUAGE.GetValue());
    }

    // The locales the game ships (blank ones here).
    private static void Locales()
    {
        foreach (var code in DesktopExplorerUtils.OrderedSupportedLocaleCodes)
            LocalizationSettings.AvailableLocales.AddLocale(Locale.CreateLocale(code));
    }

    // Boots in the intro scene (no title cards), then goes to the title screen.
    private void ToTitleScreen(Action beforeTitle)
    {
        Holds(DEScene.IntroSequence, () => { });
        Boot(DEScene.IntroSequence);
        beforeTitle();
        DESceneUtils.LoadScene(DEScene.TitleScreen);
        Assert.True(EngineLoop.RunUntil(() => SceneBootstrapper.HasBootstrapCompleted && newGame && newGame.interactable, 100));
        EngineLoop.RunFrames(5);
    }

    [Fact]
    public void ContinuingASaveMadeInAnotherLanguageAsksFirstThenBootsUpInTheSavesLanguage()
    {
        Front.Fresh();
        TitleScreen();
        ToTitleScreen(() =>
        {
            Locales();
            SaveDataManager.Instance.SetPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna);
            Front.Await(DESettingsProvider.SELECTED_LANGUAGE.SetNewValue("en-US"));
            Front.Await(DESettingsProvider.GAMEFILE_LANGUAGE.SetNewValue("es-MX"));
        });

        Click(newGame);
        Assert.True(saveDialogContinue.gameObject.activeInHierarchy);
        Click(saveDialogContinue);
        Assert.False(saveDialogContinue.gameObject.activeInHierarchy);
        Assert.True(changedLanguageContinue.gameObject.activeInHierarchy);
        Assert.True(In(DEScene.TitleScreen));

        Click(changedLanguageContinue);
        Assert.True(Reaches(DEScene.BootUp));
        Assert.Equal("es-MX", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.True(SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna));
    }

    [Fact]
    public void StartingOverFromTheSaveDialogDeletesTheSaveAndCanSkipTheBootUp()
    {
        Front.Fresh();
        TitleScreen(skipBootup: true);
        Holds(DEScene.Login, NotificationLayout);
        ToTitleScreen(() =>
        {
            SaveDataManager.Instance.SetPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna);
            EngineLoop.RunFrames(2);
        });

        Click(newGame);
        Click(saveDialogNewGame);
        Assert.True(startOver.gameObject.activeInHierarchy);
        Click(startOver);

        Assert.True(Reaches(DEScene.Login));
        Assert.False(Files.FileIO.SaveDataExists());
        Assert.False(SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna));
    }

    [Fact]
    public void ArrowKeySecretPlaysTheBoleroWhileItsAchievementIsRefusedWithoutSteam()
    {
        Front.Fresh();
        TitleScreen();
        ToTitleScreen(() =>
        {
            FMODEvents.Instance.titleScreen = Front.Event("event:/BIOS/TitleScreen");
            FMODEvents.Instance.bios_bolero = Front.Event("event:/BIOS/Bolero");
            Front.Make<SteamAchievementService>("SteamAchievementService"); // it comes with Steam's objects in the game
        });
        Assert.True(AudioController.Instance.GetIsTrackPlaying(DETrackId.TitleScreenBootup));
        var keyboard = Keyboard.current;
        void Press(params KeyControl[] keys)
        {
            foreach (var key in keys)
            {
                key.Press();
                EngineLoop.Step();
                key.Release();
                EngineLoop.Step();
            }
            EngineLoop.RunFrames(2);
        }

        Press(keyboard.upArrowKey, keyboard.leftArrowKey, keyboard.upArrowKey, keyboard.downArrowKey, keyboard.rightArrowKey,
            keyboard.downArrowKey, keyboard.leftArrowKey);
        Assert.NotEqual("BIOS_BOLERO", AudioController.Instance.GetTempPlayingOneShotEvent().Item1);

        var log = Front.Log(() => Press(keyboard.wKey, keyboard.aKey, keyboard.downArrowKey, keyboard.rightArrowKey,
            keyboard.downArrowKey, keyboard.leftArrowKey));

        Assert.Equal("BIOS_BOLERO", AudioController.Instance.GetTempPlayingOneShotEvent().Item1);
        Assert.False(AudioController.Instance.GetIsTrackPlaying(DETrackId.TitleScreenBootup));
        Assert.Contains("[SteamAchievementService] Steam is not initialized.", log);
        Assert.DoesNotContain("SetAchievement=", log);
    }

    // ---- boot-up ----

    private TMP_Text bootUpMemory;

    private void BootUpScreen(bool skipBootup = false)
    {
        Holds(DEScene.BootUp, () =>
        {
            var go = new GameObject("BootUp");
            go.SetActive(false);
            var bootUp = go.AddComponent<BootUpController>();
            Set(bootUp, "canvasGroup", go.AddComponent<CanvasGroup>());
            Set(bootUp, "steps", 2);
            Set(bootUp, "totalDuration", 0.2f);
            Set(bootUp, "disclaimerDuration", 0.2f);
            Set(bootUp, "skipBootup", skipBootup);
            foreach (var field in new[] { "disclaimer", "spiralsoftLogo", "oceanTideLogo", "screen1Label1", "screen1Label2", "screen1Label3",
                         "screen1Label5", "screen2Label1", "screen2Label2", "screen2Label3", "screen2Label4", "screen2Label5",
                         "screen2Label6", "screen2Label7", "screen2Label8", "logInScreenBackground", "labelGroup" })
                Set(bootUp, field, Child(go, field, false));
            foreach (var field in new[] { "detectingDriversLabel", "initializingLogInLabel" })
                Set(bootUp, field, Text(go, field).gameObject);
            bootUpMemory = Text(go, "screen1Label4");
            bootUpMemory.gameObject.SetActive(false);
            Set(bootUp, "screen1Label4", bootUpMemory.gameObject);
            go.SetActive(true);
        });
    }

    [Fact]
    public void BootUpSequenceShowsItsLabelsThenLoadsTheLogin()
    {
        Front.Fresh();
        TitleScreen();
        BootUpScreen();
        Holds(DEScene.Login, NotificationLayout);
        ToTitleScreen(() => LocalizationSettings.RegisterString("en-US", "OS_misc_contents", "BootUp_Sqnc_Label_4", "Memory Test: {0}"));
        Click(newGame);
        Click(languageContinue);
        Assert.True(Reaches(DEScene.BootUp));

        Assert.True(EngineLoop.RunUntil(() => bootUpMemory.text == "Memory Test: 16384K OK", 300, 0.1f));
        Assert.True(bootUpMemory.gameObject.activeSelf);
        Assert.True(Reaches(DEScene.Login));
        Assert.Equal(DEUser.NotSet, SaveDataManager.Instance.GetCurrentUser());
    }

    [Fact]
    public void BootUpGoesToTheSafeModeDesktopWhenStuckInSafeModeAndToMaxsInTheGuppyChapter()
    {
        Front.Fresh();
        BootUpScreen(skipBootup: true);
        Holds(DEScene.IntroSequence, () => { });
        Boot(DEScene.IntroSequence);
        GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(true);
        GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(true);
        DESceneUtils.LoadScene(DEScene.BootUp);

        Assert.True(Reaches(DEScene.SafeModeDesktop));
        Assert.True(EngineLoop.RunUntil(IsBooted, 300));
        Assert.Equal(DEUser.SafeMode, SaveDataManager.Instance.GetCurrentUser());
        Assert.False(GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled()); // safe mode turns the chapter off

        GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(false);
        GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(true);
        DESceneUtils.LoadScene(DEScene.BootUp);
        Assert.True(Reaches(DEScene.MaxDesktop));
        Assert.Equal(DEUser.GMaximus, SaveDataManager.Instance.GetCurrentUser());
    }

    [Fact]
    public void ThreeYearsLaterCountsDownThenOpensGuppysDesktop()
    {
        Front.Fresh();
        Holds(DEScene.ThreeYearsLater, () =>
        {
            var go = new GameObject("ThreeYearsLater");
            go.SetActive(false);
            Set(go.AddComponent<ThreeYearsLaterController>(), "countdownDuration", 3);
            go.SetActive(true);
        });
        Boot(DEScene.ThreeYearsLater);
        EngineLoop.RunFrames(20, 0.1f);
        Assert.True(In(DEScene.ThreeYearsLater));

        Assert.True(Reaches(DEScene.GuppyDesktop));
        Assert.Equal(DEUser.Guppy, SaveDataManager.Instance.GetCurrentUser());
        Assert.Equal(DesktopExplorerUtils.GetPermissionForUser(DEUser.Guppy), SaveDataManager.Instance.GetPermissionLevel());
    }

    // ---- login ----

    private LoginController login;
    private readonly Dictionary<DEUser, Button> userTiles = new();
    private Button loginButton, forgotPassword;
    private GameObject passwordContainer;

    private static List<DEThemeMetadata> Themes() => Enum.GetValues(typeof(DEThemeId)).Cast<DEThemeId>()
        .Select(id => new DEThemeMetadata { themeIdId = id, deThemeScriptableObject = ScriptableObject.CreateInstance<DETheme>() }).ToList();

    // The control panel that the login and BIOS settings scenes hold (the game's wallpapers: plain colours).
    private static void ControlPanel()
    {
        var panel = new GameObject("ControlPanelController");
        panel.SetActive(false);
        var controlPanel = panel.AddComponent<ControlPanelController>();
        Set(controlPanel, "themes", Themes());
        Set(controlPanel, "wallpaperToScreenNameDict", Enum.GetValues(typeof(DEDesktopWallpaper)).Cast<DEDesktopWallpaper>()
            .ToDictionary(w => w, _ => new DEWallpaperMetadata { isSolidColor = true, color = Color.white }));
        panel.SetActive(true);
    }

    // The login screen: the user tiles, the password and security-question parts, and the control panel the scene holds.
    private void LoginScreen()
    {
        Holds(DEScene.Login, () =>
        {
            Front.Make<EventSystem>("EventSystem");
            ControlPanel();
            NotificationLayout();

            var go = new GameObject("LoginController");
            go.SetActive(false);
            login = go.AddComponent<LoginController>();
            foreach (var field in new[] { "backgroundImage", "backgroundBlendImage", "loginContainerBackgroundImage", "loginContainerHandleImage" })
                Set(login, field, Child(go, field).AddComponent<Image>());
            Set(login, "returnToTitleScreenButton", Button(go, "ReturnToTitle"));
            Set(login, "loginButton", loginButton = Button(go, "LogIn"));
            Set(login, "mainCanvasGroup", go.AddComponent<CanvasGroup>());
            Set(login, "loginContainerCanvasGroup", Child(go, "LoginContainer").AddComponent<CanvasGroup>());
            Set(login, "passwordContainer", passwordContainer = Child(go, "PasswordContainer"));
            Set(login, "passwordInputField", Child(passwordContainer, "Password").AddComponent<TMP_InputField>());
            Set(login, "forgotPasswordLayout", Child(go, "ForgotPassword"));
            Set(login, "forgotPasswordButton", forgotPassword = Button(go, "ForgotPasswordButton"));
            Set(login, "incorrectPasswordText", Text(go, "IncorrectPassword"));
            Set(login, "highlightNewSecurityQuestionBadge", Child(go, "NewBadge").AddComponent<NewSecurityQuestionBadgeController>());
            var tiles = new List<LoginUserController>();
            foreach (var user in new[] { DEUser.Halibut, DEUser.Maximus, DEUser.Admin, DEUser.Guppy })
            {
                var tile = Child(go, user.ToString());
                var controller = tile.AddComponent<LoginUserController>();
                Set(controller, "user", user);
                Set(controller, "selectionOutlineImage", Child(tile, "Outline").AddComponent<Image>());
                Set(controller, "loginImage", Child(tile, "Picture").AddComponent<Image>());
                Set(controller, "usernameLabel", Text(tile, "Name"));
                Set(controller, "loginUserButton", userTiles[user] = Button(tile, "Button"));
                Set(controller, "currentTheme", ScriptableObject.CreateInstance<DETheme>());
                tiles.Add(controller);
            }
            Set(login, "userControllers", tiles);
            go.SetActive(true);
        });
    }

    private void ToLogin(Action beforeLogin = null)
    {
        LoginScreen();
        Holds(DEScene.IntroSequence, () => { });
        Boot(DEScene.IntroSequence);
        beforeLogin?.Invoke();
        DESceneUtils.LoadScene(DEScene.Login);
        Assert.True(EngineLoop.RunUntil(() => SceneBootstrapper.HasBootstrapCompleted && login, 100));
        EngineLoop.RunFrames(40, 0.1f); // the login container fades in
    }

    [Fact]
    public void ChoosingAUserTileAndLoggingInOpensTheirDesktop()
    {
        Front.Fresh();
        ToLogin();

        Click(userTiles[DEUser.Halibut]);
        Assert.False(passwordContainer.activeSelf);
        Click(loginButton);

        Assert.True(Reaches(DEScene.HalibutDesktop));
        Assert.Equal(DEUser.Halibut, SaveDataManager.Instance.GetCurrentUser());
        Assert.Equal(DesktopExplorerUtils.GetPermissionForUser(DEUser.Halibut), SaveDataManager.Instance.GetPermissionLevel());
    }

    [Fact]
    public void PasswordProtectedUsersStayOnTheLoginScreen()
    {
        Front.Fresh();
        ToLogin();

        Click(userTiles[DEUser.Admin]);
        Assert.True(passwordContainer.activeSelf);
        Click(loginButton);
        EngineLoop.RunFrames(5);

        Assert.True(In(DEScene.Login));
        Assert.True(GameObject.Find("IncorrectPassword"));
        Assert.Equal(DEUser.NotSet, SaveDataManager.Instance.GetCurrentUser());
    }

    // The input dialog window the security questions open.
    private static GameObject InputDialogPrefab()
    {
        var window = Front.WindowPrefab("InputDialog");
        var dialog = window.gameObject.AddComponent<InputDialogController>();
        Set(dialog, "title", Text(window.gameObject, "Header"));
        Set(dialog, "description", Text(window.gameObject, "Body"));
        Set(dialog, "inputField", Child(window.gameObject, "Input").AddComponent<TMP_InputField>());
        Set(dialog, "errorLabel", Text(window.gameObject, "Error"));
        Set(dialog, "confirmButton", Button(window.gameObject, "Confirm"));
        return window.gameObject;
    }

    private static GameObject WarningDialogPrefab()
    {
        var window = Front.WindowPrefab("WarningDialog");
        var dialog = window.gameObject.AddComponent<WarningDialogController>();
        Set(dialog, "title", Text(window.gameObject, "Header"));
        Set(dialog, "description", Text(window.gameObject, "Body"));
        Set(dialog, "icon", Child(window.gameObject, "Icon").AddComponent<Image>());
        return window.gameObject;
    }

    // Reads the open question a while, then types the answer and presses Enter.
    private static void Answer(string answer)
    {
        EngineLoop.RunFrames(12, 0.1f);
        var dialog = UnityEngine.Object.FindObjectsOfType<InputDialogController>().Single(d => d.GetComponent<CanvasGroup>().interactable);
        Front.InFrame(() =>
        {
            var input = dialog.GetComponentInChildren<TMP_InputField>();
            input.text = answer;
            input.onSubmit.Invoke(answer);
        });
        EngineLoop.RunFrames(3, 0.1f);
    }

    [Fact]
    public void MaxsSecurityQuestionsUnlockHisProfileOnceAllAreAnswered()
    {
        Front.Fresh();
        ToLogin(() =>
        {
            CavePersistenceRepository.Instance.SetHasFinishedCave(true);
            foreach (var (key, answer) in new[] { ("SecurityQuestion_MaxProfile_Ans1", "pizza"), ("SecurityQuestion_MaxProfile_Ans2", "blue"),
                         ("SecurityQuestion_MaxProfile_Ans3", "mall") })
                LocalizationSettings.RegisterString("en-US", "OS_Alerts", key, answer);
            LocalizationSettings.RegisterString("en-US", "OS_Alerts", "SecurityQuestion_MaxProfile_SuccessMessage", "Profile unlocked.");
        });
        Set(WindowSpawnerController.Instance, "windowPrefabs", new Dictionary<DESoftwareType, GameObject>
        {
            [DESoftwareType.InputDialog] = InputDialogPrefab(),
            [DESoftwareType.WarningDialog] = WarningDialogPrefab(),
        });

        Assert.True(passwordContainer.activeSelf); // Max is chosen: he has a new security question
        Click(forgotPassword);
        EngineLoop.RunFrames(5);
        Assert.True(CavePersistenceRepository.Instance.GetHasSeenMaxSecurityQuestions());

        Answer("pasta");
        Assert.Equal(0, NextRoomsPersistenceRepository.Instance.GetUserRecoveryQuestionIndex());
        Answer("pizza");
        Answer("blue");
        Assert.True(passwordContainer.activeSelf);
        Answer("mall");

        Assert.Equal(3, NextRoomsPersistenceRepository.Instance.GetUserRecoveryQuestionIndex());
        Assert.Equal("Profile unlocked.", UnityEngine.Object.FindObjectOfType<WarningDialogController>().transform.Find("Body").GetComponent<TMP_Text>().text);
        Assert.False(passwordContainer.activeSelf);
        Click(loginButton);
        Assert.True(Reaches(DEScene.MaxDesktop));
        Assert.Equal(DEUser.Maximus, SaveDataManager.Instance.GetCurrentUser());
    }

    // ---- language picker and BIOS settings ----

    private static SettingSelectorController Picker(GameObject parent, string name, bool volume = false)
    {
        var go = Child(parent, name);
        var picker = go.AddComponent<SettingSelectorController>();
        Set(picker, "displayText", Text(go, "Value"));
        Set(picker, "settingButton", go.AddComponent<Button>());
        Set(picker, "settingTitleText", Text(go, "Title"));
        if (volume)
        {
            Set(picker, "isVolumePicker", true);
            Set(picker, "volumeText", Text(go, "Volume"));
            Set(picker, "volumeLevelRectTransform", Child(go, "Level").GetComponent<RectTransform>());
            foreach (var side in new[] { "leftButton", "rightButton" })
            {
                var button = Child(go, side, false).AddComponent<SettingSelectorAdjustButtonController>();
                button.image = button.gameObject.AddComponent<Image>();
                button.buttonText = Text(button.gameObject, "Arrow");
                Set(picker, side, button);
            }
        }
        return picker;
    }

    private static void Select(Component target) => Front.InFrame(() => EventSystem.current.SetSelectedGameObject(target.gameObject));

    private SettingSelectorController languagePicker;
    private Button okButton;

    private void LanguagePickerScreen()
    {
        Holds(DEScene.LanguagePicker, () =>
        {
            Front.Make<EventSystem>("EventSystem");
            var go = new GameObject("LanguagePicker");
            go.SetActive(false);
            var controller = go.AddComponent<LanguagePickerController>();
            Set(controller, "languagePicker", languagePicker = Picker(go, "Language"));
            Set(controller, "okButton", okButton = Button(go, "OK"));
            Set(controller, "canvasGroup", go.AddComponent<CanvasGroup>());
            Set(controller, "steps", 2);
            Set(controller, "totalDuration", 0.2f);
            go.SetActive(true);
        });
    }

    [Fact]
    public void LanguagePickerSelectsTheLocaleAndSavesItOnOk()
    {
        Front.Fresh();
        LanguagePickerScreen();
        Holds(DEScene.IntroSequence, () => { });
        Holds(DEScene.TitleScreen, () => new GameObject("BIOSController"));
        Boot(DEScene.IntroSequence);
        Locales();
        DESceneUtils.LoadScene(DEScene.LanguagePicker);
        EngineLoop.RunFrames(10, 0.1f);
        Assert.Equal("English", languagePicker.transform.Find("Value").GetComponent<TMP_Text>().text);

        Assert.True(InputController.Instance.PlayerControls.SettingAdjust.AdjustRight.Trigger());
        Assert.Equal("es-MX", LocalizationSettings.SelectedLocale.Identifier.Code);
        Click(okButton);

        Assert.True(Reaches(DEScene.TitleScreen));
        Assert.Equal("es-MX", DESettingsProvider.SELECTED_LANGUAGE.GetValue());
    }

    private SettingSelectorController masterVolume, scanlines;

    // The BIOS settings screen with its pickers, the CRT sub-screen buttons, apply and escape; and the scene's control panel.
    private void SettingsScreen()
    {
        Holds(DEScene.BIOSSettings, () =>
        {
            Front.Make<EventSystem>("EventSystem");
            ControlPanel();
            var go = new GameObject("SettingsScreen");
            go.SetActive(false);
            var settings = go.AddComponent<SettingsScreenController>();
            var displayMode = Picker(go, "DisplayMode");
            Set(settings, "displayModePicker", displayMode);
            Set(settings, "firstSelectedSetting", displayMode);
            foreach (var field in new[] { "resolutionPicker", "antiAliasingPicker", "CRTFilterPicker", "lensDistortionPicker",
                         "chromaticAberrationPicker", "filmGrainPicker", "languagePicker" })
                Set(settings, field, Picker(go, field));
            Set(settings, "scanlinesPicker", scanlines = Picker(go, "Scanlines"));
            Set(settings, "masterVolumePicker", masterVolume = Picker(go, "MasterVolume", volume: true));
            foreach (var field in new[] { "musicVolumePicker", "sfxVolumePicker", "ambienceVolumePicker" })
                Set(settings, field, Picker(go, field, volume: true));
            Set(settings, "containers", new List<BIOSSettingCategoryContainerController>());
            foreach (var field in new[] { "crtContainerBtn", "crtContainerBackBtn", "applySettingsButton", "escButton" })
                Set(settings, field, Button(go, field));
            go.SetActive(true);
        });
    }

    private void ToSettings()
    {
        TitleScreen();
        SettingsScreen();
        ToTitleScreen(Locales);
        Click(options);
        Assert.True(Reaches(DEScene.BIOSSettings));
        EngineLoop.RunFrames(5);
    }

    [Fact]
    public void OptionsOpenTheBiosSettingsWhereAdjustingTheVolumeSetsItAtOnce()
    {
        Front.Fresh();
        ToSettings();
        var before = DESettingsProvider.MASTER_VOLUME.GetValue();
        Assert.Equal($"{Mathf.RoundToInt(before * 10) * 10}%", masterVolume.transform.Find("Volume").GetComponent<TMP_Text>().text);

        Select(masterVolume);
        Assert.True(InputController.Instance.PlayerControls.SettingAdjust.AdjustLeft.Trigger());
        EngineLoop.RunFrames(2);

        Assert.Equal(before - 0.1f, DESettingsProvider.MASTER_VOLUME.GetValue(), 3);
        FMODUnity.RuntimeManager.GetBus("bus:/").getVolume(out var bus);
        Assert.Equal(before - 0.1f, bus, 3);
    }

    [Fact]
    public void PickedOptionsTakeEffectOnlyWhenAppliedAndEscapeReturnsToTheTitle()
    {
        Front.Fresh();
        ToSettings();
        var before = DESettingsProvider.SCANLINES.GetValue();

        Select(scanlines);
        Assert.True(InputController.Instance.PlayerControls.SettingAdjust.AdjustRight.Trigger());
        EngineLoop.RunFrames(2);
        Assert.Equal(before, DESettingsProvider.SCANLINES.GetValue());

        Assert.True(InputController.Instance.PlayerControls.SettingsScreen.Submit.Trigger());
        EngineLoop.RunFrames(5);
        Assert.Equal(!before, DESettingsProvider.SCANLINES.GetValue());

        Assert.True(InputController.Instance.PlayerControls.SettingsScreen.ExitSettings.Trigger());
        Assert.True(Reaches(DEScene.TitleScreen));
    }
}
