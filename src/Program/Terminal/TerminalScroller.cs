using UnityEngine;
using UnityEngine.UI;

namespace Program.Terminal
{
    public class TerminalScroller : MonoBehaviour
    {
        [SerializeField] private ScrollRect scrollRect;

        // This transform is our ScrollRect's content transform
        // And it's the parent object of our instantiated output blocks
        private RectTransform contentTransform;

        // Since we're checking the amount of children the Content object has every frame
        // We need the previous amount so we can know when we actually need to scroll all the way down
        private int previousChildCount;
    
        /// <summary>
        /// Must be called before the first Update, which reads contentTransform.
        /// </summary>
        public void SetUpScrollerContent(RectTransform rect)
        {
            contentTransform = rect;
        }

        // This method constantly checks the amount of children the Content object has.
        // If the amount of children increases since the last time we checked, a new output block got instantiated, so we should scroll all the way down.
        void Update()
        {
            // Only growth in child count scrolls, and previousChildCount is never lowered.
            if(contentTransform.childCount <= previousChildCount) return;
            previousChildCount = contentTransform.childCount;
            ScrollToBottom();
        }
    
        public void OnNewTerminalActivity()
        {
            ScrollToBottom();
        }

        private void ScrollToBottom()
        {
            // Forces a canvas update first so the content size includes the new block. A
            // normalized position of 0 is the bottom.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 0f;
        }
    }
}
