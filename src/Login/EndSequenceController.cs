/*
 * Runs the closing screen. On Start it stops audio and begins an async countdown that rewrites a
 * localized countdown line once per second. At zero, demo and showcase builds play a video from
 * StreamingAssets and then return to the title screen, whether the video ends or fails. Other
 * builds show a blinking caret and wait for the PSOD press-any-key action, which loads a scene
 * chosen by build type. Showcase builds also restart build and save data as soon as the scene
 * starts. OnDestroy detaches the key handler and disables the PSOD action map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using OS;
using OS.Daemon;
using Progress;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils;
using Debug = UnityEngine.Debug;

namespace Login
{
    /// <summary>
    /// Controller for the end game sequence, handling the Halibut Purple Screen of Death (PSOD).
    /// Manages the countdown process, player input, game reinitialization, and demo reel playback when applicable.
    /// </summary>
    public class EndSequenceController : MonoBehaviour
    {
        [SerializeField] private GameObject countdownLayout;
        [SerializeField] private TMP_Text countdownText;
        [SerializeField] private GameObject pressAnyKeyLayout;
        [SerializeField] private TMP_Text carat;
        /// <summary>
        /// Half of one blink cycle: each caret colour stays for this many seconds.
        /// </summary>
        [SerializeField] private float blinkDuration = 0.5f;
        /// <summary>
        /// Length of the countdown in whole seconds. It is decremented by 1 each second.
        /// </summary>
        [SerializeField] private int countdownDuration;
        [SerializeField] private VideoPlayer demoReelVideoPlayer;
        [SerializeField] private RawImage rawImage;
        /// <summary>
        /// Keeps PressAnyKeyCoroutine looping. It is cleared in OnDestroy so the blink loop ends.
        /// </summary>
        private bool isBlinking = false;
        [SerializeField] private Color onColor;
        [SerializeField] private Color offColor;

        /// <summary>
        /// Localized format string that gets the remaining seconds as its only argument.
        /// </summary>
        private const string CountDownLocKey = "OS_HalibutPSOD_Countdown";
        private void Start()
        {
            if (BuildType.IsShowcase)
            {
                OSBootstrapper.Instance.RestartBuildAndSaveData();
            }

            AudioController.Instance.ToggleWhiteNoiseAmbience(false);
            AudioController.Instance.StopAllSound(DEUser.NotSet);
            // Forget starts the UniTask without awaiting it, so Start returns right away.
            RestorePreviousSessionCoroutine().Forget();
        }

        private void OnVideoFinished(VideoPlayer source)
        {
            DESceneUtils.LoadScene(DEScene.TitleScreen);
        }

        private void OnVideoError(VideoPlayer source, string message)
        {
            Debug.LogError($"Video failed to play: {message}");
            DESceneUtils.LoadScene(DEScene.TitleScreen);
        }

        private void OnDestroy()
        {
            this.isBlinking = false;
            InputController.Instance.PlayerControls.PSOD.PressAnyKey.performed -= ActivatePressAnyKeyToContinue;
            InputController.Instance.PlayerControls.PSOD.Disable();
        }

        /// <summary>
        /// Displays the PSOD countdown until the Os restart.
        /// </summary>
        private async UniTask RestorePreviousSessionCoroutine()
        {
            // Example: countdownDuration 3 shows 3 at once, then 2, 1 and 0 one second apart, so
            // the loop ends after about three seconds.
            float duration = countdownDuration;

            countdownText.text = await LocalizationUtils.GetLocalizedOSString(CountDownLocKey, new List<object>
            {
                duration
            });

            while (duration > 0f)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(1));
                duration--;
                countdownText.text = await LocalizationUtils.GetLocalizedOSString(CountDownLocKey, new List<object>
                {
                    duration
                });
            }

            // Only non-demo, non-showcase builds reach the press-any-key path. There,
            // ActivatePressAnyKeyToContinue always takes its Login branch.
            if (BuildType.IsDemo || BuildType.IsShowcase)
            {
                StartCoroutine(ShowDemoReel());
                // loopPointReached fires when playback reaches the end. Both handlers load the
                // title screen.
                demoReelVideoPlayer.loopPointReached += OnVideoFinished;
                demoReelVideoPlayer.errorReceived += OnVideoError;
            }
            else
            {
                StartCoroutine(PressAnyKeyCoroutine());
            }
        }

        /// <summary>
        /// Displays the Press Any Key message and waits for any player input.
        /// </summary>
        private IEnumerator PressAnyKeyCoroutine()
        {
            countdownLayout.SetActive(false);
            pressAnyKeyLayout.SetActive(true);
            // The PSOD map must be enabled for PressAnyKey to fire. OnDestroy disables it again.
            InputController.Instance.PlayerControls.PSOD.Enable();
            InputController.Instance.PlayerControls.PSOD.PressAnyKey.performed += ActivatePressAnyKeyToContinue;
            isBlinking = true;
            bool toggleColor = false;
            while (isBlinking)
            {
                // toggleColor starts false, so the caret shows offColor first and then alternates
                // every blinkDuration.
                carat.color = toggleColor ? onColor : offColor;
                toggleColor = !toggleColor;
                yield return new WaitForSeconds(blinkDuration);
            }
        }

        /// <summary>
        /// Displays the demo reel to the player.
        /// </summary>
        private IEnumerator ShowDemoReel()
        {
            PostProcessingVFXController.Instance
                .TriggerHorizontalGlitchDistortionWithDuration(
                    0.3f
                );

            rawImage.gameObject.SetActive(true);
            AudioController.PlayOneShot(
                FMODEvents.Instance.demoHighlightReelEnderSound, 0.1f
            );
            // The reel is read by file path from StreamingAssets rather than as an imported
            // VideoClip.
            string videoUrl = System.IO.Path.Combine(
                Application.streamingAssetsPath, 
                "DE_DemoReel.mp4"
            );
            demoReelVideoPlayer.url = videoUrl;
            demoReelVideoPlayer.Play();
            // Yields one frame so this can run as a coroutine. Playback continues after it
            // returns.
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Reboots the game after the player presses any key.
        /// </summary>
        /// <param name="context">Input action callback context.</param>
        private void ActivatePressAnyKeyToContinue(InputAction.CallbackContext context)
        {
            // Demo and showcase builds go to the title screen. All other builds go back to login.
            if (BuildType.IsShowcase || BuildType.IsDemo)
            {
                DESceneUtils.LoadScene(DEScene.TitleScreen);
                return;
            }

            DESceneUtils.LoadScene(DEScene.Login);
        }
    }
}
