/*
 * Drives the game's front-end scenes through a stepped engine loop: the intro and title cards, the
 * title screen's new-game and save dialogs, the boot-up sequence and its branches, the login
 * screen, the language picker and the BIOS settings. Each fact starts with Front.Fresh and either
 * Boot or LoadScene. It then steps frames with EngineLoop until a scene is active or a condition
 * holds, and checks settings, save data and UI objects. ToTitleScreen and ToLogin fill instance
 * fields with the scene's controller and buttons, so they must run before any click that uses
 * those fields.
 */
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
    /// <summary>
    /// Compares the active scene's name with the name DESceneUtils gives the enum value, so it is
    /// true only for the active scene, not for one that is merely loaded.
    /// </summary>
    private static bool In(DEScene scene) => SceneManager.GetActiveScene().name == DESceneUtils.GetSceneName(scene);

    /// <summary>
    /// Returns the RunUntil result so callers can assert on it. The 300-frame default bounds waits
    /// for scenes that are reached through timed sequences, and 0.1f is passed as in the other
    /// timed waits in this file.
    /// </summary>
    private static bool Reaches(DEScene scene, int frames = 300) => EngineLoop.RunUntil(() => In(scene), frames, 0.1f);

    /// <summary>A part of the loaded scene, by its path under the object of the scene's controller.</summary>
    private static T Part<T>(Component controller, string path) where T : Component => controller.transform.Find(path).GetComponent<T>();

    /// <summary>
    /// Returns null when no such object exists yet, which lets the RunUntil conditions below keep
    /// polling until the controller appears.
    /// </summary>
    private static T Scene<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>A left click on a UI object, in a frame.</summary>
    private static void Click(Component target)
    {
        // A new PointerEventData defaults to the left button, and sending pointerClickHandler
        // invokes Button.onClick only while the button is active and interactable, so clicking a
        // disabled button does nothing.
        Front.InFrame(() => ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler));
        // One step after the click lets whatever the handler started, such as a dialog or a scene
        // load, begin before the caller asserts.
        EngineLoop.Step();
    }

    // ---- boot-up and title cards ----

    [Fact]
    public void TitleCardsLeadToTheLanguagePickerOnTheFirstStartThenToTheTitleScreen()
    {
        // A fresh start leaves the first-startup flag set, which is the state the assertion below
        // expects.
        Front.Fresh();
        Assert.True(Boot(DEScene.IntroSequence));
        Assert.True(DESettingsProvider.FIRST_TIME_STARTUP.GetValue()); // a fresh install

        // Reaching the language picker clears the flag, so the second pass through the intro at
        // the end goes to the title screen instead.
        Assert.True(Reaches(DEScene.LanguagePicker));
        Assert.False(DESettingsProvider.FIRST_TIME_STARTUP.GetValue());

        DESceneUtils.LoadScene(DEScene.IntroSequence);
        Assert.True(Reaches(DEScene.TitleScreen));
    }

    // ---- title screen ----

    private TitleScreenController title;
    /// <summary>
    /// Filled by ToTitleScreen from paths under the title controller. Transform.Find also finds
    /// inactive children, so the dialog buttons can be taken while their dialogs are still hidden.
    /// </summary>
    private Button newGame, options, saveDialogContinue, saveDialogNewGame, languageContinue, changedLanguageContinue, startOver;

    // Boots in the intro scene, then goes to the title screen and takes its buttons.
    private void ToTitleScreen(Action beforeTitle)
    {
        // beforeTitle runs after the boot but before the title scene loads, so the title screen
        // starts with the save data and settings it sets up.
        Assert.True(Boot(DEScene.IntroSequence));
        beforeTitle();
        DESceneUtils.LoadScene(DEScene.TitleScreen);
        // The assignment inside the condition stores the controller as soon as it exists, and the
        // Unity object's bool conversion keeps the && chain false until it does. The start button
        // must also be interactable, and the wait is capped at 100 frames.
        Assert.True(EngineLoop.RunUntil(() => SceneBootstrapper.HasBootstrapCompleted && (title = Scene<TitleScreenController>())
                                              && Part<Button>(title, "startGameButton").interactable, 100));
        // Five further frames pass before the buttons are read and clicked.
        EngineLoop.RunFrames(5);
        newGame = Part<Button>(title, "startGameButton");
        options = Part<Button>(title, "optionsButton");
        saveDialogContinue = Part<Button>(title, "saveFileDialog/continueGameButton");
        saveDialogNewGame = Part<Button>(title, "saveFileDialog/newGamebutton");
        startOver = Part<Button>(title, "startNewGameDialog/startOverButton");
        languageContinue = Part<Button>(title, "newGameLanguageAlertDialog/continueGameButton");
        changedLanguageContinue = Part<Button>(title, "languageChangedNoticeDialog/continueGameButton");
    }

    [Fact]
    public void NewGameWithoutASaveStartsAfterTheLanguageNoticeAndBootsUp()
    {
        Front.Fresh();
        ToTitleScreen(() => { });

        // With no save, New Game shows the language notice and disables itself instead of opening
        // the save dialog.
        Click(newGame);
        Assert.True(languageContinue.gameObject.activeInHierarchy);
        Assert.False(newGame.interactable);
        Click(languageContinue);

        Assert.True(Reaches(DEScene.BootUp));
        // After the notice, the language the save file records is the one the player has selected.
        Assert.Equal(DESettingsProvider.SELECTED_LANGUAGE.GetValue(), DESettingsProvider.GAMEFILE_LANGUAGE.GetValue());
    }

    [Fact]
    public void ContinuingASaveMadeInAnotherLanguageAsksFirstThenBootsUpInTheSavesLanguage()
    {
        Front.Fresh();
        ToTitleScreen(() =>
        {
            // A cleared puzzle creates save progress, and the save's language (es-MX) differs from
            // the selected one (en-US). This makes Continue show the language-changed notice
            // before booting.
            SaveDataManager.Instance.SetPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna);
            Front.Await(DESettingsProvider.SELECTED_LANGUAGE.SetNewValue("en-US"));
            Front.Await(DESettingsProvider.GAMEFILE_LANGUAGE.SetNewValue("es-MX"));
        });

        Click(newGame);
        Assert.True(saveDialogContinue.gameObject.activeInHierarchy);
        Click(saveDialogContinue);
        // Continue closes the save dialog but stays on the title screen until the notice is
        // confirmed.
        Assert.False(saveDialogContinue.gameObject.activeInHierarchy);
        Assert.True(changedLanguageContinue.gameObject.activeInHierarchy);
        Assert.True(In(DEScene.TitleScreen));

        Click(changedLanguageContinue);
        Assert.True(Reaches(DEScene.BootUp));
        // The game switches to the save's language, not the selected one.
        Assert.Equal("es-MX", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.True(SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna));
    }

    [Fact]
    public void StartingOverFromTheSaveDialogDeletesTheSaveAndCanSkipTheBootUp()
    {
        Front.Fresh();
        ToTitleScreen(() =>
        {
            // Creates progress so that New Game opens the save dialog rather than the language
            // notice.
            SaveDataManager.Instance.SetPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna);
            EngineLoop.RunFrames(2);
        });
        // Sets the private skipBootup field on the title controller, so that starting over goes
        // straight to Login instead of BootUp.
        Set(title, "skipBootup", true);

        Click(newGame);
        Click(saveDialogNewGame);
        Assert.True(startOver.gameObject.activeInHierarchy);
        Click(startOver);

        Assert.True(Reaches(DEScene.Login));
        // Starting over removes the save file and the in-memory progress alike.
        Assert.False(Files.FileIO.SaveDataExists());
        Assert.False(SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.P1Inanna));
    }

    [Fact]
    public void ArrowKeySecretPlaysTheBoleroWhileItsAchievementIsRefusedWithoutSteam()
    {
        Front.Fresh();
        ToTitleScreen(() =>
        {
            // Assigns the two FMOD events the title screen uses, so the title track and the
            // secret's one-shot have events to play.
            FMODEvents.Instance.titleScreen = Front.Event("event:/BIOS/TitleScreen");
            FMODEvents.Instance.bios_bolero = Front.Event("event:/BIOS/Bolero");
            // Creates the achievement service by name, as the game would have it.
            Host.SceneParts.NewObject<SteamAchievementService>("SteamAchievementService"); // it comes with Steam's objects in the game
        });
        // Before the secret, the title boot-up track is playing.
        Assert.True(AudioController.Instance.GetIsTrackPlaying(DETrackId.TitleScreenBootup));
        var keyboard = Keyboard.current;
        // Taps each key with a press and a release, each in its own engine step so the input
        // system sees separate events, then lets two frames pass.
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

        // This all-arrow sequence is not the secret, which the next assertion checks.
        Press(keyboard.upArrowKey, keyboard.leftArrowKey, keyboard.upArrowKey, keyboard.downArrowKey, keyboard.rightArrowKey,
            keyboard.downArrowKey, keyboard.leftArrowKey);
        Assert.NotEqual("BIOS_BOLERO", AudioController.Instance.GetTempPlayingOneShotEvent().Item1);

        // This sequence, which starts with W and A, does trigger the secret. Front.Log captures
        // everything logged during the presses.
        var log = Front.Log(() => Press(keyboard.wKey, keyboard.aKey, keyboard.downArrowKey, keyboard.rightArrowKey,
            keyboard.downArrowKey, keyboard.leftArrowKey));

        Assert.Equal("BIOS_BOLERO", AudioController.Instance.GetTempPlayingOneShotEvent().Item1);
        // The bolero replaces the title track instead of playing over it.
        Assert.False(AudioController.Instance.GetIsTrackPlaying(DETrackId.TitleScreenBootup));
        Assert.Contains("[SteamAchievementService] Steam is not initialized.", log);
        // With Steam not initialized, the service only logs its refusal, and no achievement is
        // set.
        Assert.DoesNotContain("SetAchievement=", log);
    }

    // ---- boot-up ----

    [Fact]
    public void BootUpSequenceShowsItsLabelsThenLoadsTheLogin()
    {
        Front.Fresh();
        // Registers the memory label's format string, so that the boot-up screen's formatted text
        // can be compared exactly below.
        ToTitleScreen(() => LocalizationSettings.RegisterString("en-US", "OS_misc_contents", "BootUp_Sqnc_Label_4", "Memory Test: {0}"));
        Click(newGame);
        Click(languageContinue);
        Assert.True(Reaches(DEScene.BootUp));
        var bootUpMemory = Part<TMP_Text>(Scene<BootUpController>(), "screen1Label4");

        // Waits until the label's {0} is filled with "16384K OK".
        Assert.True(EngineLoop.RunUntil(() => bootUpMemory.text == "Memory Test: 16384K OK", 300, 0.1f));
        Assert.True(bootUpMemory.gameObject.activeSelf);
        Assert.True(Reaches(DEScene.Login));
        // At the login screen no user has been chosen yet.
        Assert.Equal(DEUser.NotSet, SaveDataManager.Instance.GetCurrentUser());
    }

    [Fact]
    public void BootUpGoesToTheSafeModeDesktopWhenStuckInSafeModeAndToMaxsInTheGuppyChapter()
    {
        Front.Fresh();
        Assert.True(Boot(DEScene.IntroSequence));
        // Stuck in safe mode with the Guppy chapter enabled, boot-up must pick the safe-mode
        // desktop. Setting skipBootup on the boot-up controller skips its labels.
        GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(true);
        GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(true);
        DESceneUtils.LoadScene(DEScene.BootUp);
        Set(Scene<BootUpController>(), "skipBootup", true);

        Assert.True(Reaches(DEScene.SafeModeDesktop));
        // IsBooted comes from Host.BootScene.
        Assert.True(EngineLoop.RunUntil(IsBooted, 300));
        Assert.Equal(DEUser.SafeMode, SaveDataManager.Instance.GetCurrentUser());
        // The chapter flag set before the boot is false afterwards.
        Assert.False(GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled()); // safe mode turns the chapter off

        // Out of safe mode, the same enabled chapter sends boot-up to Max's desktop as GMaximus.
        GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(false);
        GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(true);
        DESceneUtils.LoadScene(DEScene.BootUp);
        Set(Scene<BootUpController>(), "skipBootup", true);
        Assert.True(Reaches(DEScene.MaxDesktop));
        Assert.Equal(DEUser.GMaximus, SaveDataManager.Instance.GetCurrentUser());
    }

    [Fact]
    public void ThreeYearsLaterCountsDownThenOpensGuppysDesktop()
    {
        Front.Fresh();
        Assert.True(Boot(DEScene.ThreeYearsLater));
        // Two seconds at 0.1f per frame is still inside the countdown, so the scene has not
        // changed yet.
        EngineLoop.RunFrames(20, 0.1f);
        Assert.True(In(DEScene.ThreeYearsLater));

        Assert.True(Reaches(DEScene.GuppyDesktop));
        Assert.Equal(DEUser.Guppy, SaveDataManager.Instance.GetCurrentUser());
        // Logging in as Guppy also sets that user's permission level.
        Assert.Equal(DesktopExplorerUtils.GetPermissionForUser(DEUser.Guppy), SaveDataManager.Instance.GetPermissionLevel());
    }

    // ---- login ----

    private LoginController login;
    private Button loginButton;
    private GameObject passwordContainer;

    /// <summary>
    /// Tiles are found by the DEUser value's name, so each user's tile object is named after its
    /// enum member.
    /// </summary>
    private Button UserTile(DEUser user) => Part<Button>(login, user + "/loginUserButton");

    /// <summary>
    /// beforeLogin is optional and runs after the boot but before the login scene loads.
    /// </summary>
    private void ToLogin(Action beforeLogin = null)
    {
        Assert.True(Boot(DEScene.IntroSequence));
        beforeLogin?.Invoke();
        DESceneUtils.LoadScene(DEScene.Login);
        // Uses the same assign-in-condition pattern as ToTitleScreen to store the controller.
        Assert.True(EngineLoop.RunUntil(() => SceneBootstrapper.HasBootstrapCompleted && (login = Scene<LoginController>()), 100));
        EngineLoop.RunFrames(40, 0.1f); // the login container fades in
        loginButton = Part<Button>(login, "loginButton");
        passwordContainer = login.transform.Find("passwordContainer").gameObject;
    }

    [Fact]
    public void ChoosingAUserTileAndLoggingInOpensTheirDesktop()
    {
        Front.Fresh();
        ToLogin();

        // Halibut's tile needs no password, so the password field stays hidden and Login opens his
        // desktop.
        Click(UserTile(DEUser.Halibut));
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

        // Admin's tile shows the password field. Logging in with it empty shows the error and
        // leaves no current user.
        Click(UserTile(DEUser.Admin));
        Assert.True(passwordContainer.activeSelf);
        Click(loginButton);
        EngineLoop.RunFrames(5);

        Assert.True(In(DEScene.Login));
        Assert.True(login.transform.Find("incorrectPasswordText").gameObject.activeInHierarchy);
        Assert.Equal(DEUser.NotSet, SaveDataManager.Instance.GetCurrentUser());
    }

    // Reads the open question a while, then types the answer and presses Enter.
    private static void Answer(string answer)
    {
        // Twelve frames at 0.1f give the question dialog time to appear before it is looked for.
        EngineLoop.RunFrames(12, 0.1f);
        // Single throws unless exactly one input dialog is interactable, so the answer goes to the
        // open question only.
        var dialog = UnityEngine.Object.FindObjectsOfType<InputDialogController>().Single(d => d.GetComponent<CanvasGroup>().interactable);
        // Setting the text and invoking onSubmit directly stands in for typing and pressing Enter.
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
            // Finishing the cave is what gives Max the security questions, which is why his
            // profile is chosen with the password field shown.
            CavePersistenceRepository.Instance.SetHasFinishedCave(true);
            // The expected answers are read from localized strings, so they are registered under
            // the keys that the check reads.
            foreach (var (key, answer) in new[] { ("SecurityQuestion_MaxProfile_Ans1", "pizza"), ("SecurityQuestion_MaxProfile_Ans2", "blue"),
                         ("SecurityQuestion_MaxProfile_Ans3", "mall") })
                LocalizationSettings.RegisterString("en-US", "OS_Alerts", key, answer);
            LocalizationSettings.RegisterString("en-US", "OS_Alerts", "SecurityQuestion_MaxProfile_SuccessMessage", "Profile unlocked.");
        });

        Assert.True(passwordContainer.activeSelf); // Max is chosen: he has a new security question
        Click(Part<Button>(login, "forgotPasswordLayout/forgotPasswordButton"));
        EngineLoop.RunFrames(5);
        // Opening the forgot-password flow marks the questions as seen.
        Assert.True(CavePersistenceRepository.Instance.GetHasSeenMaxSecurityQuestions());

        // A wrong answer leaves the recovery index at 0, so the same question stays open.
        Answer("pasta");
        Assert.Equal(0, NextRoomsPersistenceRepository.Instance.GetUserRecoveryQuestionIndex());
        Answer("pizza");
        Answer("blue");
        // After two of the three answers the profile is still locked.
        Assert.True(passwordContainer.activeSelf);
        Answer("mall");

        // Three correct answers bring the index to 3 and show the success message, and the
        // password field is hidden.
        Assert.Equal(3, NextRoomsPersistenceRepository.Instance.GetUserRecoveryQuestionIndex());
        Assert.Equal("Profile unlocked.", UnityEngine.Object.FindObjectOfType<WarningDialogController>().transform.Find("description").GetComponent<TMP_Text>().text);
        Assert.False(passwordContainer.activeSelf);
        Click(loginButton);
        Assert.True(Reaches(DEScene.MaxDesktop));
        Assert.Equal(DEUser.Maximus, SaveDataManager.Instance.GetCurrentUser());
    }

    // ---- language picker and BIOS settings ----

    private static void Select(Component target) => Front.InFrame(() => EventSystem.current.SetSelectedGameObject(target.gameObject));

    [Fact]
    public void LanguagePickerSelectsTheLocaleAndSavesItOnOk()
    {
        Front.Fresh();
        Assert.True(Boot(DEScene.IntroSequence));
        // OK with the starting language unchanged saves it.
        DESceneUtils.LoadScene(DEScene.LanguagePicker);
        // Ten frames at 0.1f let the picker set itself up before OK is pressed.
        EngineLoop.RunFrames(10, 0.1f);
        Click(Part<Button>(Scene<LanguagePickerController>(), "okButton"));
        Assert.True(Reaches(DEScene.TitleScreen));
        // Pressing OK without changing anything still saves the current locale.
        Assert.Equal("en-US", DESettingsProvider.SELECTED_LANGUAGE.GetValue());

        DESceneUtils.LoadScene(DEScene.LanguagePicker);
        EngineLoop.RunFrames(10, 0.1f);
        var picker = Scene<LanguagePickerController>();
        Assert.Equal("English", Part<TMP_Text>(picker, "languagePicker/displayText").text);

        // Trigger returns true when the action fires. One step right from English selects es-MX at
        // once, before OK is pressed.
        Assert.True(InputController.Instance.PlayerControls.SettingAdjust.AdjustRight.Trigger());
        Assert.Equal("es-MX", LocalizationSettings.SelectedLocale.Identifier.Code);
        Click(Part<Button>(picker, "okButton"));

        Assert.True(Reaches(DEScene.TitleScreen));
        Assert.Equal("es-MX", DESettingsProvider.SELECTED_LANGUAGE.GetValue());
    }

    private SettingsScreenController settings;

    /// <summary>
    /// Reuses the title-screen path with no setup, then opens the options.
    /// </summary>
    private void ToSettings()
    {
        ToTitleScreen(() => { });
        Click(options);
        Assert.True(Reaches(DEScene.BIOSSettings));
        EngineLoop.RunFrames(5);
        settings = Scene<SettingsScreenController>();
    }

    [Fact]
    public void OptionsOpenTheBiosSettingsWhereAdjustingTheVolumeSetsItAtOnce()
    {
        Front.Fresh();
        ToSettings();
        var masterVolume = Part<SettingSelectorController>(settings, "masterVolumePicker");
        var before = DESettingsProvider.MASTER_VOLUME.GetValue();
        // The label rounds the volume to tens of percent. For example, 0.84 gives RoundToInt(8.4)
        // = 8, shown as "80%".
        Assert.Equal($"{Mathf.RoundToInt(before * 10) * 10}%", Part<TMP_Text>(masterVolume, "volumeText").text);

        Select(masterVolume);
        // One step left lowers the setting by 0.1 and applies it to the FMOD master bus right
        // away, with no apply step. Both values are compared to 3 decimals.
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

        // Unlike the volume, the scanlines choice is only pending after Adjust and changes the
        // setting only when Submit applies it.
        Select(Part<SettingSelectorController>(settings, "scanlinesPicker"));
        Assert.True(InputController.Instance.PlayerControls.SettingAdjust.AdjustRight.Trigger());
        EngineLoop.RunFrames(2);
        Assert.Equal(before, DESettingsProvider.SCANLINES.GetValue());

        Assert.True(InputController.Instance.PlayerControls.SettingsScreen.Submit.Trigger());
        EngineLoop.RunFrames(5);
        Assert.Equal(!before, DESettingsProvider.SCANLINES.GetValue());

        // ExitSettings leaves the BIOS settings for the title screen.
        Assert.True(InputController.Instance.PlayerControls.SettingsScreen.ExitSettings.Trigger());
        Assert.True(Reaches(DEScene.TitleScreen));
    }
}
