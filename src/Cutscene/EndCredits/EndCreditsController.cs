/*
 * Builds the end-credits list from a CreditsSO at scene start, scrolls it upward, then shows final
 * content and a blinking prompt before loading returnScene. Start hides the content, reads the
 * beaten-game setting and fires InitializeAndRun. That method plays the music, instantiates every
 * entry, forces a layout pass and starts the RunCreditsSequence coroutine. The input callback and
 * that loop share three flags: a one-frame speed boost, whether skipping is offered, and whether a
 * skip was asked for. A skip fades out and loads the scene. Reaching the end instead adds the
 * final content, waits for a key and records that the game was beaten before loading.
 */
using Cysharp.Threading.Tasks;
using FMODUnity;
using Settings;
using System.Collections;
using Progress;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Utils;

namespace Cutscene.EndCredits
{
    public class EndCreditsController : MonoBehaviour
    {
        /// <summary>
        /// Supplies the entries plus InitialDelay, EndDelay, BaseScrollSpeed and
        /// FastForwardMultiplier. The build step only logs when it is missing, but
        /// RunCreditsSequence reads it without a check, so it must be assigned.
        /// </summary>
        [Header("Data")]
        [SerializeField] private SODefinitions.CreditsSO creditsConfig;

        /// <summary>
        /// contentRoot is scrolled by changing anchoredPosition.y; its height after the forced
        /// layout pass sets how far it travels.
        /// </summary>
        [Header("UI Roots")]
        [Tooltip("The RectTransform that scrolls upward (child of the scroll viewport).")]
        [SerializeField] private RectTransform contentRoot;
        /// <summary>
        /// Its height is added to the content height in GetEndY, so the last entry leaves the view
        /// before the scroll stops.
        /// </summary>
        [Tooltip("Viewport RectTransform used to determine when all content has passed.")]
        [SerializeField] private RectTransform viewport;
        [SerializeField] private GameObject finalContent;
        [SerializeField] private CanvasGroup creditsCanvasGroup;
        [SerializeField] private GameObject escapeLabel;
        [SerializeField] private GameObject fastScrollLabel;

        [Header("Ending")]
        [Tooltip("Scene loaded when the player presses Escape after the final image has settled in the center of the viewport.")]
        [SerializeField] private OS.DEScene returnScene = OS.DEScene.TitleScreen;
        [Tooltip("Seconds over which the final content fades in.")]
        [SerializeField] private float finalContentFadeDuration = 1.5f;
        [Tooltip("Number of discrete alpha steps used when fading in the final content (mirrors FadeInSteps logic).")]
        [SerializeField] private int finalContentFadeSteps = 5;
        [Tooltip("Seconds after the final content appears before the escape prompt is shown.")]
        [SerializeField] private float escapeLabelDelay = 5f;
        [Tooltip("Seconds the escape prompt stays visible (or hidden) during each blink toggle.")]
        [SerializeField] private float escapeLabelBlinkDuration = 0.6f;
        [Tooltip("Seconds over which the credits UI fades out before returning to the title screen.")]
        [SerializeField] private float creditsFadeOutDuration = 0.5f;
        [Tooltip("Seconds to wait before showing the skip prompt to returning players who have already beaten the game. Delaying the reveal avoids the prompt flashing during the layout warm-up.")]
        [SerializeField] private float skipPromptDelay = 3f;


        [Header("Entry Prefabs")]
        [SerializeField] private TMP_Text sectionPrefab;
        [SerializeField] private TMP_Text titlePrefab;
        [SerializeField] private CreditsSubtitleView subtitlePrefab;
        [SerializeField] private CreditsRegionView regionPrefab;
        [SerializeField] private CreditsRegionSingleColumnView regionSingleColumnPrefab;
        [SerializeField] private Image imagePrefab;
        [SerializeField] private RectTransform spacerPrefab;

        [Header("Input Actions")]
        [Tooltip("Action that multiplies scroll speed while held.")]
        [SerializeField] private InputActionReference fastForwardAction;
        [Tooltip("Action that skips directly to the end of the credits.")]
        [SerializeField] private InputActionReference skipAction;

