using System;
using System.IO;
using UnityEngine;

namespace Progress.Migrations
{
    /// <summary>
    /// Handles migration of game-data folders from the legacy folder structure
    /// (p=folder[FileSys/DaemonData/SaveData]) into the new production subfolder
    /// (p=folder[production[FileSys/DaemonData/SaveData]]).
    ///
    /// In production builds this is a pass-through: migration is skipped because
    /// users should import fresh data rather than copying older structures.
    /// </summary>
    public static class GameDataPathMigrator
    {
        private const string MigrationMarkerFileName = ".path-migrated";

        /// <summary>
        /// Does no file work. Legacy folders stay where they are, and no marker file is read or
        /// written.
        /// </summary>
        public static void RunIfNeeded()
        {
            // NOTE - Production builds skip migration entirely. Users are expected
            // to import their save files fresh rather than migrate older folder structures.
            Debug.Log("[GameDataPathMigrator] Production build — game-data skipping migration.");
        }

        /// <summary>
        /// Returns true if the given root directory contains any standard game-data
        /// folders (FileSys, SaveData, or DaemonData).
        /// </summary>
        private static bool HasLegacyGameData(string legacyRoot)
        {
            // Only the three named folders count. Loose files at the root do not make this true.
            return Directory.Exists(Path.Combine(legacyRoot, "FileSys"))
                || Directory.Exists(Path.Combine(legacyRoot, "SaveData"))
                || Directory.Exists(Path.Combine(legacyRoot, "DaemonData"));
        }

        /// <summary>
        /// Copies all game-data folders from the legacy root into the new container
        /// subfolder, then removes the originals explicitly.
        /// </summary>
        private static void MigrateLegacyData(string legacyRoot)
        {
            string containerName = "production";
            var newRoot = Path.Combine(legacyRoot, containerName);

            // If the target container already holds data, do not copy over it.
            if (Directory.Exists(newRoot) && HasLegacyGameData(newRoot))
            {
                Debug.Log($"[GameDataPathMigrator] Target subfolder '{containerName}' already contains data. Skipping copy.");
                return;
            }

            Debug.Log($"[GameDataPathMigrator] Migrating legacy data from '{legacyRoot}' into '{containerName}' subfolder.");

            var gameFolders = new[]
            {
                "FileSys",
                "SaveData",
                "DaemonData"
            };

            // Every copy finishes before any delete starts. An exception thrown while copying
            // escapes this method before the delete loop, so the originals are kept.
            foreach (var folder in gameFolders)
            {
                var src = Path.Combine(legacyRoot, folder);
                if (!Directory.Exists(src)) continue;

                var dest = Path.Combine(newRoot, folder);
                CopyDirectoryRecursive(src, dest);
                Debug.Log($"[GameDataPathMigrator] Copied '{folder}' to '{containerName}/{folder}'.");
            }

            // Delete explicitly so the user sees their 'main\' folder cleaned up
            foreach (var folder in gameFolders)
            {
                var src = Path.Combine(legacyRoot, folder);
                if (!Directory.Exists(src)) continue;

                // A failed delete is only logged and the loop moves on to the next folder. The
                // copies under "production" are kept either way.
                try
                {
                    Directory.Delete(src, true);
                    Debug.Log($"[GameDataPathMigrator] Deleted legacy directory '{folder}'.");
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[GameDataPathMigrator] Failed to delete legacy directory '{folder}': {e.Message}");
                }
            }
        }

        /// <summary>
        /// Recursively copies a directory tree.
        /// </summary>
        private static void CopyDirectoryRecursive(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var dest = Path.Combine(destDir, Path.GetFileName(file));
                // With overwrite set to false, File.Copy throws if the destination file already
                // exists. Nothing here catches that, so the whole migration stops before anything
                // is deleted.
                File.Copy(file, dest, false); // Don't overwrite existing files
            }

            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                var destDirPath = Path.Combine(destDir, Path.GetFileName(dir));
                // Relative paths are kept, e.g. FileSys/a/b.txt becomes
                // production/FileSys/a/b.txt.
                CopyDirectoryRecursive(dir, destDirPath);
            }
        }

        /// <summary>
        /// Writes a marker file so we do not re-migrate on subsequent boots.
        /// </summary>
        private static void WriteMarker(string markerPath)
        {
            try
            {
                // Stores the current UTC time in round-trip "O" format. A failed write is logged
                // and not thrown.
                File.WriteAllText(markerPath, DateTime.UtcNow.ToString("O"));
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[GameDataPathMigrator] Failed to write migration marker: {e.Message}");
            }
        }
    }
}
