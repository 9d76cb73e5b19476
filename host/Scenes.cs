// What each scene that the game loads alone holds besides the SceneBootstrapper, the camera and the WindowCanvas: the scene's
// own controllers as blank objects, each serialized reference filled by SceneParts.Wire, specific wiring where the code reads it.
// Scenes loaded additively (Next Rooms rooms, Tower floors, full screen sequence stages) are engine scene content, not built here.
using System;
using System.Collections.Generic;
using System.Linq;
using Cutscene.EndCredits;
using Login;
using OS;
using Progress;
using SODefinitions;
using SODefinitions.Themes;
using StartBIOS;
using StartBIOS.BIOSSettings;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Host.BootScene;
using static Host.SceneParts;

namespace Host
{
    public static class Scenes
    {
        /// <summary>Builds the scene's own objects; the SceneBootstrapper is already in the scene (it runs first, as its execution order says).</summary>
        public static void Build(DEScene scene, Transform canvas, Func<string, Component> prefab)
        {
            Component screen = null;
            switch (scene)
            {
                case DEScene.IntroSequence: screen = TitleCards(); break;
                case DEScene.LanguagePicker: screen = LanguagePicker(); break;
                case DEScene.TitleScreen: screen = TitleScreen(); break;
                case DEScene.BIOSSettings: screen = BIOSSettings(prefab); break;
                case DEScene.BootUp: screen = BootUp(); break;
                case DEScene.Login: screen = Login(prefab); break;
                case DEScene.HalibutDesktop:
                case DEScene.MaxDesktop:
                case DEScene.AdminDesktop:
                case DEScene.GuppyDesktop:
                case DEScene.SafeModeDesktop: DesktopScene.Build(canvas); break;
                case DEScene.ThreeYearsLater: screen = NewObject<ThreeYearsLaterController>("ThreeYearsLater", c => Set(c, "countdownDuration", 3)); break;
                case DEScene.Credits: screen = Credits(); break;
                case DEScene.HalibutPSOD: screen = HalibutPSOD(); break;
                case DEScene.EyeBSOD: screen = EyeBSOD(); break;
                case DEScene.AdminPSOD: screen = NewObject<AdminPSODController>("AdminPSOD", c => Set(Wire(c), "countdownDuration", 5)); break;
                case DEScene.GuppyPSOD: screen = GuppyPSOD(); break;
                // SafeModeEyePSOD holds only its camera (the flicker action looks it up); BlueScreen has no scene name to load by.
            }
            // The screen's objects stand under the canvas, as a scene's UI does.
            if (screen) screen.transform.SetParent(canvas, false);
        }

        // ---- intro, language picker, title screen, BIOS settings, boot-up ----

        /// <summary>The logo cards (Sqnc_LogoCards): the white flash and three title cards, hidden until their turn.</summary>
        public static TitleCardsController TitleCards() => NewObject<TitleCardsController>("TitleCards", c =>
        {
            Wire(c);
            Set(c, "steps", 2);
            Set(c, "totalDuration", 0.3f);
            foreach (var card in new[] { "whiteScreen", "welteDorTitleCard", "publisherTitleCard", "engineTitleCard" })
                c.transform.Find(card).gameObject.SetActive(false);
        });

        public static LanguagePickerController LanguagePicker()
        {
            EventSystem();
            return NewObject<LanguagePickerController>("LanguagePicker", c =>
            {
                Set(c, "languagePicker", Picker(c.gameObject, "languagePicker"));
                Set(c, "steps", 2);
                Set(c, "totalDuration", 0.2f);
                Wire(c);
            });
        }

