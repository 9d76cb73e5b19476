/*
 * Shows one text box in stages. PlaceText anchors the box, the header and dialogue are fetched
 * localized, an optional delay passes, and then the typewriter types the dialogue. IsTyping is
 * true from the start of ShowText until FinishTyping runs, which raises OnTypewriterFinished once.
 * A skip can come at any stage.
 */
using System;
using Cysharp.Threading.Tasks;
using Febucci.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace OS.FullScreenSequence.UI
{
    /// <summary>
    /// One floating text box of the full-screen sequences: a header, a typed dialogue line and an optional background.
    /// </summary>
    public class FSSFloatingTextController : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text dialogueText;
        [SerializeField] private TypewriterByCharacter typewriter;
        [SerializeField] private Image background;

        public event Action OnTypewriterFinished;

        public bool IsTyping { get; private set; }

        /// <summary>
        /// Once set, it stays set for the rest of this box's life.
        /// </summary>
        private bool isSkipRequested;

        /// <summary>
        /// Places the box, localizes its texts, waits the recipe's delay and types the dialogue
        /// (at once when the recipe has no typewriter effect).
        /// </summary>
        public async UniTask ShowText(FSSFloatingTextRecipe recipe)
        {
            // Set before the awaits so IsTyping already reads true while localization and the
            // delay run.
            IsTyping = true;
            PlaceText(recipe);

            bool hasHeader = !string.IsNullOrEmpty(recipe.HeaderID);
            headerText.gameObject.SetActive(hasHeader);
            background.gameObject.SetActive(recipe.Background);
            background.color = recipe.BackgroundColor;

            string header = hasHeader ? await LocalizationUtils.GetLocalizedFullScreenSequenceString(recipe.HeaderID) : "";
            string dialogue = await LocalizationUtils.GetLocalizedFullScreenSequenceString(recipe.DialogueID);
            // The box may have been destroyed while the strings were fetched; the Unity check on
            // this ends ShowText in that case.
            if (!this)
            {
                return;
            }

            // The delay runs only when it is positive and no skip has come yet.
            // SuppressCancellationThrow yields true if the box is destroyed during the wait, and
            // ShowText then ends.
            if (recipe.Delay > 0f && !isSkipRequested &&
                await UniTask.Delay(TimeSpan.FromSeconds(recipe.Delay), cancellationToken: this.GetCancellationTokenOnDestroy())
                    .SuppressCancellationThrow())
            {
                return;
            }

            headerText.text = header;
            dialogueText.fontSize = recipe.FontSize;
            dialogueText.alignment = recipe.Alignment;
            // Subscribed before ShowText so that a finish raised from inside the call still
            // reaches FinishTyping.
            typewriter.onTextShowed.AddListener(FinishTyping);
            typewriter.ShowText(dialogue);

            // When the typewriter is not running after ShowText, nothing would raise onTextShowed,
            // so typing is finished here; the IsTyping guard stops a second run.
            if (!typewriter.isShowingText)
            {
                FinishTyping();
            }
            else if (!recipe.FadeInEffect || isSkipRequested)
            {
                // Without a fade-in, or after a skip, the whole text is shown at once.
                typewriter.SkipTypewriter();
            }
        }

        /// <summary>
        /// Before typing starts, the flag makes ShowText skip both its delay and the typing; during
        /// typing, it skips at once.
        /// </summary>
        public void SkipTypewriter()
        {
            isSkipRequested = true;
            if (typewriter.isShowingText)
            {
                typewriter.SkipTypewriter();
            }
        }

        private void FinishTyping()
        {
            if (!IsTyping)
            {
                return;
            }

            IsTyping = false;
            // Removing the listener keeps it from stacking if ShowText is called again on this
            // box.
            typewriter.onTextShowed.RemoveListener(FinishTyping);
            OnTypewriterFinished?.Invoke();
        }

        private void PlaceText(FSSFloatingTextRecipe recipe)
        {
            // TopRight maps to (1, 1), which becomes both anchors and the pivot; an offset of (20,
            // 10) then gives (-20, -10), 20 left of and 10 below the corner. Any other type
            // centres the box, and because 0.5 is not above 0.5, its x offset is not mirrored.
            Vector2 corner = recipe.SpawningType switch
            {
                FloatingTextSpawningType.TopLeft => new Vector2(0f, 1f),
                FloatingTextSpawningType.TopRight => new Vector2(1f, 1f),
                FloatingTextSpawningType.BottomRight => new Vector2(1f, 0f),
                FloatingTextSpawningType.BottomLeft => new Vector2(0f, 0f),
                _ => new Vector2(0.5f, 0.5f)
            };

            rectTransform.anchorMin = corner;
            rectTransform.anchorMax = corner;
            rectTransform.pivot = corner;
            // The offset goes right and down from the anchor (left for the right-hand corners).
            rectTransform.anchoredPosition = new Vector2(corner.x > 0.5f ? -recipe.Offset.x : recipe.Offset.x, -recipe.Offset.y);

            // Zero keeps the prefab's size. With equal anchors, sizeDelta is the box's full size.
            if (recipe.CustomSizeDelta != Vector2.zero)
            {
                rectTransform.sizeDelta = recipe.CustomSizeDelta;
            }
        }
    }
}
