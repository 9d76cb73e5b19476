/*
 * Sets up a reply button: loads its localized label asynchronously, attaches the click action,
 * then one frame later sizes the button's layout to fit the text and rebuilds the enclosing speech
 * bubble's layout.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Program.Pizarro
{
    public class PizarroReplyButtonController : MonoBehaviour
    {
        private const float HorizontalTextPadding = 16f;

        [SerializeField] private TMP_Text replyText;
        [SerializeField] private Button replyButton;

        public async void ConfigureReply(string replyLocKey, UnityAction action)
        {
            replyText.text = await Models.DEPizarroDialogue.LoadPizarroDialogueLocalizedText(replyLocKey);
            // AddListener adds to existing listeners, so calling ConfigureReply twice on one
            // button runs both actions on click.
            replyButton.onClick.AddListener(action);
            StartCoroutine(UpdatePreferredWidthNextFrame());
        }

        private IEnumerator UpdatePreferredWidthNextFrame()
        {
            yield return null;

            replyText.ForceMeshUpdate(); 

            var layoutElement = GetComponent<LayoutElement>();
            if (layoutElement)
            {
                float preferredWidth = replyText.preferredWidth + HorizontalTextPadding;
                // A 100-unit text width gives 116 after padding, unless minWidth is larger.
                layoutElement.preferredWidth = Mathf.Max(preferredWidth, layoutElement.minWidth);
            }
            
            var bubble = GetComponentInParent<ReplySpeechBubbleController>();
            if (bubble)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(bubble.GetComponent<RectTransform>());
            }
        }
    }
}