        /// <summary>The BIOS title screen (the object InputController finds as "BIOSController"): its buttons, the save-file,
        /// start-over and language dialogs (hidden), labels and the fade.</summary>
        public static TitleScreenController TitleScreen()
        {
            EventSystem();
            return NewObject<TitleScreenController>("BIOSController", title =>
            {
                foreach (var field in new[] { "startGameButton", "optionsButton", "discordButton", "exitButton", "wishlistButton" })
                {
                    var button = Child(title.gameObject, field).AddComponent<TitleScreenButtonController>();
                    button.button = button.gameObject.AddComponent<Button>();
                    button.gameObject.AddComponent<Image>();
                    Wire(button);
                    Set(button, "parentSelectionMenu", title);
                    Set(title, field, button);
                }
                Set(title, "saveFileDialog", Dialog<SaveFileDialogController>(title.gameObject, "saveFileDialog"));
                Set(title, "startNewGameDialog", Dialog<StartNewGameDialogController>(title.gameObject, "startNewGameDialog"));
                Set(title, "newGameLanguageAlertDialog", Dialog<LanguageAlertDialogController>(title.gameObject, "newGameLanguageAlertDialog"));
                Set(title, "languageChangedNoticeDialog", Dialog<LanguageAlertDialogController>(title.gameObject, "languageChangedNoticeDialog"));
                var fade = Child(title.gameObject, "fadeController").AddComponent<TitleScreenFadeController>();
                Set(Wire(fade), "steps", 2);
                Set(fade, "totalDuration", 0.2f);
                Set(title, "fadeController", fade);
                Set(title, "minGlitchInterval", 30f);
                Set(title, "maxGlitchInterval", 60f);
                Set(title, "glitchDuration", 0.5f);
                Wire(title);
            });
        }

        /// <summary>The BIOS settings screen with its pickers (the volumes with their level bars), the CRT sub-screen buttons,
        /// apply and escape; and the control panel that the scene holds (it applies the screen settings).</summary>
        public static SettingsScreenController BIOSSettings(Func<string, Component> prefab)
        {
            EventSystem();
            UnityEngine.Object.Instantiate(prefab("controlPanelController"));
            return NewObject<SettingsScreenController>("SettingsScreen", settings =>
            {
                foreach (var field in new[] { "displayModePicker", "resolutionPicker", "antiAliasingPicker", "CRTFilterPicker", "scanlinesPicker",
                             "lensDistortionPicker", "chromaticAberrationPicker", "filmGrainPicker", "languagePicker" })
                    Set(settings, field, Picker(settings.gameObject, field));
                foreach (var field in new[] { "masterVolumePicker", "musicVolumePicker", "sfxVolumePicker", "ambienceVolumePicker" })
                    Set(settings, field, Picker(settings.gameObject, field, volume: true));
                Set(settings, "firstSelectedSetting", settings.transform.Find("displayModePicker").GetComponent<SettingSelectorController>());
                Set(settings, "containers", new List<BIOSSettingCategoryContainerController>());
                foreach (var field in new[] { "crtContainerBtn", "crtContainerBackBtn" }) Set(settings, field, ButtonChild(settings.gameObject, field));
                Wire(settings);
            });
        }

        /// <summary>The boot-up sequence: its logos and labels, hidden until their turn.</summary>
        public static BootUpController BootUp() => NewObject<BootUpController>("BootUp", c =>
        {
            Wire(c);
            Set(c, "steps", 2);
            Set(c, "totalDuration", 0.2f);
            Set(c, "disclaimerDuration", 0.2f);
            foreach (var label in new[] { "screen1Label4", "detectingDriversLabel", "initializingLogInLabel" })
            {
                c.transform.Find(label).gameObject.AddComponent<TextMeshProUGUI>();
            }
            foreach (Transform part in c.transform) part.gameObject.SetActive(part.name is "detectingDriversLabel" or "initializingLogInLabel" or "canvasGroup");
        });

        // ---- login ----

        private static readonly DEUser[] LoginUsers = { DEUser.Halibut, DEUser.Maximus, DEUser.Admin, DEUser.Guppy };

