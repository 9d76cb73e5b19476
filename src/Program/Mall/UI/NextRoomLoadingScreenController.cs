/*
 * Runs a loading screen. StartLoading resets the labels, hides the progress bars and shows a
 * random localized tip. It then starts a coroutine that either waits one frame or plays a
 * randomized progress animation. When the coroutine ends, it invokes the caller's callback and
 * completes a completion source, which WaitForLoadingScreenToFinish lets other code await. Each
 * StartLoading call replaces that source, so awaiters follow the most recent load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Program.Mall.UI
{
    public class NextRoomLoadingScreenController : MonoBehaviour
    {
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private TMP_Text tipLabel;

        [SerializeField]
        private TMP_Text loadingLabel;

        [SerializeField]
        private TMP_Text destinationLabel;

        [SerializeField]
        private float animationSpeed = 0.1f;

        [Header("Loading Bar")]
        [SerializeField] private List<Image> progressBars;
        [SerializeField] private Color progressBarColor;
        [SerializeField] private Color progressBarInitialColor;

        [SerializeField]
        private List<string> tips;

        [SerializeField]
        private float timeBetweenSuggestion = 1f;

        private List<string> usedTips = new();

        /// <summary>
        /// Created anew on each StartLoading call. It stays null before the first call, and in that
        /// case WaitForLoadingScreenToFinish returns immediately.
        /// </summary>
        private UniTaskCompletionSource loadingCompletionSource;

        /// <summary>
        /// The coroutine starts only after the tip lookup completes, so the completion source
        /// exists early but resolves only after the tip is shown and the animation has ended.
        /// </summary>
        public async void StartLoading(Action onComplete = null)
        {
            loadingCompletionSource = new UniTaskCompletionSource();
            destinationLabel.text = "";
            loadingLabel.text = "0%";
            foreach (var bar in progressBars)
            {
                bar.enabled = false;
            }

            // The integer overload of Random.Range excludes its upper bound, so the index falls in
            // 0 to Count-1.
            var randomIndex = UnityEngine.Random.Range(0, tips.Count);
            var tip = tips[randomIndex];
            tipLabel.text = await Utils.LocalizationUtils.GetLocalizedNextRoomsString(tip);
            StartCoroutine(LoadingAnimation(onComplete));
        }

        public void UpdateDestionationLabel(string destination)
        {
            destinationLabel.text = destination;
        }

        private IEnumerator LoadingAnimation(Action onComplete)
        {
            // When the save repository overrides the loading screen, the progress animation is
            // skipped and a single end-of-frame wait precedes completion.
            if (Progress.SaveData.NextRoomsPersistenceRepository.Instance.OverrideLoadingScreen())
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return ProgressBarAnimation();
            }

            // The callback runs before the completion source resolves, so awaiters resume only
            // after it.
            onComplete?.Invoke();
            loadingCompletionSource?.TrySetResult();
        }
        
        public async UniTask WaitForLoadingScreenToFinish()
        {
            if (loadingCompletionSource == null) return;
            await loadingCompletionSource.Task;
        }

        private IEnumerator ProgressBarAnimation()
        {
            var targetProgress = 0f;
            // Each step adds a random 1 to 3 points, capped at 100, so a run takes roughly 34 to
            // 100 steps. Each step waits between 40% and 100% of animationSpeed.
            while (targetProgress < 100f)
            {
                var randomNumber = UnityEngine.Random.Range(1f, 3f);

                targetProgress = Mathf.Min(targetProgress + randomNumber, 100f);
                var progressPercentage = Mathf.FloorToInt(targetProgress);

                loadingLabel.text = $"{progressPercentage}%";
                var localSpeed = animationSpeed * UnityEngine.Random.Range(0.4f, 1f);
                
                yield return new WaitForSeconds(localSpeed);
                
                // The bar count rounds up: with 10 bars and progress 23.5, the value 2.35 lights 3
                // bars. This loop only turns bars on, so the reset in StartLoading is what clears
                // them.
                var barsAmountToFill = Mathf.CeilToInt((float)(targetProgress / 100d * progressBars.Count));
                barsAmountToFill = Mathf.Clamp(barsAmountToFill, 0, progressBars.Count);
                
                for (var index = 0; index < barsAmountToFill; index++)
                {
                    progressBars[index].color = progressBarColor;
                    progressBars[index].enabled = true;
                }
            }
            
            // The final label is set explicitly and held for one animationSpeed interval before
            // the coroutine returns.
            loadingLabel.text = "100%";
            yield return new WaitForSeconds(animationSpeed);
        }
    }
}
