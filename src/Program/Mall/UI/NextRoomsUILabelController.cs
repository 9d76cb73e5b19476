/*
 * Sets a label's text and resizes its rect to a fixed width and a caller-chosen height. ClearLabel
 * empties the text but leaves the size.
 */
using TMPro;
using UnityEngine;

namespace Program.Mall.UI
{
    public class NextRoomsUILabelController : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text labelText;

        [SerializeField]
        private RectTransform rectTransform;

        private const float NextRoomsConversationWidth = 944f;

        public void SetupNextRoomsLabel(string text, float height)
        {
            labelText.text = text;
            // Width is always the conversation width, so only height varies between labels.
            rectTransform.sizeDelta = new Vector2(NextRoomsConversationWidth, height);
        }

        public void ClearLabel()
        {
            labelText.text = string.Empty;
        }
    }
}
