/*
 * Plays a fixed, timed boot-up intro and then loads the configured scene. Start hides the cursor,
 * caches the two logo Images and the memory readout text, and starts IntroSequence. IntroSequence
 * switches the flash, logos and labels on one after another with fixed waits, steps the readout
 * through its strings, and ends with DESceneUtils.LoadScene. The logo fades run as separate
 * coroutines next to it: they share steps and totalDuration, and they change alpha only through
 * SetAlpha.
 */
using System.Collections;
using Audio;
using DEInput;
using OS;
using Progress;
using Settings;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Login
{
    /// <summary>
    /// Manages the intro sequence for welteDor title cards and boot-up animations.
    /// Handles the sequential display of boot-up labels, a memory test readout
    /// and stepped fade effects on the logos.
    /// </summary>
    public class TitleCardsAndBootUpController : MonoBehaviour
    {
        [SerializeField]
        private DEScene sceneToTransitionTo;

        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Number of alpha increments in both fades. With 4, a fade-in shows 0, 0.25, 0.5, 0.75 and
        /// 1.
        /// </summary>
        [SerializeField]
        private int steps;

        /// <summary>
        /// Seconds a whole fade-in or fade-out lasts; each fade splits it evenly over its waits.
        /// </summary>
        [SerializeField]
        private float totalDuration;

        [SerializeField]
        private GameObject whiteScreen;

        [SerializeField]
        private GameObject welteDorLogo;

        [SerializeField]
        private GameObject zenvetorLogo;

        [SerializeField]
        private GameObject garnoviaLogo;

        [SerializeField]
        private GameObject screen1Label1;

        [SerializeField]
        private GameObject screen1Label2;

        [SerializeField]
        private GameObject screen1Label3;

        [SerializeField]
        private GameObject screen1Label4;

        [SerializeField]
        private GameObject screen1Label5;

        [SerializeField]
        private GameObject screen1Label6;

        [SerializeField]
        private GameObject screen2Label1;

        [SerializeField]
        private GameObject screen2Label2;

        [SerializeField]
        private GameObject screen2Label3;

        [SerializeField]
        private GameObject screen2Label4;

        [SerializeField]
        private GameObject screen2Label5;

        [SerializeField]
        private GameObject screen2Label6;

        [SerializeField]
        private GameObject screen2Label7;

        [SerializeField]
        private GameObject screen2Label8;

        /// <summary>
        /// Shown in order, one every 0.2 seconds, so the 11 entries take 2.2 seconds. The last
        /// entry stays on screen.
        /// </summary>
        private readonly string[] memoryStrings =
        {
            "Memory Testing : 104857K",
            "Memory Testing : 209714K",
            "Memory Testing : 314751K",
            "Memory Testing : 419428K",
            "Memory Testing : 524288K",
            "Memory Testing : 629145K",
            "Memory Testing : 734002K",
            "Memory Testing : 838859K",
            "Memory Testing : 943716K",
            "Memory Testing : 1048576K",
            "Memory Testing : 1048576K OK"
        };

        private TMPro.TMP_Text memoryText;
        private Image zenvetorLogoImage;
        private Image welteDorLogoImage;

        void Awake()
        {
        }

        void Start()
        {
            Cursor.visible = false;

            // Cached before the sequence starts because the fades and the readout write to these
            // components many times. GetComponent finds them even while the logo and label objects
            // are still inactive.
            welteDorLogoImage = welteDorLogo.GetComponent<Image>();
            zenvetorLogoImage = zenvetorLogo.GetComponent<Image>();
            // The readout text lives on the fourth label of the first screen.
            memoryText = screen1Label4.GetComponent<TMPro.TMP_Text>();

            StartCoroutine(IntroSequence());
        }

        IEnumerator IntroSequence()
        {
            yield return new WaitForSeconds(0.6f);

            whiteScreen.SetActive(true);

            yield return new WaitForSeconds(0.05f);

            whiteScreen.SetActive(false);

            yield return new WaitForSeconds(0.1f);

            garnoviaLogo.SetActive(true);

            screen1Label1.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            screen1Label2.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            // StartCoroutine runs FadeInSteps at once up to its first wait, so alpha is already 0
            // before this frame draws. The logo never shows at full opacity first.
            welteDorLogo.SetActive(true);
            StartCoroutine(FadeInSteps(welteDorLogoImage));

            screen1Label3.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            screen1Label4.SetActive(true);

            // The label is activated just before the readout starts writing into it.
            foreach (string memoryString in memoryStrings)
            {
                memoryText.text = memoryString;

                yield return new WaitForSeconds(0.2f);
            }

            yield return new WaitForSeconds(0.2f);

            // The welteDor fade-out and the zenvetor fade-in run at the same time. The sequence
            // waits for neither of them and moves on to the next labels.
            StartCoroutine(FadeOutSteps(welteDorLogoImage));
            zenvetorLogo.SetActive(true);
            StartCoroutine(FadeInSteps(zenvetorLogoImage));

            screen1Label5.SetActive(true);

            yield return new WaitForSeconds(1f);

            screen1Label6.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            // Only label 6 of the first screen is hidden as the second screen's labels begin; the
            // others stay active.
            screen1Label6.SetActive(false);
            screen2Label1.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            screen2Label2.SetActive(true);

            yield return new WaitForSeconds(1f);

            screen2Label3.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            screen2Label4.SetActive(true);

            yield return new WaitForSeconds(1f);

            screen2Label5.SetActive(true);

            yield return new WaitForSeconds(0.4f);

            screen2Label6.SetActive(true);

            yield return new WaitForSeconds(1f);

            screen2Label7.SetActive(true);

            yield return new WaitForSeconds(0.3f);

            screen2Label8.SetActive(true);

            // These three closing waits add up to 1.1 seconds before the scene change.
            yield return new WaitForSeconds(0.4f);

            yield return new WaitForSeconds(0.3f);

            yield return new WaitForSeconds(0.4f);

            DESceneUtils.LoadScene(sceneToTransitionTo);
        }

        IEnumerator FadeInSteps(Image logo)
        {
            // The fade-in waits steps + 1 times: once at alpha 0 and once after each step.
            // Dividing by steps + 1 makes the whole fade last totalDuration; for example, steps 4
            // and totalDuration 1 give 0.2 seconds per wait.
            float stepDuration = totalDuration / (steps + 1);
            float alphaStep = 1f / steps;

            this.SetAlpha(logo, 0f);

            yield return new WaitForSeconds(stepDuration);

            for (int i = 1; i <= steps; ++i)
            {
                this.SetAlpha(logo, i * alphaStep);

                yield return new WaitForSeconds(stepDuration);
            }

            // Float rounding can leave steps * alphaStep just under 1, so 1 is set exactly here.
            // With steps 0 the loop is skipped and the logo jumps from 0 to 1 after one wait.
            this.SetAlpha(logo, 1f);
        }

        IEnumerator FadeOutSteps(Image logo)
        {
            // The fade-out waits exactly steps times, so dividing by steps fills totalDuration.
            // For example, steps 4 and totalDuration 1 give 0.25 seconds per wait and alphas 0.75,
            // 0.5, 0.25, 0.
            float stepDuration = totalDuration / steps;
            float alphaStep = 1f / steps;

            // Starting at steps - 1 makes the first write one step below full. The last pass
            // writes 0, and the SetAlpha after the loop repeats it.
            for (int i = steps - 1; i >= 0; --i)
            {
                this.SetAlpha(logo, i * alphaStep);

                yield return new WaitForSeconds(stepDuration);
            }

            this.SetAlpha(logo, 0f);
        }

        protected virtual void SetAlpha(Image image, float alpha)
        {
            // Color is a struct, so a copy is edited and assigned back; writing to image.color.a
            // directly would not compile. Clamp01 keeps values from any caller within 0 to 1.
            Color c = image.color;
            c.a = Mathf.Clamp01(alpha);
            image.color = c;
        }
    }
}
