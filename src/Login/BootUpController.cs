/*
 * Drives the boot-up screen shown before the next desktop or the login. Once the scene
 * bootstrapper reports completion, it reads the Guppy, safe-mode and epilogue flags from
 * persistence and settles which one wins. It then either jumps straight to the next scene or plays
 * a timed async sequence. That sequence reveals labels, animates a memory count and two spinners,
 * and ends by loading a scene. The text components cached in Start and the flags set in
 * OnBootstrapComplete are shared by the sequence and by TransitionToNextScene, which picks the
 * destination from them, while two coroutines step the canvas group's alpha for the optional
 * disclaimer fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using Utils;

namespace Login
{
    public class BootUpController : MonoBehaviour
    {
        [SerializeField] private float disclaimerDuration;
        [SerializeField] private CanvasGroup canvasGroup; // UI Canvas for fade
        [SerializeField] private int steps; // Total steps in the fade
        [SerializeField] private float totalDuration;

        [SerializeField] private GameObject disclaimer;
        [SerializeField] private GameObject spiralsoftLogo;
        [SerializeField] private GameObject oceanTideLogo;
        [SerializeField] private GameObject screen1Label1;
        [SerializeField] private GameObject screen1Label2;
        [SerializeField] private GameObject screen1Label3;
        [SerializeField] private GameObject screen1Label4;
        [SerializeField] private GameObject screen1Label5;

        [SerializeField] private GameObject detectingDriversLabel;
        /// <summary>
        /// Spinner frames are picked by index modulo the array length, so frames can be added or
        /// removed with no other change.
        /// </summary>
        private readonly string[] detectingDriversStrings = { "/", "-", "\\", "|" };
        private static readonly string DetectingDriversLocKey = "BootUp_Sqnc_Label_6";

        [SerializeField] private GameObject screen2Label1;
        [SerializeField] private GameObject screen2Label2;
        [SerializeField] private GameObject screen2Label3;
        [SerializeField] private GameObject screen2Label4;
        [SerializeField] private GameObject screen2Label5;
        [SerializeField] private GameObject screen2Label6;
        [SerializeField] private GameObject screen2Label7;
        [SerializeField] private GameObject screen2Label8;

        [SerializeField] private GameObject initializingLogInLabel;
        [SerializeField] private GameObject logInScreenBackground;
        [SerializeField] private GameObject labelGroup;

        private readonly string memoryTextLocKey = "BootUp_Sqnc_Label_4";
        private readonly string screenInitializationLocKey = "BootUp_Sqnc_Label_15";
        /// <summary>
        /// Each entry is substituted into the localized memory string and shown for 0.1 s in turn,
        /// so the last entry is the one left on screen.
        /// </summary>
        private readonly string[] memoryStrings =
        {
            "1048K",
            "2097K",
            "4147K",
            "5194K",
            "7242K",
            "8291K",
            "9340K",
            "11388K",
            "13437K",
            "16384K",
            "16384K OK"
        };

        /// <summary>
        /// True when the last active scene was the title screen; together with a dev or QA build it
        /// decides whether the disclaimer is shown.
        /// </summary>
        private bool comesFromTitleScreen;

        [SerializeField] private bool skipBootup; // Used for testing
        private bool isSafeMode;
        private bool isGuppyMode;
        private bool isEpilogue;
        private static readonly string SafeModeLocKey = "BootUp_Sqnc_Safe_Mode";
        private static readonly string GuppyModeLocKey = "BootUp_Sqnc_InitalizeOverride_Guppy";
        private static readonly string LogInLocKey = "BootUp_Sqnc_Login_Screen";

        private TMP_Text detectingDriversText;
        private TMP_Text initializingLogInText;
        private TMP_Text memoryText;

        private void Awake()
        {
            // The handler is subscribed in Awake and removed in OnDestroy, so the static event
            // does not keep calling into a destroyed controller.
            OS.SceneBootstrapper.OnBootstrapComplete += OnBootstrapComplete;
        }

        private void Start()
        {
            // Keeps the boot UI invisible until the sequence sets alpha to 1 after its opening
            // delays.
            canvasGroup.alpha = 0;

            // The text components are cached once here because the sequence rewrites them many
            // times per second.
            memoryText = screen1Label4.GetComponent<TMP_Text>();
            initializingLogInText = initializingLogInLabel.GetComponent<TMP_Text>();
            detectingDriversText = detectingDriversLabel.GetComponent<TMP_Text>();

            comesFromTitleScreen = DESceneUtils.GetSceneName(OS.DEScene.TitleScreen) == DESceneUtils.LastActiveSceneName;
        }

        private void OnBootstrapComplete()
        {
            isGuppyMode = Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled();
            isSafeMode = Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetIsStuckInSafeMode();
            isEpilogue = Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.IsEpilogueChapterActive();

            // The epilogue overrides both other modes, so neither safe mode nor Guppy mode can be
            // active together with it.
            if (isEpilogue)
            {
                isSafeMode = false;
                isGuppyMode = false;
            }

            // The cleared Guppy flag is also written to persistence, which matters because
            // TransitionToNextScene reads the persisted flag rather than isGuppyMode.
            if (isSafeMode)
            {
                //turn off guppy mode if we are in safe mode.
                Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(false);
                isGuppyMode = false;
            }
            
            // The flags above are resolved before this check, so skipping leads to the same scene
            // choice as the full sequence.
            if (skipBootup)
            {
                TransitionToNextScene();
                return;
            }

            // The sequence runs fire-and-forget, and its own await chain ends in
            // TransitionToNextScene.
            BootUpSequence().Forget();
        }

        private void OnDestroy()
        {
            OS.SceneBootstrapper.OnBootstrapComplete -= OnBootstrapComplete;
        }

        private async UniTask BootUpSequence()
        {
            // The next screen's name is localized once here and reused in every frame of the final
            // spinner; safe mode shows its own label instead of the login one.
            var nextScreen = await LocalizationUtils.GetLocalizedOSString(
                isSafeMode ? SafeModeLocKey : LogInLocKey);

            var initializingStrings = new[] { " /", "-", "\\", "|" };

            await UniTask.Delay(TimeSpan.FromSeconds(.5f));

            // The disclaimer only appears in dev or QA builds when arriving from the title screen.
            // The fade coroutines are started but not awaited, so only the disclaimerDuration
            // delay holds the sequence here.
            if (DEBuildConfig.IsBuildDevOrQa() && comesFromTitleScreen)
            {
                disclaimer.SetActive(true);
                StartCoroutine(FadeInSteps());
                await UniTask.Delay(TimeSpan.FromSeconds(disclaimerDuration));

                StartCoroutine(FadeOutSteps());
                disclaimer.SetActive(false);
            }
            
            Audio.AudioController.Instance.PlayBGM(Audio.DETrackId.BootupSequence);

            await UniTask.Delay(TimeSpan.FromSeconds(1.5f));

            canvasGroup.alpha = 1;
            spiralsoftLogo.SetActive(true);
            screen1Label1.SetActive(true);

            oceanTideLogo.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.3f));

            screen1Label2.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.3f));

            screen1Label3.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.5f));

            screen1Label4.SetActive(true);
            // Eleven entries at 0.1 s each give roughly 1.1 s of counting, plus however long each
            // localization lookup takes.
            foreach (var memoryString in memoryStrings)
            {
                memoryText.text = await LocalizationUtils.GetLocalizedOSString(memoryTextLocKey, new List<object>{memoryString});
                await UniTask.Delay(TimeSpan.FromSeconds(.1f));
            }

            await UniTask.Delay(TimeSpan.FromSeconds(.3f));
            screen1Label5.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.3f));

            detectingDriversLabel.SetActive(true);
            var interval = .05f;
            var timeElapsed = 0f;
            var index = 0;

            // timeElapsed grows by 0.05 per pass against a 0.5 limit, giving about ten frames. The
            // index wraps 0, 1, 2, 3, 0, so the spinner cycles through all four glyphs.
            while (timeElapsed < .5f)
            {
                detectingDriversText.text = await LocalizationUtils.GetLocalizedOSString(DetectingDriversLocKey, 
                    new List<object>{detectingDriversStrings[index]});
                index = (index + 1) % detectingDriversStrings.Length;
                await UniTask.Delay(TimeSpan.FromSeconds(.05f));
                timeElapsed += interval;
            }
            detectingDriversLabel.SetActive(false);

            screen2Label1.SetActive(true);
            screen2Label2.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.1f));

            screen2Label3.SetActive(true);
            screen2Label4.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.1f));

            screen2Label5.SetActive(true);
            screen2Label6.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.1f));

            screen2Label7.SetActive(true);
            screen2Label8.SetActive(true);
            await UniTask.Delay(TimeSpan.FromSeconds(.3f));

            initializingLogInLabel.SetActive(true);
            interval = .05f;
            timeElapsed = 0f;
            index = 0;

            // The counter advances by 0.05 per pass toward 1 while each pass waits 0.15 s, so
            // about twenty passes run and the spinner lasts around 3 s of real time. Guppy mode
            // fills only the spinner glyph into its own string; otherwise both the next screen's
            // name and the glyph are passed.
            while (timeElapsed < 1)
            {
                if (isGuppyMode)
                {
                    initializingLogInText.text = await LocalizationUtils.GetLocalizedOSString(GuppyModeLocKey, 
                        new List<object>{initializingStrings[index]});


                } else
                {
                    initializingLogInText.text = await LocalizationUtils.GetLocalizedOSString(screenInitializationLocKey, 
                        new List<object>{nextScreen, initializingStrings[index],});
                }

                index = (index + 1) % initializingStrings.Length;
                await UniTask.Delay(TimeSpan.FromSeconds(.15f));
                timeElapsed += interval;
            }

            TransitionToNextScene();
        }

        private void TransitionToNextScene()
        {
            // Stops the title-screen boot-up track before any scene load. Every branch below that
            // loads a scene uses Single mode, which replaces this scene.
            Audio.AudioController.Instance.StopEventInstance(Audio.DETrackId.TitleScreenBootup);

            // Safe mode takes precedence: the permission level and current user are switched to
            // the safe-mode user before the safe-mode desktop loads.
            if (isSafeMode)
            {
                Progress.SaveDataManager.Instance.SetPermissionLevel(
                    DesktopExplorerUtils.GetPermissionForUser(Progress.DEUser.SafeMode));
                Progress.SaveDataManager.Instance.SetCurrentUser(Progress.DEUser.SafeMode);
                DESceneUtils.LoadScene(OS.DEScene.SafeModeDesktop, LoadSceneMode.Single);
            }
            else if (Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled() && !isEpilogue)
            {
                // If we haven't seen the Max cutscene yet but we still play the mod while in the Tower then we want to start the
                // cutscene.

                if (!Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetHasSeenAdminInterludeCutscene())
                {
                    // The interlude cutscene is marked as started only when it has not been seen
                    // yet; otherwise the flag is left untouched.
                    Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetHasAdminInterludeCutsceneStarted(true);
                }
                // The permission level is derived from the user and set before the current user,
                // in the same order as the safe-mode branch.
                Progress.SaveDataManager.Instance.SetPermissionLevel(
                    DesktopExplorerUtils.GetPermissionForUser(Progress.DEUser.GMaximus));

                Progress.SaveDataManager.Instance.SetCurrentUser(Progress.DEUser.GMaximus);

                OS.Daemon.PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(.2f);

                DESceneUtils.LoadScene(OS.DEScene.MaxDesktop, LoadSceneMode.Single);
            } else
            {
                // Every other case, including the epilogue, goes to the login scene.
                DESceneUtils.LoadScene(OS.DEScene.Login, LoadSceneMode.Single);
            }
        }

        // Animates the fading over time with discrete steps
        private IEnumerator FadeInSteps()
        {
            // Divides by steps + 1 because there is one extra wait at alpha 0 before the ramp.
            // With steps 4 and totalDuration 1, each step lasts 0.2 s and alpha holds 0, 0.25,
            // 0.5, 0.75 and then 1, filling 1 s. steps must be above zero for alphaStep to be
            // finite.
            var stepDuration = totalDuration / (steps + 1); // Duration per step
            var alphaStep = 1.0f / steps; // Alpha increment per step

            canvasGroup.alpha = 0; // Start fully transparent
            yield return new WaitForSeconds(stepDuration);

            for (var i = 1; i <= steps; i++)
            {
                canvasGroup.alpha = i * alphaStep;
                yield return new WaitForSeconds(stepDuration);
            }

            canvasGroup.alpha = 1; // Ensure it ends fully opaque
        }

        private IEnumerator FadeOutSteps()
        {
            // There is no extra hold here, so the time splits evenly over steps. With steps 4 and
            // totalDuration 1, alpha goes 0.75, 0.5, 0.25, 0 at 0.25 s each, starting one step
            // below fully opaque.
            var stepDuration = totalDuration / steps; // Duration per step
            var alphaStep = 1.0f / steps; // Alpha decrement per step

            for (var i = steps - 1; i >= 0; i--)
            {
                canvasGroup.alpha = i * alphaStep;
                yield return new WaitForSeconds(stepDuration);
            }

            canvasGroup.alpha = 0; // Ensure it ends fully transparent
        }
    }
}
