/*
 * Covers its parent with a translucent image when it starts and fades it out on request. Start
 * stretches the RectTransform to fill the parent and fades the image in. EndEclipse fades it to
 * transparent and then destroys the object. Both steps do nothing unless an image is assigned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace OS{
    public class AboutEclipseController : MonoBehaviour{
        [SerializeField] private Image image;
        [SerializeField] private float duration = 1f;

        private void Start(){
            if (image){
                StretchToParentSize(gameObject);
                // The alpha goes from 0 to 70 on a 0–255 scale, about 0.27 after normalising.
                StartCoroutine(FadeImageAlpha(0f, 70f, duration));
            }
        }

        public void EndEclipse(){
            if (image){
                StartCoroutine(FadeOutAndDestroy());
            }
        }

        private void StretchToParentSize(GameObject imageObject){
            RectTransform rectTransform = imageObject.GetComponent<RectTransform>();

            if (rectTransform){
                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.offsetMin = Vector2.zero;
                rectTransform.offsetMax = Vector2.zero;
            }
            else{
                Debug.LogWarning("RectTransform component not found on the GameObject.");
            }
        }

        /// <summary>
        /// The alphas are divided by 255 first. With a duration of 1 and a fade from 0 to 70, the
        /// alpha is about 0.137 after 0.5 s. Lerp clamps any overshoot. The final assignment sets
        /// the exact end value, even when the duration is 0 or less and the loop never runs.
        /// </summary>
        private IEnumerator FadeImageAlpha(float startAlpha, float endAlpha, float duration){
            float elapsedTime = 0f;

            Color color = image.color;
            float startAlphaNormalized = startAlpha / 255f;
            float endAlphaNormalized = endAlpha / 255f;

            while (elapsedTime < duration){
                elapsedTime += Time.deltaTime;
                float alpha = Mathf.Lerp(startAlphaNormalized, endAlphaNormalized, elapsedTime / duration);
                color.a = alpha;
                image.color = color;

                yield return null;
            }

            color.a = endAlphaNormalized;
            image.color = color;
        }

        private IEnumerator FadeOutAndDestroy(){
            yield return FadeImageAlpha(0x88, 0f, duration);
            // Destroy runs only after the nested fade coroutine has finished.
            Destroy(gameObject);
        }
    }
}
