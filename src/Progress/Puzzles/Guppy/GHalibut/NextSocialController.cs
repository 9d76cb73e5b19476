/*
 * Chat-screen behaviour that plays a scripted conversation. After a delay, a typing indicator
 * cycles through dots. A localized message is then typed into typingLabel one character at a time
 * with key sounds, and the send button starts blinking. The written state is persisted, so on
 * later loads Start shows the finished message and the blinking button straight away. Clicking
 * send raises a "gameend" hyperlink event and shows the reply container. Any localized text update
 * forces an immediate rebuild of every child layout group.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DEInput;
using DG.Tweening;
using Event.WebSurfer;
using Progress.SaveData.Tower;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Progress.Puzzles.Guppy.GHalibut
{
    public class NextSocialController : MonoBehaviour
    {
        [SerializeField] private TMP_Text typingLabel;
        [SerializeField] private TMP_Text typingStatusLabel;
        [SerializeField] private Button sendButton;
        [SerializeField] private TMP_Text maxMessage;
        [SerializeField] private GameObject maxMessageContainer;
        [SerializeField] private GameObject todayMarker;
        [SerializeField] private GameObject guppyMessageContainer;
        
        /// <summary>
        /// These are indexed by i % 3 in the indicator loop: i=0 gives "...", i=1 gives "..", i=2
        /// gives ".", and i=3 gives "..." again.
        /// </summary>
        private readonly string[] typingDots = { "...", "..", "." };
        private readonly string wordToTypeLocKey = "NextSoc_GupMessage4";
        
        [Header("Send Button Blink Settings")]
        [SerializeField] private Color sendButtonBlinkColor = new Color(0.2f, 0.8f, 0.2f, 1f);
        [SerializeField] private float sendButtonBlinkSpeed = 0.5f;
        /// <summary>
        /// In DOTween, -1 loops means the blink repeats until it is killed.
        /// </summary>
        [SerializeField] private int sendButtonBlinkLoops = -1;
        [SerializeField] private Ease sendButtonBlinkEase = Ease.InOutSine;
        
        private Tween sendButtonBlinkTween;
        
        private LocalizeStringEvent[] localizeStringEvents;
        private RectTransform[] layoutRoots;

        private void Awake()
        {
            // The true argument includes inactive children, because the containers start hidden.
            localizeStringEvents = GetComponentsInChildren<LocalizeStringEvent>(true);

            var layouts = GetComponentsInChildren<LayoutGroup>(true);
            var roots = new List<RectTransform>();
            foreach (var group in layouts)
            {
                var rt = group.GetComponent<RectTransform>();
                if (rt) roots.Add(rt);
            }
            layoutRoots = roots.ToArray();

            foreach (var localizeString in localizeStringEvents)
            {
                // Each listener added here is removed in OnDestroy.
                localizeString.OnUpdateString.AddListener(OnLocalizedTextChanged);
            }
        }

        private async void Start()
        {
            guppyMessageContainer.SetActive(false);
            maxMessageContainer.SetActive(false);
            todayMarker.SetActive(false);
            
            // Once the message has been written, the typing animation is skipped and the final
            // state is shown directly.
            if (GuppyPersistenceRepository.Instance.HasWrittenNextSocialMessage())
            {
                typingLabel.gameObject.SetActive(true);
                todayMarker.SetActive(true);
                maxMessageContainer.SetActive(true);

                string wordToType = await Utils.LocalizationUtils.GetLocalizedWebSurferString(wordToTypeLocKey);
                typingLabel.text = wordToType;
                
                StartSendButtonBlink();
                
                // This turns off the cutscene input that StartMaxConversation turns on.
                InputController.Instance.SetCutsceneInput(false);
            }
        }

        public async UniTask StartMaxConversation()
        {
            // Input is enabled before the written check, so on the early-return path this method
            // does not turn it off again.
            InputController.Instance.SetCutsceneInput(true);
            if (GuppyPersistenceRepository.Instance.HasWrittenNextSocialMessage())
            {
                return;
            }

            await UniTask.Delay(TimeSpan.FromSeconds(5));
            typingStatusLabel.gameObject.SetActive(true);
            // 21 steps of 0.4 s give about 8.4 s of indicator, plus the localization lookups. 21
            // steps make 7 full dot cycles.
            for (int i = 0; i < 21; i++)
            {
                string dots = typingDots[i % typingDots.Length];
                typingStatusLabel.text =
                    await Utils.LocalizationUtils.GetLocalizedWebSurferString("NextSoc_Typing", new List<object>() { dots } );
                await UniTask.Delay(TimeSpan.FromSeconds(.4));
            }
            typingStatusLabel.gameObject.SetActive(false);
            todayMarker.SetActive(true);
            maxMessageContainer.SetActive(true);

            await UniTask.Delay(TimeSpan.FromSeconds(2));
            
            string wordToType = await Utils.LocalizationUtils.GetLocalizedWebSurferString(wordToTypeLocKey);
            typingLabel.color = Color.black;
            typingLabel.text = "";
            for (int i = 0; i < wordToType.Length; i++)
            {
                typingLabel.text += wordToType[i];
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.keyboardDown, 0.1f);
                // Spaces wait a fixed 0.2 s and other characters a random 0.1 to 0.15 s. Key-down
                // plays before the wait and key-up after it.
                float keyDownSpeed = UnityEngine.Random.Range(0.1f, 0.15f);
                await UniTask.Delay(TimeSpan.FromSeconds(wordToType[i] == ' ' ? 0.2f : keyDownSpeed));
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.keyboardUp, 0.1f);
            }

            StartSendButtonBlink();

            // The flag is saved only after the whole message is typed and the blink has started.
            GuppyPersistenceRepository.Instance.SetHasWrittenNextSocialMessage(true);
            InputController.Instance.SetCutsceneInput(false);
        }

        public void OnSendButtonClicked()
        {
            DEWebSurferEvent.Sender.SendDidClickHyperlinkEvent("gameend");
            
            // Kill(true) completes the tween, which fires OnKill and restores the button's
            // original colour.
            sendButtonBlinkTween?.Kill(true);
            typingLabel.text = "";
            guppyMessageContainer.SetActive(true);
        }

        private void StartSendButtonBlink()
        {
            StopSendButtonBlink();
            
            var buttonImage = sendButton.GetComponent<Image>();
            // Without an Image on the button there is nothing to blink, so no tween is created.
            if (!buttonImage) return;

            // This colour is captured once, so every cycle and the final kill restore the same
            // colour.
            var originalColor = buttonImage.color;

            sendButtonBlinkTween = DOTween.Sequence()
                .AppendCallback(() => buttonImage.color = sendButtonBlinkColor)
                .AppendInterval(sendButtonBlinkSpeed)
                .AppendCallback(() => buttonImage.color = originalColor)
                .AppendInterval(sendButtonBlinkSpeed)
                .SetLoops(sendButtonBlinkLoops, LoopType.Restart)
                .OnKill(() => buttonImage.color = originalColor);
        }

        public void StopSendButtonBlink()
        {
            // The tween is killed only while it is still active. The field is then cleared so a
            // later blink starts fresh.
            if (sendButtonBlinkTween != null && sendButtonBlinkTween.IsActive())
            {
                sendButtonBlinkTween.Kill(true);
                sendButtonBlinkTween = null;
            }
        }

        private void OnDestroy()
        {
            StopSendButtonBlink();
            
            // The array is null when Awake never ran, for example if the object was never
            // activated.
            if (localizeStringEvents == null) return;
            foreach (var localizeString in localizeStringEvents)
            {
                // Unity's null check skips components that have already been destroyed.
                if (localizeString)
                {
                    localizeString.OnUpdateString.RemoveListener(OnLocalizedTextChanged);
                }
            }
        }
        
        private void OnLocalizedTextChanged(string text)
        {
            // Rebuild layout so parent containers use updated size
            foreach (var trans in layoutRoots)
            {
                // Roots destroyed since Awake are skipped.
                if (trans != null)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(trans);
            }
        }
        
        /// <summary>
        /// Synchronous entry point that starts StartMaxConversation without awaiting it.
        /// </summary>
        public void TestMaxConversation()
        {
            StartMaxConversation().Forget();
        }
    }
}
