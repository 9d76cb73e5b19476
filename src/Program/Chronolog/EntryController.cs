/*
 * Drives one entry in the Chronolog list. ConfigureEntry must run first: it stores the entry, its
 * user and the controller, decides whether the content is missing, and subscribes to Chronolog
 * events. A click passes through OnEntryClicked to SetSelected, which asks the controller to reset
 * entry states before marking this entry. SetSelected then sends the selected and finished-reading
 * events. The highlight indicator turns on only for a writing entry that receives a
 * HighlightWritingEntry event, and selecting the entry turns it off.
 */
using Cysharp.Threading.Tasks;
using Event;
using Event.Chronolog;
using Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Program.Chronolog
{
    /// <summary>
    /// One entry in the Chronolog's entry list. Clicking it shows the entry on the journal page and tells the puzzles
    /// it was selected and read; an entry whose content is missing shows the data corruption warning instead.
    /// </summary>
    public class EntryController : MonoBehaviour, IDESubscriber<DEChronologEvent>
    {
        [SerializeField] private Button entryButton;
        [SerializeField] private TMP_Text entryTitleText;
        [SerializeField] private GameObject selectedIndicator;
        [SerializeField] private GameObject highlightIndicator;
        [SerializeField] private string missingEntryTitle = "??-??-????";
        [SerializeField] private string writingEntryTitleLocKey = "Chronolog_WritingEntry";

        /// <summary>
        /// True when the entry's content is null or empty. ConfigureEntry sets it.
        /// </summary>
        public bool missing;

        /// <summary>
        /// Null until ConfigureEntry assigns the entry.
        /// </summary>
        public string Filepath => entry?.filepath;

        private DEChronologEntry entry;
        private ChronologUser entryUser;
        private ChronologController chronologController;

        private void OnDestroy()
        {
            // Removes the subscription that ConfigureEntry added.
            DEChronologObserver.Instance.DeleteSubscriber(this);
        }

        public async UniTask ConfigureEntry(ChronologUser user, DEChronologEntry chronologEntry, ChronologController chronologController)
        {
            entryUser = user;
            entry = chronologEntry;
            this.chronologController = chronologController;
            missing = string.IsNullOrEmpty(entry.content);

            SetDeselect();
            entryButton.onClick.AddListener(OnEntryClicked);
            // A tab's entries are made after its "select tab" events went out: the last one may be a highlight for them.
            DEChronologObserver.Instance.AddSubscriber(this, true);

            if (entry.isWritingEntry)
            {
                entryTitleText.text = await LocalizationUtils.GetLocalizedChronologString(writingEntryTitleLocKey);
            }
            else
            {
                // Missing content or an empty date both show the placeholder title instead of a
                // localized date.
                entryTitleText.text = missing || string.IsNullOrEmpty(entry.date)
                    ? missingEntryTitle
                    : LocalizationUtils.GetLocalizedChronologDate(entry.date);
            }
        }

        private void OnEntryClicked()
        {
            // A writing entry with no content still gets selected; only other missing entries show
            // the corruption error.
            if (missing && !entry.isWritingEntry)
            {
                chronologController.DisplayDataCorruptionError();
                return;
            }

            SetSelected();
        }

        public void SetSelected()
        {
            // The reset runs before this entry's indicator turns on, so it cannot clear this
            // entry's own selection.
            chronologController.ResetEntryStates();
            selectedIndicator.SetActive(true);
            StopHighlighting();

            // Missing entries are not handed to the controller as the selected entry, but both
            // events below are still sent.
            if (!missing)
            {
                chronologController.SetSelectedEntry(entry);
            }

            DEChronologEvent.Sender.SendEntrySelectedEvent(entry.filepath, entryUser);
            DEChronologEvent.Sender.SendFinishedReadingEntryEvent(entry.filepath);
        }

        public void SetDeselect()
        {
            selectedIndicator.SetActive(false);
        }

        public void HighLightEntry()
        {
            highlightIndicator.SetActive(true);
        }

        public void StopHighlighting()
        {
            highlightIndicator.SetActive(false);
        }

        public bool IsHighlighted()
        {
            return highlightIndicator.activeSelf;
        }

        public bool GetIsWritingEntry()
        {
            return entry.isWritingEntry;
        }

        public void ReceiveMessage(DEChronologEvent deEvent)
        {
            // Other entries ignore the highlight event even when they receive it.
            if (deEvent.Type == DEChronologEventType.HighlightWritingEntry && entry.isWritingEntry)
            {
                HighLightEntry();
            }
        }
    }
}
