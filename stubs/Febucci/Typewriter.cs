// Stand-in for Febucci Text Animator's typewriter: reveals a sibling TMP_Text character by character on the loop's time, firing <?name> event markers.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Febucci.UI.Core.Parsing;

namespace Febucci.UI.Core.Parsing
{
    /// <summary>A &lt;?name&gt; or &lt;?name=a,b&gt; marker in a text, fired when the typewriter reaches it.</summary>
    public struct EventMarker
    {
        public string name;
        public string[] parameters;
        /// <summary>Index of the visible character the marker stands before.</summary>
        public int index;
    }
}

namespace Febucci.UI.Core
{
    /// <summary>Per-character visibility of the TMP_Text on the same object (mirrored into maxVisibleCharacters).</summary>
    public class TAnimCore : MonoBehaviour
    {
        private bool[] visible = new bool[0];

        internal TMP_Text Text => GetComponent<TMP_Text>();
        internal int CharacterCount => visible.Length;
        internal bool IsVisible(int index) => index >= 0 && index < visible.Length && visible[index];

        internal void ResetVisibility(int count, bool allVisible)
        {
            visible = new bool[count];
            if (allVisible) for (int i = 0; i < count; i++) visible[i] = true;
            Apply();
        }

        /// <summary>
        /// canPlayEffects is ignored in this stub, so no appearance effect plays. In Text Animator
        /// that argument decides whether the character's appearance or disappearance effects play.
        /// </summary>
        public void SetVisibilityChar(int index, bool isVisible, bool canPlayEffects = true)
        {
            if (index < 0 || index >= visible.Length) return;
            visible[index] = isVisible;
            Apply();
        }

        private void Apply()
        {
            var text = Text;
            if (text == null) return;
            int shown = 0;
            while (shown < visible.Length && visible[shown]) shown++;
            // Only the leading run of visible characters shows, because maxVisibleCharacters hides
            // everything past a count. A character made visible after a hidden one therefore stays
            // unseen in this stub, unlike Text Animator, which shows and hides each character on
            // its own.
            text.maxVisibleCharacters = shown == visible.Length ? 99999 : shown;
        }
    }

    public abstract class TypewriterCore : MonoBehaviour
    {
        public UnityEvent onTextShowed = new UnityEvent();
        public UnityEvent<char> onCharacterVisible = new UnityEvent<char>();
        public UnityEvent<EventMarker> onMessage = new UnityEvent<EventMarker>();

        private TAnimCore textAnimator;
        private readonly List<EventMarker> markers = new List<EventMarker>();
        private string lastShownText;
        private float speed = 1f, timer;
        private int next, showId;

        public TAnimCore TextAnimator
        {
            get
            {
                if (textAnimator == null)
                {
                    textAnimator = GetComponent<TAnimCore>();
                    if (textAnimator == null) textAnimator = gameObject.AddComponent<TAnimCore>();
                }
                return textAnimator;
            }
        }

        public bool isShowingText { get; private set; }

        /// <summary>Seconds to wait after the character at <paramref name="charIndex"/> appears (at speed 1).</summary>
        protected abstract float GetWaitAppearanceTimeOf(int charIndex);

        /// <summary>1 is normal; 2 types twice as fast.</summary>
        public void SetTypewriterSpeed(float value) => speed = Mathf.Max(0.001f, value);

        /// <summary>Puts the text (event markers stripped) on the TMP_Text, hidden, and starts revealing it.</summary>
        public void ShowText(string text)
        {
            showId++;
            markers.Clear();
            var stripped = new System.Text.StringBuilder();
            var markerOffsets = new List<int>();
            text ??= "";
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '<' && i + 1 < text.Length && text[i + 1] == '?' && TMP_Text.TryReadTag(text, i, out string tag, out int end))
                {
                    string body = tag.Substring(1);
                    int eq = body.IndexOf('=');
                    markers.Add(new EventMarker
                    {
                        name = eq < 0 ? body : body.Substring(0, eq),
                        parameters = eq < 0 ? new string[0] : body.Substring(eq + 1).Split(','),
                    });
                    markerOffsets.Add(stripped.Length);
                    i = end;
                    continue;
                }
                stripped.Append(text[i]);
            }

            var tmp = TextAnimator.Text;
            lastShownText = stripped.ToString();
            if (tmp != null) tmp.text = lastShownText;
            var info = tmp != null ? tmp.textInfo : null;
            int count = info != null ? info.characterCount : 0;
            for (int m = 0; m < markers.Count; m++)
            {
                int visibleBefore = 0;
                while (visibleBefore < count && info.characterInfo[visibleBefore].index < markerOffsets[m]) visibleBefore++;
                var marker = markers[m];
                marker.index = visibleBefore;
                markers[m] = marker;
            }

            TextAnimator.ResetVisibility(count, false);
            next = 0;
            timer = 0f;
            isShowingText = count > 0 || markers.Count > 0;
        }

        /// <summary>Shows the whole text at once and raises onTextShowed (remaining event markers are not fired).</summary>
        public void SkipTypewriter()
        {
            if (!isShowingText) return;
            showId++;
            isShowingText = false;
            TextAnimator.ResetVisibility(TextAnimator.CharacterCount, true);
            onTextShowed.Invoke();
        }

        protected void Update()
        {
            var tmp = TextAnimator.Text;
            if (tmp != null && tmp.text != lastShownText)
            {
                if (lastShownText == null && string.IsNullOrEmpty(tmp.text)) lastShownText = tmp.text;
                else ShowText(tmp.text);
            }
            if (!isShowingText) return;

            timer -= Time.deltaTime;
            int id = showId;
            while (isShowingText && timer <= 0f)
            {
                foreach (var marker in markers.ToArray())
                {
                    if (marker.index != next) continue;
                    onMessage.Invoke(marker);
                    if (id != showId) return; // a listener skipped or replaced the text
                }
                if (next >= TextAnimator.CharacterCount)
                {
                    isShowingText = false;
                    onTextShowed.Invoke();
                    return;
                }
                int index = next++;
                if (TextAnimator.IsVisible(index)) continue;
                TextAnimator.SetVisibilityChar(index, true);
                onCharacterVisible.Invoke(tmp.textInfo.characterInfo[index].character);
                if (id != showId) return;
                timer += GetWaitAppearanceTimeOf(index) / speed;
            }
        }

        internal char CharAt(int index)
        {
            var info = TextAnimator.Text?.textInfo;
            return info != null && index >= 0 && index < info.characterCount ? info.characterInfo[index].character : '\0';
        }
    }
}

namespace Febucci.UI
{
    using Febucci.UI.Core;

    public class TypewriterByCharacter : TypewriterCore
    {
        public float waitForNormalChars = 0.03f;
        /// <summary>After '.', '!' and '?'.</summary>
        public float waitLong = 0.6f;
        /// <summary>After ',', ';' and ':'.</summary>
        public float waitMiddle = 0.2f;

        protected override float GetWaitAppearanceTimeOf(int charIndex)
        {
            switch (CharAt(charIndex))
            {
                case '.': case '!': case '?': return waitLong;
                case ',': case ';': case ':': return waitMiddle;
                default: return waitForNormalChars;
            }
        }
    }
}
