using System.Collections;
using Audio;
using OS;
using OS.Daemon;
using Progress;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;

namespace Login
{
    /// <summary>
    /// Controller for the Guppy Purple Screen of Death (PSOD) scene.
    /// Manages the countdown, player input, and game reinitialization.
    /// </summary>
    public class GuppyPSODController : MonoBehaviour
    {
        [SerializeField] private GameObject countdownLayout;
        [SerializeField] private TMP_Text countdownText;
        [SerializeField] private GameObject pressAnyKeyLayout;
        [SerializeField] private TMP_Text carat;
        [SerializeField] private float blinkDuration = 0.5f;
        [SerializeField] private int countdownDuration;

        private bool isBlinking;
        [SerializeField] private Color onColor;
        [SerializeField] private Color offColor;
        private void Start()
        {
            // Showcase builds reset build and save data on entry, before the countdown.
            if (BuildType.IsShowcase)
            {
                OSBootstrapper.Instance.RestartBuildAndSaveData();
            }

            AudioController.Instance.ToggleWhiteNoiseAmbience(false);
            StartCoroutine(RestorePreviousSessionCoroutine());
        }

        /// <summary>
        /// Clears player input constraints.
        /// </summary>
        private void OnDestroy()
        {
            isBlinking = false;
            DEInput.InputController.Instance.PlayerControls.PSOD.PressAnyKey.performed -= ActivatePressAnyKeyToContinue;
            DEInput.InputController.Instance.PlayerControls.PSOD.Disable();
        }

        /// <summary>
        /// Displays the PSOD countdown until the Os restart.
        /// </summary>
        /// <returns></returns>
        private IEnumerator RestorePreviousSessionCoroutine()
        {
            float duration = countdownDuration;
            // Each tick waits a second, silences all audio, then shows the remaining count. With
            // countdownDuration 3 it shows (2), (1), (0). Zero or less goes straight to the
            // prompt.
            while (duration > 0f)
            {
                yield return new WaitForSeconds(1);
                AudioController.Instance.StopAllSound(DEUser.NotSet);
                duration--;
                countdownText.text = $"({duration})";
            }

            // The prompt runs as its own coroutine, so this one finishes here.
            StartCoroutine(PressAnyKeyCoroutine());
        }

        /// <summary>
        /// Displays the Press Any Key message and waits for any player input.
        /// </summary>
        /// <returns></returns>
        private IEnumerator PressAnyKeyCoroutine()
        {
            countdownLayout.SetActive(false);
            pressAnyKeyLayout.SetActive(true);
            // The PSOD map is enabled before subscribing. OnDestroy undoes both in reverse order.
            DEInput.InputController.Instance.PlayerControls.PSOD.Enable();
            DEInput.InputController.Instance.PlayerControls.PSOD.PressAnyKey.performed += ActivatePressAnyKeyToContinue;
            isBlinking = true;
            bool toggleColor = false;
            // Blinks until OnDestroy clears isBlinking. The first pass shows offColor.
            while (isBlinking)
            {
                carat.color = toggleColor ? onColor : offColor;
                toggleColor = !toggleColor;
                yield return new WaitForSeconds(blinkDuration);
            }
        }

        
        /// <summary>
        /// Reboots the game after the player presses any key.
        /// </summary>
        /// <param name="context">Input action callback context.</param>
        private void ActivatePressAnyKeyToContinue(InputAction.CallbackContext context)
        {
            // The distortion and the BootUp load are started in the same call, with no wait
            // between them.
            PostProcessingVFXController.Instance
                .TriggerHorizontalGlitchDistortionWithDuration(
                    0.2f
                );
            DESceneUtils.LoadScene(DEScene.BootUp);
        }

    }
}
