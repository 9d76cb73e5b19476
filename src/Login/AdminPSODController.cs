using System.Collections;
using Audio;
using OS;
using OS.Daemon;
using Progress;
using TMPro;
using UnityEngine;
using Utils;

namespace Login
{
    /// <summary>
    /// Controls the Purple Screen of Death scene for administrator points of view.
    /// </summary>
    /// 
    /// <remarks>
    /// This class is responsible for managing the Purple Screen of Death (PSOD) scene
    /// for admin perspectives. It handles setting error messages, countdown timers,
    /// and audio effects. Upon countdown completion, it triggers visual glitch effects
    /// and transitions to the Eye Blue Screen of Death scene.
    /// </remarks>
    public class AdminPSODController : MonoBehaviour
    {
        [SerializeField] private TMP_Text psodTitle;
        [SerializeField] private TMP_Text psodErrorMessageBody;
        [SerializeField] private TMP_Text countdownDescription;
        [SerializeField] private TMP_Text countdownText;

        [SerializeField] private int countdownDuration;

        /// <summary>
        /// The three lookups are awaited one after another, so the text can appear after Start has
        /// already begun the countdown.
        /// </summary>
        async void Awake()
        {
            this.psodTitle.text = await LocalizationUtils.GetLocalizedOSString("OS_AdminPSOD_Title");
            this.psodErrorMessageBody.text = await LocalizationUtils.GetLocalizedOSString("OS_AdminPSOD_ErrorMessage");
            this.countdownDescription.text = await LocalizationUtils.GetLocalizedOSString("OS_AdminPSOD_countdownDescription");
        }

        void Start()
        {
            AudioController.Instance.ToggleGlitchParameter(0f);
            AudioController.Instance.ToggleWhiteNoiseAmbience(false);
            StartCoroutine(CountdownCoroutine());
        }

        IEnumerator CountdownCoroutine()
        {
            float duration = countdownDuration;

            // The countdown stops at 2, not 0. With countdownDuration 5 it shows (4), (3), (2) and
            // loads after about three seconds. A value of 2 or less loads at once.
            while (duration > 2f)
            {
                yield return new WaitForSeconds(1);
                // Every tick silences all audio, so any sound started during the countdown is cut
                // within a second.
                AudioController.Instance.StopAllSound(DEUser.NotSet);
                duration--;
                countdownText.text = $"({duration})";
            }

            // The glitch sound and distortion are started in the same frame as the scene load.
            AudioController.PlayOneShot(FMODEvents.Instance.shortGlitchSound, 0.1f);
            PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(0.2f);
            DESceneUtils.LoadScene(DEScene.EyeBSOD);
        }
    }
}