        /// <summary>The login screen: a tile for each user, the password and security-question parts, the notification layout
        /// and the control panel that the scene holds (the users' wallpapers).</summary>
        public static LoginController Login(Func<string, Component> prefab)
        {
            EventSystem();
            UnityEngine.Object.Instantiate(prefab("controlPanelController"));
            new GameObject("SystemNotificationLayout") { tag = "SystemNotificationLayout" };
            return NewObject<LoginController>("LoginController", login =>
            {
                var passwordContainer = Child(login.gameObject, "passwordContainer");
                Set(login, "passwordContainer", passwordContainer);
                Set(login, "passwordInputField", Child(passwordContainer, "passwordInputField").AddComponent<TMP_InputField>());
                // The text shown after a refused password, holding its string key.
                var incorrectPassword = Part<TextMeshProUGUI>(login.gameObject, "incorrectPasswordText");
                incorrectPassword.text = "Login_IncorrectPassword";
                Set(login, "incorrectPasswordText", incorrectPassword);
                // The forgot-password button sits in its layout, which the code shows for Max's security questions.
                var forgotPassword = Child(login.gameObject, "forgotPasswordLayout");
                Set(login, "forgotPasswordLayout", forgotPassword);
                Set(login, "forgotPasswordButton", ButtonChild(forgotPassword, "forgotPasswordButton"));
                Set(login, "mainCanvasGroup", login.gameObject.AddComponent<CanvasGroup>());
                Set(login, "highlightNewSecurityQuestionBadge",
                    Wire(Child(login.gameObject, "highlightNewSecurityQuestionBadge").AddComponent<NewSecurityQuestionBadgeController>()));
                Set(login, "userControllers", LoginUsers.Select(user =>
                {
                    var tile = Child(login.gameObject, user.ToString()).AddComponent<LoginUserController>();
                    Set(tile, "user", user);
                    Set(tile, "currentTheme", ScriptableObject.CreateInstance<DETheme>());
                    return Wire(tile);
                }).ToList());
                Wire(login);
            });
        }

        // ---- sequences ----

        /// <summary>The end credits: the roll (a section and a title), its viewport, the final image and the escape prompt (hidden),
        /// and the skip and fast-forward actions.</summary>
        public static EndCreditsController Credits() => NewObject<EndCreditsController>("EndCredits", c =>
        {
            var credits = ScriptableObject.CreateInstance<CreditsSO>();
            Set(credits, "entries", new List<CreditsEntry> { Entry(CreditsEntryType.Section, "Programming"), Entry(CreditsEntryType.Title, "Thanks for playing") });
            Set(credits, "initialDelay", 0.5f);
            Set(credits, "endDelay", 0.5f);
            Set(c, "creditsConfig", credits);
            Set(c, "creditsCanvasGroup", c.gameObject.AddComponent<CanvasGroup>());
            var text = EngineLoop.MarkAsPrefab(new GameObject("CreditText")).AddComponent<TextMeshProUGUI>();
            Set(c, "sectionPrefab", text);
            Set(c, "titlePrefab", text);
            Set(c, "skipAction", InputActionReference.Create(new InputAction("Skip", binding: "<Keyboard>/escape")));
            Set(c, "fastForwardAction", InputActionReference.Create(new InputAction("FastForward", binding: "<Keyboard>/space")));
            Wire(c);
            ((RectTransform)c.transform.Find("contentRoot")).sizeDelta = new Vector2(800, 300);
            ((RectTransform)c.transform.Find("viewport")).sizeDelta = new Vector2(800, 200);
            c.transform.Find("escapeLabel").gameObject.AddComponent<TextMeshProUGUI>().text = "Credits_PressEscape"; // the escape prompt's key
            c.transform.Find("fastScrollLabel").gameObject.AddComponent<TextMeshProUGUI>().text = "Credits_HoldToFastForward"; // the fast-forward prompt's key
            foreach (var part in new[] { "finalContent", "escapeLabel", "fastScrollLabel" }) c.transform.Find(part).gameObject.SetActive(false);
        });

