using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;

namespace Progress.Migrations
{
    /// <summary>
    /// Drives the game migration pipeline.
    ///
    /// Fresh save files (no save data on disk) skip migrations entirely. For existing
    /// saves, migrations.json is loaded, every pending migration from the
    /// <see cref="MigrationRegistry"/> runs in list order, and the creation version is stamped if missing.
    /// 
    /// CRITICAL SAFEGUARD:
    ///   The save data version (game version when the save was created) is stored
    ///   once in migrations.json. A migration only runs if it has not been marked
    ///   complete and its gameVersion > max(createdAt, lastMigrated).
    ///   If a migration fails, the pipeline halts and the game version is not
    ///   stamped, so pending migrations retry on the next boot.
    /// 
    /// How to create a migration and add it to migration pipeline
    /// 
    /// 1. Create a new <see cref="DEMigration"/> ScriptableObject in the Project window
    ///    (right-click → Create → Migrations → DEMigration).
    /// 
    /// 2. Set a unique <see cref="DEMigrationId"/> value. NEVER change this after shipping.
    /// 
    /// 3. Populate the <see cref="DEMigration.actionContainer"/> with the game-data
    ///    file actions the migration requires.
    /// 
    /// 4. Open the <see cref="MigrationRegistry"/> ScriptableObject asset in the
    ///    Inspector and append your new asset to its ordered list.
    ///    Order matters — migrations run top-to-bottom in the list.
    /// </summary>
    public class MigrationRunner : MonoBehaviour
    {
        [SerializeField] private MigrationRegistry migrationRegistry;

        /// <summary>
        /// Checks which migrations should run and executes them in list order.
        /// Must be awaited from a UniTask context.
        /// </summary>
        public async UniTask RunPendingMigrations()
        {
            // Fresh save files never need migrations.json or migration execution.
            if (!IsContinuingSaveFile())
            {
                Debug.Log("[MigrationRunner] Fresh save file — skipping all migrations.");
                return;
            }

            // Load migrations.json. If no file exists (legacy save that predates this system),
            // a default MigrationData with empty createdAtVersion / lastMigratedVersion is returned.
            MigrationDataManager.Load();
            
            var createdAtVersion = MigrationDataManager.GetSaveDataCreatedAtVersion();
            var lastMigratedVersion = MigrationDataManager.GetGameVersion();

            var pendingMigrations = GetPendingMigrations(createdAtVersion, lastMigratedVersion);

            if (pendingMigrations.Count == 0)
            {
                Debug.Log("[MigrationRunner] Save file is up-to-date. No migrations needed.");
            }
            else
            {
                Debug.Log($"[MigrationRunner] Save created at '{createdAtVersion}', last migrated '{lastMigratedVersion}' " +
                          $"— running {pendingMigrations.Count} pending migration(s).");
                
                foreach (var migration in pendingMigrations)
                {
                    try
                    {
                        await RunMigration(migration);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[MigrationRunner] Migration {migration.migrationId} failed: {ex.Message}. " +
                                       "Halting pipeline — version will NOT be stamped so migrations retry on next boot.");
                        return;
                    }
                }
            }

            // Stamp the current game version so migrations are not re-evaluated on next boot.
            MigrationDataManager.StampSaveDataCreatedAtVersion(Application.version);
            MigrationDataManager.SetGameVersion(Application.version);
            Debug.Log($"[MigrationRunner] All migrations complete. Save version stamped to '{Application.version}'.");
        }

        /// <summary>
        /// Returns true when we are continuing an existing save file.
        /// A fresh save has no data files written, so SaveDataExists() returns false
        /// and migrations are skipped entirely.
        /// </summary>
        private bool IsContinuingSaveFile()
        {
            return Files.FileIO.SaveDataExists();
        }

        /// <summary>
        /// Returns the subset of migrations that should run on this save.
        ///
        /// A migration is applicable when:
        ///   1. It has not already been marked complete (not in completedMigrations).
        ///   2. Its gameVersion > max(SaveDataCreatedAtVersion, LastMigratedVersion)
        ///      i.e. the migration is newer than when this save was created and newer
        ///      than any migration already applied, so we never re-run.
        ///
        /// Returned list preserves the order from the registry.
        /// </summary>
        private List<DEMigration> GetPendingMigrations(string createdAtVersion, string lastMigratedVersion)
        {
            return migrationRegistry.Migrations
                .Where(m => m != null
                            && !MigrationDataManager.IsMigrationComplete(m.migrationId)
                            && IsMigrationApplicable(m.gameVersion, createdAtVersion, lastMigratedVersion))
                .ToList();
        }