        private float totalContentHeight;
        /// <summary>
        /// One-frame speed boost, set by a skip press before skipping is offered; the scroll loop
        /// clears it after applying it once.
        /// </summary>
        private bool skipRequested;
        /// <summary>
        /// Set after skipPromptDelay for players who have already beaten the game; from then on a
        /// skip press ends the scroll instead of speeding it up.
        /// </summary>
        private bool creditsSkipAvailable;
        private bool creditsSkipRequested;
        /// <summary>
        /// Held so a new blink loop replaces the previous one and so OnDisable can stop it.
        /// </summary>
        private Coroutine escapeLabelBlinkCoroutine;

        /// <summary>
        /// Read in Start to decide whether skipping is offered, and set to true only at the end of
        /// a full viewing.
        /// </summary>
        private BoolDESetting hasBeatenGameSetting;

        private void Awake()
        {
            var lastActiveScene = DESceneUtils.LastActiveSceneName;
            Debug.Log("[LastVisitedScene]: " + lastActiveScene);
        }
        
        private void Start()
        {
            if (contentRoot)
            {
                // Hide content until layout has been warmed up (see BuildCreditsContent).
                contentRoot.gameObject.SetActive(false);
            }

            if (creditsCanvasGroup)
            {
                // Guarantee the credits view always starts visible.
                creditsCanvasGroup.alpha = 1f;
                creditsCanvasGroup.interactable = true;
                creditsCanvasGroup.blocksRaycasts = true;
            }

            // The lookup is cast with as, so a setting of another type gives null and the skip
            // prompt is never offered.
            hasBeatenGameSetting = DESettingsProvider.GetSettingFromKey<bool>(DESettingKey.HasBeatenGame, DEUser.NotSet) as BoolDESetting;
            if (finalContent)
            {
                finalContent.SetActive(false);
            }

            if (escapeLabel)
            {
                escapeLabel.SetActive(false);
            }

            if (fastScrollLabel)
            {
                fastScrollLabel.SetActive(true);
            }

            if (hasBeatenGameSetting != null && hasBeatenGameSetting.GetValue())
            {
                StartCoroutine(ShowSkipPromptAfterDelay());
            }

            // Fire-and-forget: Start returns at once while building and scrolling continue over
            // later frames.
            InitializeAndRun().Forget();
        }

        /// <summary>
        /// Unity calls OnEnable before Start, so input is live while content is still being built;
        /// an early skip press leaves skipRequested set until the first scroll frame uses it.
        /// </summary>
        private void OnEnable()
        {
            if (skipAction)
            {
                skipAction.action.Enable();
                // Each enable adds a handler and OnDisable removes it, so re-enabling the object
                // never stacks duplicate callbacks.
                skipAction.action.performed += OnSkipPerformed;
            }

            if (fastForwardAction)
            {
                fastForwardAction.action.Enable();
            }
        }

        private void OnDisable()
        {
            if (skipAction)
            {
                skipAction.action.performed -= OnSkipPerformed;
                skipAction.action.Disable();
            }

            if (fastForwardAction)
            {
                fastForwardAction.action.Disable();
            }

            if (escapeLabelBlinkCoroutine != null)
            {
                StopCoroutine(escapeLabelBlinkCoroutine);
                escapeLabelBlinkCoroutine = null;
            }
        }

        private async UniTaskVoid InitializeAndRun()
        {
            global::Audio.AudioController.Instance.PlayBGM(global::Audio.DETrackId.EndCredits);

            await UniTask.Yield();
            await BuildCreditsContent();
            await UniTask.Yield();

            // Forces layout so that rect.height includes every instantiated entry at the moment it
            // is read.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);
            totalContentHeight = contentRoot.rect.height;

            if (totalContentHeight <= 0f)
            {
                Debug.LogWarning("[EndCreditsController] totalContentHeight is 0 — check that CreditsSO has entries.", this);
            }

            // Begin below the viewport so the first entry scrolls into view.
            SetContentY(0f);
            contentRoot.gameObject.SetActive(true);

            StartCoroutine(RunCreditsSequence());
        }