        private static CreditsEntry Entry(CreditsEntryType type, string text)
        {
            var entry = new CreditsEntry();
            Set(entry, "entryType", type);
            Set(entry, "text", text);
            return entry;
        }

        // ---- crash screens ----

        /// <summary>Halibut's crash (EndSequenceController): the countdown, then "press any key" (hidden until then).</summary>
        public static EndSequenceController HalibutPSOD() => NewObject<EndSequenceController>("EndSequence", c =>
        {
            CrashLayouts(c, "OS_HalibutPSOD_PressAnyKey");
            Set(Wire(c), "countdownDuration", 5);
            c.transform.Find("pressAnyKeyLayout").gameObject.SetActive(false);
            c.transform.Find("rawImage").gameObject.SetActive(false);
        });

        public static GuppyPSODController GuppyPSOD() => NewObject<GuppyPSODController>("GuppyPSOD", c =>
        {
            CrashLayouts(c, "OS_GuppyPSOD_PressAnyKey");
            Set(Wire(c), "countdownDuration", 5);
            c.transform.Find("pressAnyKeyLayout").gameObject.SetActive(false);
        });

        // A crash screen's countdown text inside its layout, and the "press any key" prompt (its string key) and caret inside theirs.
        private static void CrashLayouts(Component crash, string pressAnyKey)
        {
            var countdownLayout = Child(crash.gameObject, "countdownLayout");
            Set(crash, "countdownLayout", countdownLayout);
            Set(crash, "countdownText", Part<TextMeshProUGUI>(countdownLayout, "countdownText"));
            var pressAnyKeyLayout = Child(crash.gameObject, "pressAnyKeyLayout");
            Set(crash, "pressAnyKeyLayout", pressAnyKeyLayout);
            Part<TextMeshProUGUI>(pressAnyKeyLayout, "pressAnyKeyText").text = pressAnyKey;
            Set(crash, "carat", Part<TextMeshProUGUI>(pressAnyKeyLayout, "carat"));
        }

        /// <summary>The eye video after Admin's crash (IntroController): the video, then the login.</summary>
        public static IntroController EyeBSOD() => NewObject<IntroController>("EyeBSOD", c =>
        {
            Set(Wire(c), "sceneToTransitionTo", DEScene.Login);
            c.transform.Find("playTestDisclaimer").gameObject.SetActive(false);
        });

        // ---- parts ----

        private static void EventSystem() => new GameObject("EventSystem").AddComponent<EventSystem>();

        private static T Dialog<T>(GameObject parent, string name) where T : Component
        {
            var dialog = Wire(Child(parent, name).AddComponent<T>());
            dialog.gameObject.SetActive(false);
            return dialog;
        }

        // A BIOS setting picker: its value, title, button and arrow buttons (hidden until selected); a volume picker also its level bar.
        private static SettingSelectorController Picker(GameObject parent, string name, bool volume = false)
        {
            var picker = Child(parent, name).AddComponent<SettingSelectorController>();
            Set(picker, "settingButton", picker.gameObject.AddComponent<Button>());
            if (volume) Set(picker, "isVolumePicker", true);
            // Its arrows (shown while it is selected), each stepping through its options as the prefab's listener does.
            foreach (var (side, method) in new[] { ("leftButton", "NavigateLeft"), ("rightButton", "NavigateRight") })
            {
                var button = Child(picker.gameObject, side).AddComponent<SettingSelectorAdjustButtonController>();
                ButtonCalling(button.gameObject, picker, method);
                button.image = button.GetComponent<Image>();
                button.buttonText = Child(button.gameObject, "buttonText").AddComponent<TextMeshProUGUI>();
                button.gameObject.SetActive(false);
                Set(picker, side, button);
            }
            return Wire(picker);
        }
    }
}
