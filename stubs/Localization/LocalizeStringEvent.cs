// Stand-in for Unity Localization's LocalizeStringEvent component: sends its string for the selected locale to OnUpdateString when enabled and when the locale changes.
using System;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Components
{
    public abstract class LocalizedMonoBehaviour : MonoBehaviour { }

    public class LocalizeStringEvent : LocalizedMonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEvent<string> m_UpdateString = new UnityEvent<string>();

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set { m_StringReference = value; RefreshString(); }
        }

        public UnityEvent<string> OnUpdateString
        {
            get => m_UpdateString;
            set => m_UpdateString = value;
        }

        public void SetTable(string tableReference)
        {
            m_StringReference.TableReference = tableReference;
            RefreshString();
        }

        public void SetEntry(string entryName)
        {
            m_StringReference.TableEntryReference = entryName;
            RefreshString();
        }

        public void RefreshString()
        {
            if (m_StringReference == null || m_StringReference.IsEmpty || !listening) return;
            m_UpdateString.Invoke(m_StringReference.GetLocalizedString());
        }

        [NonSerialized] private bool listening;

        private void OnEnable()
        {
            listening = true;
            // Only locale changes and the setters refresh the text here, whereas Unity's component
            // listens to the LocalizedString's StringChanged event, which also fires when one of
            // its variables changes.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            RefreshString();
        }

        private void OnDisable()
        {
            listening = false;
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(Locale locale) => RefreshString();
    }
}