        /// <summary>
        /// Entries are built strictly in list order, and each text is awaited before the next entry
        /// is instantiated, so the children of contentRoot keep the list's order. Entry types
        /// outside the switch create nothing.
        /// </summary>
        private async UniTask BuildCreditsContent()
        {
            if (!creditsConfig)
            {
                Debug.LogError("[EndCreditsController] No CreditsSO assigned.", this);
                return;
            }

            var entries = creditsConfig.Entries;
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                string resolvedText = await ResolveCreditsText(entry.Text, entry.IsTextLocKey);

                switch (entry.EntryType)
                {
                    case CreditsEntryType.Section:
                        InstantiateText(sectionPrefab, entry, resolvedText);
                        break;
                    case CreditsEntryType.Title:
                        InstantiateText(titlePrefab, entry, resolvedText);
                        break;
                    case CreditsEntryType.Subtitle:
                        // Subtitles resolve a second string, CreditText, using its own
                        // localization flag.
                        string resolvedCreditText = await ResolveCreditsText(entry.CreditText, entry.IsCreditTextLocKey);
                        InstantiateSubtitle(entry, resolvedText, resolvedCreditText);
                        break;
                    case CreditsEntryType.Region:
                        InstantiateRegion(entry, resolvedText);
                        break;
                    case CreditsEntryType.RegionSingleColumn:
                        InstantiateRegionSingleColumn(entry, resolvedText);
                        break;
                    case CreditsEntryType.Image:
                        InstantiateImage(entry);
                        break;
                    case CreditsEntryType.Spacer:
                        InstantiateSpacer(entry.CustomHeight);
                        break;
                }
            }
        }

        /// <summary>
        /// Plain text, null and empty values come back unchanged; only a non-empty localization key
        /// is looked up.
        /// </summary>
        private static async UniTask<string> ResolveCreditsText(string value, bool isLocKey)
        {
            if (!isLocKey || string.IsNullOrEmpty(value))
            {
                return value;
            }
            return await LocalizationUtils.GetLocalizedCreditsString(value);
        }

        private void InstantiateText(TMP_Text prefab, CreditsEntry entry, string resolvedText)
        {
            if (!prefab)
            {
                Debug.LogWarning($"[EndCreditsController] Text prefab is null — skipping entry '{resolvedText}'.", this);
                return;
            }

            var instance = Instantiate(prefab, contentRoot);
            instance.text = resolvedText;
            // A FontSize of 0 or below keeps the prefab's own size.
            if (entry.FontSize > 0f)
            {
                instance.fontSize = entry.FontSize;
            }

            var le = instance.GetComponent<LayoutElement>();
            if (le)
            {
                // A value of -1 leaves these LayoutElement settings unused, so the row height
                // follows the text's own preferred size.
                le.minHeight = -1f;
                le.preferredHeight = -1f;
            }
        }

        private void InstantiateSubtitle(CreditsEntry entry, string resolvedName, string resolvedCredit)
        {
            if (!subtitlePrefab)
            {
                Debug.LogWarning($"[EndCreditsController] Subtitle prefab is null — skipping entry '{resolvedName}'.", this);
                return;
            }

            var instance = Instantiate(subtitlePrefab, contentRoot);
            instance.SetContent(resolvedName, resolvedCredit, entry.FontSize,
                entry.TitleLocalizedFont, entry.ContentLocalizedFont);
        }

        private void InstantiateRegion(CreditsEntry entry, string resolvedHeader)
        {
            if (!regionPrefab)
            {
                Debug.LogWarning("[EndCreditsController] Region prefab is null — skipping region entry.", this);
                return;
            }
            var instance = Instantiate(regionPrefab, contentRoot);
            instance.SetContent(resolvedHeader, entry.Names, entry.FontSize, entry.NameColor,
                entry.TitleLocalizedFont, entry.ContentLocalizedFont);
        }

        private void InstantiateRegionSingleColumn(CreditsEntry entry, string resolvedHeader)
        {
            if (!regionSingleColumnPrefab)
            {
                Debug.LogWarning("[EndCreditsController] Single-column region prefab is null — skipping region entry.", this);
                return;
            }
            var instance = Instantiate(regionSingleColumnPrefab, contentRoot);
            instance.SetContent(resolvedHeader, entry.Names, entry.FontSize, entry.NameColor,
                entry.TitleLocalizedFont, entry.ContentLocalizedFont);
        }

        private Image InstantiateImage(CreditsEntry entry)
        {
            if (!imagePrefab)
            {
                Debug.LogWarning("[EndCreditsController] Image prefab is null — skipping image entry.", this);
                return null;
            }
            var instance = Instantiate(imagePrefab, contentRoot);
            instance.sprite = entry.Image;
            var le = instance.GetComponent<LayoutElement>();
            if (le)
            {
                // The layout element takes the sprite's pixel size; for example, a 512 by 256
                // sprite reserves 512 wide and 256 tall. entry.Image must not be null here.
                le.minHeight = entry.Image.rect.height;
                le.preferredHeight = entry.Image.rect.height;
                le.minWidth = entry.Image.rect.width;
                le.preferredWidth = entry.Image.rect.width;
            }

            return instance;
        }

