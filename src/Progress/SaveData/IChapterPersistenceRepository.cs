/*
 * Defines a store of keyed values for one user and chapter. Its default methods load the chapter
 * dictionary from SaveDataManager when first needed, return typed values with fallbacks, and write
 * the whole dictionary back on each change.
 */
using System;
using System.Collections.Generic;

namespace Progress.SaveData
{
    public interface IChapterPersistenceRepository
    { 
        DEUser PersistenceRepositoryUser { get; }
        DEChapter PersistenceRepositoryChapter { get; }
        /// <summary>
        /// Because it is protected, implementers must implement it explicitly, and outside code
        /// reaches the data only through GetData and StoreData.
        /// </summary>
        protected Dictionary<string, object> ChapterData { get; set; }
        bool IsLoaded { get; set; }
        
        void LoadChapterData()
        {
            if (IsLoaded) return;
            ChapterData = SaveDataManager.Instance.GetChapterPersistenceForUser(
                PersistenceRepositoryUser, 
                PersistenceRepositoryChapter);
            IsLoaded = true;
        }
        
        public T GetData<T>(string key)
        {
            if(!IsLoaded)
                LoadChapterData();
            // A key that holds a value of another type is treated like a missing key.
            if(ChapterData.TryGetValue(key, out var data) && data is T typedData) 
                return typedData;
            return HandleGenericType<T>();
        }
        
        /// <summary>
        /// Returns a new empty List, Dictionary or HashSet for those generic types so callers can
        /// add to the result; any other type gets its default, for example int gives 0, bool false
        /// and string null.
        /// </summary>
        private T HandleGenericType<T>()
        {
            if (typeof(T).IsGenericType)
            {
                var genericTypeDef = typeof(T).GetGenericTypeDefinition();
                if (genericTypeDef == typeof(List<>)) 
                    return (T)Activator.CreateInstance(typeof(T));
                if (genericTypeDef == typeof(Dictionary<,>)) 
                    return (T)Activator.CreateInstance(typeof(T));
                if (genericTypeDef == typeof(HashSet<>)) 
                    return (T)Activator.CreateInstance(typeof(T));
            }
            return default;
        }
        public void StoreData(string key, object data)
        {
            if(!IsLoaded)
                LoadChapterData();
            
            // The whole dictionary is handed back on every write, not only the changed key.
            ChapterData[key] = data;
            SaveDataManager.Instance.SetChapterPersistenceForUser(
                PersistenceRepositoryUser, 
                PersistenceRepositoryChapter, 
                ChapterData);
        }
        
        public void ClearCache()
        {
            // The next GetData or StoreData call loads the data again from SaveDataManager.
            IsLoaded = false;
            ChapterData = null;
        }
    }
}
