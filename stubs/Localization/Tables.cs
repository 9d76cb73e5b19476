// Stand-in for Unity Localization's tables (UnityEngine.Localization.Tables): references to a table and an entry, and string tables.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public enum Type { Empty, Guid, Name }

        [SerializeField] private string m_TableCollectionName;

        public TableReference(string tableCollectionName) { m_TableCollectionName = tableCollectionName; }

        /// <summary>
        /// Only a name is kept, so this never reports Guid, though Unity also accepts a
        /// collection's GUID.
        /// </summary>
        public Type ReferenceType => string.IsNullOrEmpty(m_TableCollectionName) ? Type.Empty : Type.Name;
        public string TableCollectionName => m_TableCollectionName;

        public static implicit operator TableReference(string tableCollectionName) => new TableReference(tableCollectionName);
        public static implicit operator string(TableReference reference) => reference.m_TableCollectionName;

        public override string ToString() => $"TableReference({m_TableCollectionName})";
    }

    [Serializable]
    public struct TableEntryReference
    {
        public enum Type { Empty, Name, Id }

        [SerializeField] private string m_Key;
        [SerializeField] private long m_KeyId;

        /// <summary>
        /// Unity resolves an Id through shared table data, whereas here an Id is treated as a key
        /// made of its digits.
        /// </summary>
        public Type ReferenceType => m_KeyId != 0 ? Type.Id : string.IsNullOrEmpty(m_Key) ? Type.Empty : Type.Name;
        public string Key => m_Key;
        public long KeyId => m_KeyId;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
        public static implicit operator TableEntryReference(long keyId) => new TableEntryReference { m_KeyId = keyId };
        public static implicit operator string(TableEntryReference reference) => reference.m_Key;

        /// <summary>The key an entry is filed under: its name, or its id written as text.</summary>
        internal string Lookup => ReferenceType == Type.Id ? m_KeyId.ToString() : m_Key;

        public override string ToString() => $"TableEntryReference({Lookup})";
    }

    public class TableEntry
    {
        public string Key { get; internal set; }
        public string LocalizedValue { get; set; }
    }

    public class StringTableEntry : TableEntry
    {
        public string Value
        {
            get => LocalizedValue;
            set => LocalizedValue = value;
        }
    }

    public abstract class LocalizationTable : ScriptableObject
    {
        public LocaleIdentifier LocaleIdentifier { get; set; }
        public string TableCollectionName { get; set; }
    }

    public abstract class DetailedLocalizationTable<TEntry> : LocalizationTable where TEntry : TableEntry, new()
    {
        private readonly Dictionary<string, TEntry> entries = new Dictionary<string, TEntry>();

        public TEntry GetEntry(string key) => key != null && entries.TryGetValue(key, out TEntry entry) ? entry : null;

        public TEntry AddEntry(string key, string localized)
        {
            if (!entries.TryGetValue(key, out TEntry entry)) entries[key] = entry = new TEntry { Key = key };
            entry.LocalizedValue = localized;
            return entry;
        }

        public bool RemoveEntry(string key) => entries.Remove(key);
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry> { }
}
