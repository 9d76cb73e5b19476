/*
 * Rewrites the createdDate of every file reachable from the desktop directory for the Halibut user
 * into MM/dd/yyyy form. SanitizeAllDirectories walks folders breadth-first. For each folder it
 * reads the directory, normalizes dates in place, queues subfolders, and writes the directory back
 * only if a date changed. NormalizeDate tries the canonical format first, then the older formats,
 * and leaves values it cannot parse as they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Progress.Actions;
using StringConstants;
using UnityEngine;

namespace Progress
{
    /// <summary>
    /// Migrates createdDate fields across the filesystem from any known legacy format to MM/dd/yyyy.
    /// </summary>
    public class DateFormatMigrationAction : DEAction
    {
        public DEActionId ActionId => DEActionId.DateFormatMigration;
        public bool IsDebugIgnorable => true;

        private const string CanonicalDateFormat = "MM/dd/yyyy";

        /// <summary>
        /// TryParseExact tries these formats in order and takes the first that fits. For example,
        /// 03.04.2020 matches dd.MM.yyyy before MM.dd.yyyy, so it becomes 04/03/2020.
        /// </summary>
        private static readonly string[] SupportedDateFormats =
        {
            "MM/dd/yyyy",
            "M/d/yyyy",
            "dd.MM.yyyy",
            "d.M.yyyy",
            "MM.dd.yyyy",
            "dd/MM/yyyy",
            "d/M/yyyy",
            "dd-MM-yyyy",
            "yyyy-MM-dd",
            "yyyy/MM/dd",
            "MM-dd-yyyy"
        };

        public System.Collections.IEnumerator Execute()
        {
            yield return SanitizeAllDirectories(DEUser.Halibut).ToCoroutine();
            Debug.Log("[DateFormatMigration] Migration complete.");
        }

        private async UniTask SanitizeAllDirectories(DEUser user)
        {
            var visited = new HashSet<string>();
            var queue = new Queue<string>();
            queue.Enqueue(FileSysConstants.DesktopDirectory);

            while (queue.Count > 0)
            {
                var directoryId = queue.Dequeue();
                // HashSet.Add returns false for an ID already seen, so a folder reachable twice is
                // read and written only once.
                if (!visited.Add(directoryId)) continue;

                var directory = await FileIO.ReadDirectoryFromIDAsync(directoryId, user);
                if (directory == null)
                {
                    Debug.LogWarning($"[DateFormatMigration] Could not read directory '{directoryId}' — skipping.");
                    continue;
                }

                Debug.Log($"[DateFormatMigration] Sanitizing directory '{directoryId}'...");

                var dirty = false;
                for (var i = 0; i < directory.fileList.Count; i++)
                {
                    var file = directory.fileList[i];

                    if (!string.IsNullOrEmpty(file.createdDate))
                    {
                        var sanitized = NormalizeDate(file.createdDate);
                        if (sanitized != file.createdDate)
                        {
                            Debug.Log($"[DateFormatMigration] Fixing date in '{file.GetFilepath()}': '{file.createdDate}' -> '{sanitized}'");
                            file.createdDate = sanitized;
                            // DEFile is a value type, so file is a copy. The changed copy must be
                            // stored back, or the list keeps the old date.
                            directory.fileList[i] = file;
                            dirty = true;
                        }
                    }

                    if (file.type == DEFileType.folder)
                        queue.Enqueue(file.filename);
                }

                if (dirty)
                    await FileIO.WriteOnDirectoryAsync(directory, null, DEOSFileOperationType.FileWritten, user);
            }
        }

        private static string NormalizeDate(string raw)
        {
            // Strings that already parse as MM/dd/yyyy are returned untouched, with no
            // reformatting.
            if (DateTime.TryParseExact(raw, CanonicalDateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _))
                return raw;

            // For example, 2020-03-04 matches yyyy-MM-dd and comes out as 03/04/2020.
            if (DateTime.TryParseExact(raw, SupportedDateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
                return parsed.ToString(CanonicalDateFormat, System.Globalization.CultureInfo.InvariantCulture);

            Debug.LogWarning($"[DateFormatMigration] Unrecognized date format '{raw}' — leaving unchanged.");
            return raw;
        }
    }
}
