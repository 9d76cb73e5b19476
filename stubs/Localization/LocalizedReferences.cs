// Stand-in for Unity Localization's localized references (UnityEngine.Localization): a string or an asset named by table and entry, read for the selected locale.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public abstract class LocalizedReference
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;

        public TableReference TableReference
        {
            get => m_TableReference;
            set { m_TableReference = value; ReferenceChanged(); }
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set { m_TableEntryReference = value; ReferenceChanged(); }
        }

        public bool IsEmpty => m_TableReference.ReferenceType == TableReference.Type.Empty ||
                               m_TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        private Locale localeOverride;

        /// <summary>A locale read instead of the selected one.</summary>
        public Locale LocaleOverride
        {
            get => localeOverride;
            set { localeOverride = value; ReferenceChanged(); }
        }

        /// <summary>
        /// This is only stored here, since every read in this stub finishes at once, whereas Unity
        /// uses it to block until an asynchronous load completes.
        /// </summary>
        public bool WaitForCompletion { get; set; }

        public void SetReference(TableReference table, TableEntryReference entry)
        {
            m_TableReference = table;
            m_TableEntryReference = entry;
            ReferenceChanged();
        }

        protected virtual void ReferenceChanged() { }
    }

    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference) => SetReference(tableReference, entryReference);

        public IList<object> Arguments { get; set; }

        public string GetLocalizedString() => GetLocalizedString(Arguments);

        public string GetLocalizedString(params object[] arguments) => GetLocalizedString((IList<object>)arguments);

        public string GetLocalizedString(IList<object> arguments) =>
            LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, arguments, LocaleOverride);

        /// <summary>
        /// The handle completes at once here, whereas Unity may still be loading the table when
        /// this returns.
        /// </summary>
        public AsyncOperationHandle<string> GetLocalizedStringAsync() =>
            AsyncOperationHandle<string>.Succeeded(GetLocalizedString(Arguments));
    }

    [Serializable]
    public abstract class LocalizedAssetBase : LocalizedReference { }

    /// <summary>An asset localized per locale; listeners of AssetChanged get it when they subscribe and whenever the locale changes.</summary>
    [Serializable]
    public class LocalizedAsset<TObject> : LocalizedAssetBase where TObject : Object
    {
        public delegate void ChangeHandler(TObject value);

        private ChangeHandler changeHandler;

        public event ChangeHandler AssetChanged
        {
            add
            {
                if (changeHandler == null) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                changeHandler += value;
                // Listeners are invoked synchronously when they subscribe here, whereas Unity
                // calls them once its asynchronous load finishes.
                if (!IsEmpty) value?.Invoke(LoadAssetAsync().Result);
            }
            remove
            {
                changeHandler -= value;
                if (changeHandler == null) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        public AsyncOperationHandle<TObject> LoadAssetAsync() =>
            LocalizationSettings.AssetDatabase.GetLocalizedAssetAsync<TObject>(TableReference, TableEntryReference, LocaleOverride);

        private void OnLocaleChanged(Locale locale) => ReferenceChanged();

        protected override void ReferenceChanged()
        {
            if (changeHandler != null && !IsEmpty) changeHandler(LoadAssetAsync().Result);
        }
    }

    [Serializable]
    public class LocalizedTexture : LocalizedAsset<Texture> { }
}
