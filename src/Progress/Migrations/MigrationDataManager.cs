using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Progress.Migrations
{
    /// <summary>
    /// Root object serialized into migrations.json.
    ///
    /// Migration history - tracks which DEMigration assets have already run.
    /// Each migration stores a unique <see cref="DEMigrationId"/> (an enum).
    /// The pipeline reads this list and only runs assets whose ids are absent.
    ///
    /// Completed migrations are stored as the enum member names (strings).
    ///
    /// IMPORTANT: Never change a migration's <c>migrationId</c> enum value
    /// after it has shipped. Doing so causes the pipeline to treat the
    /// migration as new and run it again on all existing save files.
    ///
    /// To add a new migration:
    ///   1. Add a new enum member to <see cref="DEMigrationId"/>.
    ///   2. Create a new <see cref="DEMigration"/> ScriptableObject and assign
    ///      that enum value as its <c>migrationId</c>.
    ///   3. Append it to the ordered list in <c>MigrationRegistry</c>.
    /// </summary>
    public class MigrationData
    {
        // -------------------------------------------------------------------
        // Version tracking
        // -------------------------------------------------------------------

        /// <summary>The version of the game that created this save file.
        /// Set once and never overwritten.</summary>
        public string saveDataCreatedAtVersion = "";

        /// <summary>The latest game version for which all applicable migrations
        /// have been run. Updated after each completed migration batch.</summary>
        public string gameVersion = "";

        /// <summary>List of migration IDs that have completed.</summary>
        public List<string> completedMigrations = new();
    }

    /// <summary>
    /// Static manager for migrations.json read/write.
    ///
    /// These helpers manage the simple JSON tracking file that records which
    /// versioned migrations have already run.
    /// </summary>
    public static class MigrationDataManager
    {
        // Lazy-loaded, cached after first access (per session)
        private static MigrationData cachedData;

        // -------------------------------------------------------------------
        // Public API
        // -------------------------------------------------------------------

        /// <summary>
        /// Absolute path to migrations.json inside the save data folder.
        /// </summary>
        private static string MigrationFilePath =>
            Path.Combine(
                Application.persistentDataPath,
                StringConstants.FileSysConstants.SaveDataPath,
                StringConstants.FileSysConstants.MigrationDataFileID + ".json");

        /// <summary>
        /// Loads migrations.json from disk and caches the result for subsequent reads.
        /// </summary>
        public static MigrationData Load()
        {
            // Returns the same instance every time, so callers that change it change what Save
            // writes. Edits made to the file on disk are not seen until ClearCache or Delete
            // resets the cache.
            if (cachedData != null)
                return cachedData;

            try
            {
                var filePath = MigrationFilePath;

                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    // A file whose content is just the JSON literal null deserializes to null. In
                    // that case it falls back to defaults instead of caching null.
                    cachedData = JsonConvert.DeserializeObject<MigrationData>(json) ?? new MigrationData();
                }
                else
                {
                    Debug.Log("[MigrationDataManager] No migrations.json found — creating default.");
                    cachedData = new MigrationData();
                }
            }
            catch (Exception e)
            {
                // An unreadable or corrupt file gives an empty record, so every migration looks
                // incomplete. The next Save replaces the bad file with this empty record.
                Debug.LogError($"[MigrationDataManager] Failed to read migrations.json: {e.Message}. Using defaults.");
                cachedData = new MigrationData();
            }

            return cachedData;
        }

        /// <summary>
        /// Writes the current cached MigrationData to disk.
        /// Call this immediately after each successful migration.
        /// </summary>
        public static void Save()
        {
            // Save never creates data itself. Without an earlier Load or InitializeForNewSave,
            // nothing is written.
            if (cachedData == null)
            {
                Debug.LogWarning("[MigrationDataManager] Nothing to save — Load() was never called.");
                return;
            }

            try
            {
                var filePath = MigrationFilePath;

                // Ensure the directory exists
                var dir = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // The whole record is rewritten on every call, not appended.
                var json = JsonConvert.SerializeObject(cachedData, Formatting.None);
                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                // A failed write is only logged. The cache still holds the change, so this session
                // reports it as done even though the disk does not.
                Debug.LogError($"[MigrationDataManager] Failed to write migrations.json: {e.Message}");
            }
        }

        /// <summary>
        /// Checks whether a migration has already been marked complete.
        /// </summary>
        public static bool IsMigrationComplete(DEMigrationId migrationId) =>
            Load().completedMigrations.Contains(migrationId.ToString());

        /// <summary>
        /// Marks a migration as complete and immediately persists the updated data.
        /// </summary>
        public static void SetMigrationComplete(DEMigrationId migrationId)
        {
            var data = Load();
            // Completion is stored by the enum member name. Renaming a member loses its
            // completion, but changing its numeric value keeps it.
            var idStr = migrationId.ToString();
            // Marking an id a second time does nothing and skips the disk write.
            if (!data.completedMigrations.Contains(idStr))
            {
                data.completedMigrations.Add(idStr);
                Save();
            }
        }

        /// <summary>
        /// Returns the game version last recorded in migrations.json.
        /// </summary>
        public static string GetGameVersion() => Load().gameVersion;

        /// <summary>
        /// Updates the stored game version and persists the change.
        /// </summary>
        public static void SetGameVersion(string version)
        {
            // Unlike the created-at stamp, this always overwrites the stored version, even with an
            // older or empty value.
            Load().gameVersion = version;
            Save();
        }

        /// <summary>
        /// Returns the game version under which the save data was originally created.
        /// </summary>
        public static string GetSaveDataCreatedAtVersion() => Load().saveDataCreatedAtVersion;

        /// <summary>
        /// Sets the save data created-at version if it has not already been set,
        /// and persists the change. Does nothing if the value already exists —
        /// this ensures the original creation version is preserved and never overwritten.
        /// </summary>
        public static void StampSaveDataCreatedAtVersion(string version)
        {
            var data = Load();
            // An empty string counts as unset. Once a non-empty value is stored, this method never
            // replaces it, although InitializeForNewSave does.
            if (!string.IsNullOrEmpty(data.saveDataCreatedAtVersion))
            {
                return;
            }

            data.saveDataCreatedAtVersion = version;
            Save();
        }

        /// <summary>
        /// Creates a default migrations.json with saveDataCreatedAtVersion and
        /// gameVersion both set to Application.version so only migrations newer
        /// than the current version are considered for this save.
        /// </summary>
        public static void InitializeForNewSave()
        {
            var version = Application.version;
            // Replaces the cache without reading the disk, so any completed migrations recorded
            // there are dropped when Save overwrites the file.
            cachedData = new MigrationData
            {
                saveDataCreatedAtVersion = version,
                gameVersion = version
            };
            Save();

            Debug.Log($"[MigrationDataManager] Initialized migrations.json for new save at version '{version}'.");
        }

        /// <summary>
        /// Deletes migrations.json from disk and clears the in-memory cache.
        /// </summary>
        public static void Delete()
        {
            // The cache is cleared before the delete is tried. If the delete fails, the next Load
            // reads the old file again.
            cachedData = null;
            try
            {
                var filePath = MigrationFilePath;
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    Debug.Log("[MigrationDataManager] Deleted migrations.json.");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[MigrationDataManager] Failed to delete migrations.json: {e.Message}");
            }
        }

        /// <summary>
        /// Clears the in-memory cache, forcing a fresh load from disk on next call to Load().
        /// </summary>
        public static void ClearCache() => cachedData = null;
    }
}
