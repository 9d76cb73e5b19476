/*
 * Shows either the romanized logo objects or the Chinese logo, based on the stored language
 * setting. In the romanized case it also bobs a list of UI letters up and down in a staggered sine
 * wave. Start picks the logo, and only when the language is not Chinese does it call
 * ResetAnimation, which derives the wave center and amplitude from the Y bounds and parks each
 * letter at the lowest position. Update then advances a simulated clock in fixed steps of
 * 1/simulatedFPS, so the letters move in choppy, low-frame-rate jumps, and each step repositions
 * every letter.
 */
using System.Collections.Generic;
using UnityEngine;
using Settings;

namespace StartBIOS
{
    public class ExplorerWaveAnimator : MonoBehaviour
    {
        [SerializeField] List<GameObject> romanizedLogoGOs;
        [SerializeField] GameObject cnLogoGO;

        public List<RectTransform> letters;
        public float duration = 1.0f;
        public float staggerDelay = 0.15f;

        /// <summary>
        /// Sets the rate of the stepped animation; Update does nothing while this is zero or
        /// negative.
        /// </summary>
        public float simulatedFPS = 10f;

        /// <summary>
        /// These are bounds in anchored units; with -120 and -164 the wave centers on -142 and has
        /// an amplitude of 22.
        /// </summary>
        public float highestY = -120f;
        public float lowestY = -164f;

        /// <summary>
        /// Holds real time not yet spent on a simulated frame, while simulatedTime is the sum of
        /// all frames spent so far.
        /// </summary>
        private float frameTimer;
        private float simulatedTime;
        private float amplitude;
        private float centerY;
        private bool isRunning = false;

        void Start()
        {
            // If char language is selected, hide romanized logo and disable animation
            bool isChineseCharLanguage = false;
            StringDESetting selectedLanguageSetting = DESettingsProvider.GetSettingFromKey<string>(DESettingKey.SelectedLanguage) as StringDESetting;
            if (selectedLanguageSetting != null) {
                string selectedLanguage = selectedLanguageSetting.GetValue();
                    // Only the exact codes "zh-CN" and "zh-TW" count, so any other value or a
                    // missing setting keeps the romanized logo.
                    isChineseCharLanguage = selectedLanguage == "zh-CN" || selectedLanguage == "zh-TW";
            }

            if (isChineseCharLanguage) {

                foreach (var logoGO in romanizedLogoGOs) {
                    logoGO.SetActive(false);
                }

                if (cnLogoGO) cnLogoGO.SetActive(true);

                // Returning before ResetAnimation with isRunning false keeps Update idle while the
                // Chinese logo is shown.
                isRunning = false;
                return;

            }
            else {

                foreach (var logoGO in romanizedLogoGOs) {
                    logoGO.SetActive(true);
                }

                if (cnLogoGO) cnLogoGO.SetActive(false);

            }

            ResetAnimation();
        }

        public void ResetAnimation()
        {
            // With no letters, isRunning stays false and the animation never starts.
            if (letters == null || letters.Count == 0) return;

            frameTimer = 0f;
            simulatedTime = 0f;
            isRunning = true;

            // Recompute amplitude and offset from current bounds
            amplitude = (highestY - lowestY) / 2f;
            centerY = (highestY + lowestY) / 2f;

            // Reset positions to starting point
            foreach (RectTransform letter in letters)
            {
                if (letter != null)
                {
                    Vector2 pos = letter.anchoredPosition;
                    pos.y = lowestY;  // Set to lowest initially
                    letter.anchoredPosition = pos;
                }
            }
        }

        void Update()
        {
            if (!isRunning || simulatedFPS <= 0f) return;

            float frameDuration = 1f / simulatedFPS;
            frameTimer += Time.deltaTime;

            // One long frame can run several steps; at 10 fps a 0.25 s hitch runs two steps and
            // carries 0.05 s over to the next Update.
            while (frameTimer >= frameDuration)
            {
                frameTimer -= frameDuration;
                simulatedTime += frameDuration;
                AnimateLettersAtSimulatedRate(simulatedTime);
            }
        }

        void AnimateLettersAtSimulatedRate(float t)
        {
            for (int i = 0; i < letters.Count; i++)
            {
                RectTransform letter = letters[i];
                if (letter)
                {
                    // Letter i lags letter 0 by i*staggerDelay; with a 0.15 s delay and a 1 s
                    // duration, letter 2 trails by 0.3 of a cycle.
                    float delay = i * staggerDelay;
                    // The duration value is the period of one full up-and-down cycle.
                    float wave = Mathf.Sin((t - delay) * Mathf.PI * 2f / duration);
                    float newY = centerY + wave * amplitude;

                    Vector2 pos = letter.anchoredPosition;
                    pos.y = newY;
                    letter.anchoredPosition = pos;
                }
            }
        }
    }
}
