/*
 * Plays the boot title cards after the scene bootstrap signals completion. Setup subscribes to
 * clicks, starts boot music, reads the first-time-startup setting and runs three cards in a fixed
 * order. Each card fades the shared canvas group in with discrete alpha steps, holds for up to 2.2
 * seconds and fades out. A click during the hold ends the hold early through the skipped flag,
 * which each card clears afterward. After the last card, the first-time setting chooses between
 * the language picker and the title screen.
 */
using System.Collections;
using Audio;
using DEInput;
using OS;
using Progress;
using Settings;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Login
{
    /// <summary>
    /// Manages title card sequence and boot-up animations.
    /// Displays publisher and engine title cards with fade effects,
    /// handles user input to skip sequences, and transitions to appropriate
    /// scene (language picker for first-time users or title screen).
    /// </summary>
    public class TitleCardsController : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private int steps; // Number of intermediate steps

        [SerializeField]
        private float totalDuration; // Total time for fade-in to complete

        [SerializeField]
        private GameObject whiteScreen;

        [SerializeField]
        private GameObject welteDorTitleCard;

        [SerializeField]
        private GameObject publisherTitleCard;

        [SerializeField]
        private GameObject engineTitleCard;

        /// <summary>
        /// Length of the time-based fade in FadeOutSmooth.
        /// </summary>
        [SerializeField]
        private float skipFadeOutDuration = 0.3f; // Quick fade when skipping

        private PlayerControls controls;
        /// <summary>
        /// Null when the setting is missing or not a BoolDESetting. TransitionToNextScene then goes
        /// straight to the title screen.
        /// </summary>
        private BoolDESetting firstTimePlayingDeSetting;
        /// <summary>
        /// True only during a card's hold, so OnClick ignores clicks during fades and pauses.
        /// </summary>
        private bool canSkip;
        private bool skipped;

        // --- Monobehaviours

        void Awake()
        {
            // All setup waits for this event. controls is assigned only once the event fires.
            SceneBootstrapper.OnBootstrapComplete += this.OnBootstrapComplete;
        }

        private void OnBootstrapComplete()
        {
            controls = InputController.Instance.PlayerControls;
            controls.Gameplay.Click.performed += this.OnClick;

            AudioController.Instance.PlayBGM(DETrackId.ComputerBootup);
            firstTimePlayingDeSetting =
                DESettingsProvider.GetSettingFromKey<bool>(
                    DESettingKey.FirstTimeStartup,
                    DEUser.NotSet
                ) as BoolDESetting;

            // Hidden until the first fade-in raises it.
            canvasGroup.alpha = 0f;

            StartCoroutine(TitleCardsSequence());
        }

        private void OnDestroy()
        {
            controls.Gameplay.Click.performed -= this.OnClick;
            OS.SceneBootstrapper.OnBootstrapComplete -= this.OnBootstrapComplete;
        }

        // --- Event subscription

        void OnClick(InputAction.CallbackContext context)
        {
            if (!canSkip)
            {
                return;
            }

            // WaitOrSkip polls this flag every frame and ends the hold when it is set.
            skipped = true;
            canSkip = false;
        }

        // --- Coroutines

        IEnumerator ShowPublishersTitleCard()
        {
            publisherTitleCard.SetActive(true);

            yield return FadeInSteps();

            canSkip = true;
            yield return WaitOrSkip(2.2f);
            canSkip = false;

            yield return FadeOutSteps();

            publisherTitleCard.SetActive(false);
            // Reset here so this click does not cut short the next card's hold.
            skipped = false;

            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator ShowEnginesTitleCard()
        {
            engineTitleCard.SetActive(true);

            yield return FadeInSteps();

            canSkip = true;
            yield return WaitOrSkip(2.2f);
            canSkip = false;

            yield return FadeOutSteps();

            engineTitleCard.SetActive(false);
            skipped = false;

            yield return new WaitForSeconds(0.5f);
        }

        IEnumerator ShowWelteDorTitleCard()
        {
            // Timing before the card: 0.6 s of nothing, a 0.05 s white flash, then a 0.5 s gap.
            yield return new WaitForSeconds(0.6f);

            whiteScreen.SetActive(true);

            yield return new WaitForSeconds(0.05f);
            whiteScreen.SetActive(false);

            yield return new WaitForSeconds(0.5f);

            welteDorTitleCard.SetActive(true);

            yield return FadeInSteps();

            canSkip = true;
            yield return WaitOrSkip(2.2f);
            canSkip = false;

            yield return FadeOutSteps();

            welteDorTitleCard.SetActive(false);

            skipped = false;

            yield return new WaitForSeconds(0.5f);
        }

        void TransitionToNextScene()
        {
            if (
                firstTimePlayingDeSetting != null
                && firstTimePlayingDeSetting.GetValue() == true
            )
            {
                DESceneUtils.LoadScene(DEScene.LanguagePicker);

                // Cleared after the scene load is requested, so later launches go to the title
                // screen.
                firstTimePlayingDeSetting.SetNewValue(false);

                return;
            }

            DESceneUtils.LoadScene(DEScene.TitleScreen);
        }

        IEnumerator TitleCardsSequence()
        {
            yield return ShowWelteDorTitleCard();
            yield return ShowPublishersTitleCard();
            yield return ShowEnginesTitleCard();

            TransitionToNextScene();
        }

        IEnumerator WaitOrSkip(float duration)
        {
            // Counts scaled frame time, so the hold stretches or shrinks with Time.timeScale.
            float elapsed = 0f;
            while (elapsed < duration && !skipped)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        IEnumerator FadeInSteps()
        {
            // Example: steps 4, totalDuration 1 gives 0.2 s waits. Alpha goes 0, 0.25, 0.5, 0.75,
            // 1, with a wait after each, for 1 s total. With steps 0 the loop is skipped and alpha
            // jumps to 1 after one wait.
            float stepDuration = totalDuration / (steps + 1);
            float alphaStep = 1f / steps;

            canvasGroup.alpha = 0f;

            yield return new WaitForSeconds(stepDuration);

            for (int i = 1; i <= steps; ++i)
            {
                canvasGroup.alpha = i * alphaStep;
                yield return new WaitForSeconds(stepDuration);
            }

            // Forces exactly 1 so float rounding in i*alphaStep cannot leave the card slightly
            // transparent.
            canvasGroup.alpha = 1f;
        }

        IEnumerator FadeOutSteps()
        {
            // Example: steps 4, totalDuration 1 gives 0.25 s waits while alpha goes 0.75, 0.5,
            // 0.25, 0, for 1 s total. With steps 0 the loop is skipped and alpha becomes 0 at
            // once.
            float stepDuration = totalDuration / steps;
            float alphaStep = 1f / steps;

            for (int i = steps - 1; i >= 0; --i)
            {
                canvasGroup.alpha = i * alphaStep;
                yield return new WaitForSeconds(stepDuration);
            }

            canvasGroup.alpha = 0f;
        }

        IEnumerator FadeOutSmooth()
        {
            // Fades linearly from whatever alpha is current. Example: from 1 over 0.3 s, alpha is
            // 0.5 at 0.15 s. Mathf.Lerp clamps the last frame's overshoot.
            float startAlpha = canvasGroup.alpha;
            float elapsed = 0f;

            while (elapsed < skipFadeOutDuration)
            {
                elapsed += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(
                    startAlpha,
                    0f,
                    elapsed / skipFadeOutDuration
                );

                yield return null;
            }

            canvasGroup.alpha = 0f;
        }
    }
}
