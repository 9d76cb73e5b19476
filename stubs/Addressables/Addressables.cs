// Stand-in for Unity Addressables (UnityEngine.AddressableAssets): an in-memory registry of assets by key and label, filled by the host or a test.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private sealed class Entry
        {
            public object Key;
            public Object Asset;
            public string[] Labels;
        }

        private sealed class RegistryLocator : IResourceLocator
        {
            public string LocatorId => "AddressablesMainContentCatalog";
            public IEnumerable<object> Keys => entries.Select(e => e.Key).Concat(entries.SelectMany(e => e.Labels)).Distinct();
        }

        private static readonly List<Entry> entries = new List<Entry>();

        static Addressables()
        {
            EngineLoop.Resetting += entries.Clear;
        }

        /// <summary>Stand-in only: makes an asset loadable under a key (an AssetReference's GUID, an address) and labels.</summary>
        public static void Register(object key, Object asset, params string[] labels)
        {
            key = KeyOf(key);
            entries.RemoveAll(e => Equals(e.Key, key));
            entries.Add(new Entry { Key = key, Asset = asset, Labels = labels ?? Array.Empty<string>() });
        }

        /// <summary>
        /// The locator lists only the keys and labels registered in this process, whereas
        /// Addressables fills its locator from content catalogs.
        /// </summary>
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() =>
            AsyncOperationHandle<IResourceLocator>.Succeeded(new RegistryLocator());

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            key = KeyOf(key);
            // The handle is already complete when it is returned here, whereas Addressables
            // usually finishes a load on a later frame.
            Entry entry = entries.FirstOrDefault(e => Equals(e.Key, key) && e.Asset is TObject);
            return entry != null
                ? AsyncOperationHandle<TObject>.Succeeded((TObject)(object)entry.Asset)
                : AsyncOperationHandle<TObject>.Failed(new InvalidKeyException(key, typeof(TObject)));
        }

        /// <summary>Loads every asset of the type registered under the key or carrying it as a label.</summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback = null)
        {
            key = KeyOf(key);
            List<TObject> found = entries
                .Where(e => e.Asset is TObject && (Equals(e.Key, key) || (key is string label && e.Labels.Contains(label))))
                .Select(e => (TObject)(object)e.Asset)
                .ToList();
            if (found.Count == 0)
                return AsyncOperationHandle<IList<TObject>>.Failed(new InvalidKeyException(key, typeof(TObject)));
            if (callback != null) foreach (TObject asset in found) callback(asset);
            return AsyncOperationHandle<IList<TObject>>.Succeeded(found);
        }

        private static object KeyOf(object key) => key is AssetReference reference ? reference.RuntimeKey : key;
    }

    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }

        public InvalidKeyException(object key, Type type)
            : base($"No Location found for Key={key}, Type={type}") { Key = key; Type = type; }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public virtual string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;
        /// <summary>
        /// Any non-empty GUID counts as valid in this stub, whereas Addressables also requires the
        /// runtime key to parse as a GUID.
        /// </summary>
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
    }
}
