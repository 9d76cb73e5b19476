/*
 * Steps a CanvasGroup's alpha in equal increments over totalDuration. On Start the alpha is set to
 * 0, and the fade in runs automatically unless manualFadeInTrigger is set. Each wait is tied to
 * the object's destruction token; cancellation ends the fade silently and can leave the alpha at
 * an intermediate value.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace StartBIOS
{
    public class TitleScreenFadeController : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private int steps;
        [SerializeField] private float totalDuration;
        [SerializeField] private bool manualFadeInTrigger;
        private Coroutine fadeCoroutine;

        private async void Start()
        {
            canvasGroup.alpha = 0;
            
            if (!manualFadeInTrigger) 
                await FadeIn();
        }

        public async UniTask FadeIn()
        {
            if (fadeCoroutine != null)
                StopCoroutine(fadeCoroutine);

            var ct = this.GetCancellationTokenOnDestroy();
            // FadeIn waits once before its first step, so the duration is split into steps + 1
            // waits. With 4 steps over 1 s, after 0.2 s the alpha goes to 0.25, 0.5, 0.75 and 1,
            // with a 0.2 s wait after each.
            var stepDuration = totalDuration / (steps + 1);
            var alphaStep = 1f / steps;

            canvasGroup.alpha = 0;

            if (await UniTask.Delay(TimeSpan.FromSeconds(stepDuration), cancellationToken: ct)
                    .SuppressCancellationThrow())
                return;

            for (var i = 1; i <= steps; i++)
            {
                canvasGroup.alpha = i * alphaStep;

                if (await UniTask.Delay(TimeSpan.FromSeconds(stepDuration), cancellationToken: ct)
                        .SuppressCancellationThrow())
                    return;
            }

            canvasGroup.alpha = 1;
        }

        public async UniTask FadeOut()
        {
            if (fadeCoroutine != null)
                StopCoroutine(fadeCoroutine);

            var ct = this.GetCancellationTokenOnDestroy();
            // FadeOut splits the duration into steps waits and starts one step below full. With 4
            // steps over 1 s, the alpha goes to 0.75, 0.5, 0.25 and 0, with a 0.25 s wait after
            // each.
            var stepDuration = totalDuration / steps;
            var alphaStep = 1f / steps;

            for (var i = steps - 1; i >= 0; i--)
            {
                canvasGroup.alpha = i * alphaStep;

                if (await UniTask.Delay(TimeSpan.FromSeconds(stepDuration), cancellationToken: ct)
                        .SuppressCancellationThrow())
                    return;
            }

            canvasGroup.alpha = 0;
        }
    }
}