        private void InstantiateSpacer(float height)
        {
            // A missing spacer prefab is skipped without a warning, unlike the other entry kinds.
            if (!spacerPrefab) return;
            var instance = Instantiate(spacerPrefab, contentRoot);
            var le = instance.GetComponent<LayoutElement>();
            if (le)
            {
                le.minHeight = height;
                le.preferredHeight = height;
            }
        }

        private IEnumerator RunCreditsSequence()
        {
            // InitialDelay holds the content at its start position before any movement.
            yield return new WaitForSeconds(creditsConfig.InitialDelay);

            // The loop runs until a skip ends it or the content has moved its own height plus the
            // viewport height. For example, 3000-unit content in a 1080 viewport stops at y 4080,
            // about 68 s at 60 units per second.
            while (!creditsSkipRequested && GetContentY() < GetEndY())
            {
                float speed = creditsConfig.BaseScrollSpeed;

                // Holding fast-forward multiplies the speed. A skip press before skipping is
                // offered multiplies it again for one frame only, so both together give the
                // multiplier squared, e.g. 4 × 4 = 16 for that frame.
                if (fastForwardAction && fastForwardAction.action.IsPressed())
                {
                    speed *= creditsConfig.FastForwardMultiplier;
                }

                if (skipRequested)
                {
                    speed *= creditsConfig.FastForwardMultiplier;
                    skipRequested = false;
                }

                // Scaling by deltaTime keeps the speed in units per second regardless of frame
                // rate.
                SetContentY(GetContentY() + speed * Time.deltaTime);
                yield return null;
            }

            // The skip exit fades and loads without writing the beaten-game setting.
            if (creditsSkipRequested)
            {
                yield return FadeOutCreditsView();
                yield return global::Audio.AudioController.Instance.FadeOutAndStopPlayingBGM(global::Audio.DETrackId.EndCredits).ToCoroutine();
                DESceneUtils.LoadScene(returnScene, LoadSceneMode.Single);
                yield break;
            }

            yield return new WaitForSeconds(creditsConfig.EndDelay);

            yield return ShowFinalContent();
            yield return WaitForContinue();

            yield return FadeOutCreditsView();
            yield return global::Audio.AudioController.Instance.FadeOutAndStopPlayingBGM(global::Audio.DETrackId.EndCredits).ToCoroutine();
            // Saved before the scene load, so the next visit offers the skip prompt.
            yield return hasBeatenGameSetting.SetNewValue(true).ToCoroutine();
            DESceneUtils.LoadScene(returnScene, LoadSceneMode.Single);
        }

        /// <summary>
        /// Interaction is switched off first, so the view ignores input during the fade, and a
        /// duration of 0 or less hides it at once. Lerp clamps its factor: with 0.5 s and 0.2 s
        /// frames, alpha goes from 1 to 0.6, 0.2, then 0 once elapsed reaches 0.6.
        /// </summary>
        private IEnumerator FadeOutCreditsView()
        {
            if (!creditsCanvasGroup)
            {
                yield break;
            }

            creditsCanvasGroup.interactable = false;
            creditsCanvasGroup.blocksRaycasts = false;

            if (creditsFadeOutDuration <= 0f)
            {
                creditsCanvasGroup.alpha = 0f;
                yield break;
            }

            float initialAlpha = creditsCanvasGroup.alpha;
            float elapsedTime = 0f;
            while (elapsedTime < creditsFadeOutDuration)
            {
                elapsedTime += Time.deltaTime;
                creditsCanvasGroup.alpha = Mathf.Lerp(initialAlpha, 0f, elapsedTime / creditsFadeOutDuration);
                yield return null;
            }

            creditsCanvasGroup.alpha = 0f;
        }

