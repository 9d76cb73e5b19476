/*
 * Immutable settings for one text box, all set in the constructor and read by the floating text
 * controller and manager. The optional arguments default to no background, typewriter fade-in on,
 * a fully transparent black background colour, no delay and the default speaker.
 */
using TMPro;
using UnityEngine;

namespace OS.FullScreenSequence.UI
{
    public class FSSFloatingTextRecipe
    {
        public FloatingTextSpawningType SpawningType { get; }
        public string HeaderID { get; }
        public string DialogueID { get; }
        public TextAlignmentOptions Alignment { get; }
        public bool FlushAfterComplete { get; }
        /// <summary>
        /// Distance from the anchored corner; PlaceText mirrors x for the right-hand corners.
        /// </summary>
        public Vector2 Offset { get; }
        /// <summary>
        /// Vector2.zero means the prefab's size is kept.
        /// </summary>
        public Vector2 CustomSizeDelta { get; }
        public int FontSize { get; }
        public bool Background { get; }
        public bool FadeInEffect { get; }
        public Color BackgroundColor { get; }
        /// <summary>
        /// Seconds to wait before typing; 0 or less means no wait.
        /// </summary>
        public float Delay { get; }
        public bool SkipOnTypewriterEnd { get; }
        public DEFSSSpeaker Speaker { get; }

        public FSSFloatingTextRecipe(FloatingTextSpawningType spawningType, string headerID, string dialogueID,
            TextAlignmentOptions alignment, bool flushAfterComplete, Vector2 offset, Vector2 customSizeDelta,
            int fontSize, bool background = false, bool fadeInEffect = true, Color backgroundColor = default,
            float delay = 0f, bool skipOnTypewriterEnd = false, DEFSSSpeaker speaker = default)
        {
            SpawningType = spawningType;
            HeaderID = headerID;
            DialogueID = dialogueID;
            Alignment = alignment;
            FlushAfterComplete = flushAfterComplete;
            Offset = offset;
            CustomSizeDelta = customSizeDelta;
            FontSize = fontSize;
            Background = background;
            FadeInEffect = fadeInEffect;
            BackgroundColor = backgroundColor;
            Delay = delay;
            SkipOnTypewriterEnd = skipOnTypewriterEnd;
            Speaker = speaker;
        }
    }
}
