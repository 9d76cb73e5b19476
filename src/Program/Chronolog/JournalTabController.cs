using Program.Settings;
using UnityEngine;

namespace Program.Chronolog
{
    /// <summary>
    /// A user's journal tab in the Chronolog: the tab button it sits on, the user whose entries it shows, and its highlight.
    /// </summary>
    public class JournalTabController : MonoBehaviour
    {
        [SerializeField] private TabButtonController tabButton;
        [SerializeField] private GameObject highlightIndicator;
        [SerializeField] public ChronologUser userForTab;

        public TabButtonController TabButton => tabButton;

        /// <summary>
        /// Turns the highlight on. It stays on until DidInteractWithTab hides it. Calling this
        /// again while it is showing has no further effect.
        /// </summary>
        public void StartHighlighting()
        {
            highlightIndicator.SetActive(true);
        }

        public void DidInteractWithTab()
        {
            highlightIndicator.SetActive(false);
        }

        public void CustomizeTitle(string title)
        {
            tabButton.UpdateTabTitle(title);
        }
    }
}