        private IEnumerator ShowFinalContent()
        {
            if (fastScrollLabel)
            {
                fastScrollLabel.SetActive(false);
            }

            float appearTime = Time.time;

            if (finalContent)
            {
                var canvasGroup = finalContent.GetComponent<CanvasGroup>();
                if (!canvasGroup)
                {
                    // A CanvasGroup is added when missing, so the alpha steps have something to
                    // drive.
                    canvasGroup = finalContent.AddComponent<CanvasGroup>();
                }

                canvasGroup.alpha = 0f;
                finalContent.SetActive(true);

                // The final content fades in over equal steps, with one extra wait at alpha 0
                // first. For example, 1.5 s and 5 steps give 0.25 s waits at alpha 0, 0.2, 0.4,
                // 0.6, 0.8 and 1.0, six waits totalling 1.5 s.
                int stepCount = Mathf.Max(1, finalContentFadeSteps);
                float stepDuration = finalContentFadeDuration / (stepCount + 1);
                float alphaStep = 1f / stepCount;

                yield return new WaitForSeconds(stepDuration);
                for (int i = 1; i <= stepCount; i++)
                {
                    canvasGroup.alpha = Mathf.Clamp01(i * alphaStep);
                    yield return new WaitForSeconds(stepDuration);
                }

                canvasGroup.alpha = 1f;
            }

            // escapeLabelDelay counts from when the final content appeared, fade included. A 5 s
            // delay after a 1.5 s fade waits 3.5 s more, and a fade longer than the delay waits
            // none.
            float timeToWait = escapeLabelDelay - (Time.time - appearTime);
            if (timeToWait > 0f)
            {
                yield return new WaitForSeconds(timeToWait);
            }

            if (escapeLabel)
            {
                escapeLabel.SetActive(true);
            }

            StartEscapeLabelBlink();
        }

        /// <summary>
        /// Reveals the skip prompt after a short delay. Used when a returning
        /// player has already beaten the game.
        /// </summary>
        private IEnumerator ShowSkipPromptAfterDelay()
        {
            yield return new WaitForSeconds(skipPromptDelay);

            if (escapeLabel)
            {
                escapeLabel.SetActive(true);
            }
            // From here on, OnSkipPerformed ends the scroll instead of boosting it.
            creditsSkipAvailable = true;

            StartEscapeLabelBlink();
        }
        private void StartEscapeLabelBlink()
        {
            if (!escapeLabel)
            {
                return;
            }

            // Both the skip prompt and the final content start blinking, so the old loop is
            // stopped to keep a single one toggling the label.
            if (escapeLabelBlinkCoroutine != null)
            {
                StopCoroutine(escapeLabelBlinkCoroutine);
            }

            escapeLabelBlinkCoroutine = StartCoroutine(BlinkLoop());
        }

        private IEnumerator BlinkLoop()
        {
            // One WaitForSeconds is reused for every toggle; each state lasts
            // escapeLabelBlinkDuration, so 0.6 gives a 1.2 s on-off cycle.
            var wait = new WaitForSeconds(escapeLabelBlinkDuration);
            while (true)
            {
                escapeLabel.SetActive(!escapeLabel.activeSelf);
                yield return wait;
            }
        }

        /// <summary>
        /// Polled once per frame: either the skip action or the keyboard Escape key continues, and
        /// Escape works even when no skip action is assigned. The skip callback may also fire here,
        /// but its flags are no longer read once the scroll loop has ended.
        /// </summary>
        private IEnumerator WaitForContinue()
        {
            while (true)
            {
                if (skipAction && skipAction.action.WasPerformedThisFrame())
                {
                    yield break;
                }

                if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    yield break;
                }

                yield return null;
            }
        }

        private float GetContentY()
        {
            return contentRoot.anchoredPosition.y;
        }

        /// <summary>
        /// The scroll target is the content height plus the viewport height, measured afresh from
        /// the current rects on each call.
        /// </summary>
        private float GetEndY()
        {
            return contentRoot.rect.height + viewport.rect.height;
        }

        private void SetContentY(float y)
        {
            var pos = contentRoot.anchoredPosition;
            pos.y = y;
            contentRoot.anchoredPosition = pos;
        }

        /// <summary>
        /// Before skipping is offered, a press only requests a one-frame boost; afterwards it ends
        /// the scroll at the loop's next check.
        /// </summary>
        private void OnSkipPerformed(InputAction.CallbackContext context)
        {
            if (creditsSkipAvailable)
            {
                creditsSkipRequested = true;
                return;
            }

            skipRequested = true;
        }
    }
}