        /// <summary>
        /// Determines whether a migration should run based on version comparison.
        ///
        /// Uses <see cref="System.Version"/> for numeric comparison (e.g. "0.53.0"
        /// vs "0.52.2"); an unparsable migration version counts as applicable.
        /// </summary>
        private static bool IsMigrationApplicable(string migrationVersion, string createdAtVersion, string lastMigratedVersion)
        {
            // If the migration has no version assigned, treat it as always applicable
            // (backwards compatibility with migrations created before this system).
            if (string.IsNullOrEmpty(migrationVersion))
                return true;

            var migVer = ParseVersion(migrationVersion);
            if (migVer == null)
            {
                Debug.LogWarning($"[MigrationRunner] Could not parse migration version: '{migrationVersion}'. Defaulting to applicable.");
                return true;
            }

            // Skip if the migration is not newer than when this save was created.
            if (!string.IsNullOrEmpty(createdAtVersion))
            {
                var createdVer = ParseVersion(createdAtVersion);
                if (createdVer != null && migVer <= createdVer)
                    return false;
            }

            // Skip if the migration is not newer than the last applied migration.
            if (!string.IsNullOrEmpty(lastMigratedVersion))
            {
                var lastMigratedVer = ParseVersion(lastMigratedVersion);
                if (lastMigratedVer != null && migVer <= lastMigratedVer)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Parses a version string into a <see cref="System.Version"/> for numeric comparison.
        /// Returns null if parsing fails.
        /// </summary>
        private static Version ParseVersion(string versionString)
        {
            if (!Version.TryParse(versionString, out var result))
                return null;
            return result;
        }

        /// <summary>
        /// Executes all actions for a single migration and marks it complete.
        /// Each migration's <see cref="DEMigration.actionContainer"/> holds the
        /// game-data actions that perform the actual work.
        /// </summary>
        private async UniTask RunMigration(DEMigration migration)
        {
            Debug.Log($"[MigrationRunner] Starting migration: {migration.migrationId} (v{migration.gameVersion})");

            foreach (var action in migration.actionContainer.actions)
            {
                await action.Execute().ToUniTask();
            }

            // Mark complete only after all actions succeed — partial failure leaves
            // the migration unmarked so the next boot can retry cleanly.
            MigrationDataManager.SetMigrationComplete(migration.migrationId);
            Debug.Log($"[MigrationRunner] Completed migration: {migration.migrationId}");
        }

        /// <summary>
        /// Safely executes a DEAction coroutine by enumerating it to completion.
        /// Handles nested coroutines by recursively enumerating them.
        /// </summary>
        private static async UniTask ExecuteActionSafe(DEAction action)
        {
            var enumerator = action.Execute();

            while (true)
            {
                bool hasNext;
                try
                {
                    hasNext = enumerator.MoveNext();
                }
                catch (Exception ex)
                {
                    throw new Exception($"Action '{action.ActionId}' threw during execution: {ex.Message}", ex);
                }

                if (!hasNext)
                    break;

                var current = enumerator.Current;

                // Nested coroutine — enumerate it inline
                if (current is IEnumerator nested)
                    await ExecuteNestedEnumerator(nested, action);
                else
                    await UniTask.Yield();
            }
        }

        private static async UniTask ExecuteNestedEnumerator(IEnumerator enumerator, DEAction parentAction)
        {
            while (true)
            {
                bool hasNext;
                try
                {
                    hasNext = enumerator.MoveNext();
                }
                catch (Exception ex)
                {
                    throw new Exception($"Action '{parentAction.ActionId}' threw in nested coroutine: {ex.Message}", ex);
                }

                if (!hasNext)
                    break;

                var current = enumerator.Current;
                if (current is IEnumerator nested)
                    await ExecuteNestedEnumerator(nested, parentAction);
                else
                    await UniTask.Yield();
            }
        }
    }
}
