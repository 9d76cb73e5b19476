/*
 * Checks a typed "folder/file.res" path against a configured list of restorable entries and runs
 * that entry's success actions on a match. Each configured raw path is rebuilt into a localized,
 * diacritic-free form by localizing its folder and date parts. Input is compared
 * case-insensitively against the localized forms first and then against the raw paths. The
 * matching position picks a pair of consecutive actions from the success container, and both run
 * concurrently. Input in the wrong shape gets an invalid-path message instead.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using Files;
using Progress;
using SODefinitions;
using Puzzle = SODefinitions.Puzzle;
using TerminalSO = SODefinitions.TerminalSO;
using UnityEngine;
using Utils;

namespace Program.Terminal.CommandListeners
{
    public class ChronoRestoreCmdListener : ITerminalCommandListener
    {
        private readonly string promptOutputId;
        private readonly Puzzle.ActionContainer successActions;
        private readonly string noChronoFoundLocID;
        private readonly string invalidFilepathLocID;
        private readonly string successOutputID;
        /// <summary>
        /// Raw "folderId/name.ext" entries; a path's position here also selects its two actions in
        /// successActions.
        /// </summary>
        private readonly List<string> validEntryFilepaths;

        public ChronoRestoreCmdListener(string promptOutputId,
            Puzzle.ActionContainer successActions,
            string noChronoFoundID,
            string invalidFilepathID,
            string successOutputID,
            List<string> validEntryFilepaths)
        {
            this.promptOutputId = promptOutputId;
            this.successActions = successActions;
            this.noChronoFoundLocID = noChronoFoundID;
            this.invalidFilepathLocID = invalidFilepathID;
            this.successOutputID = successOutputID;
            this.validEntryFilepaths = validEntryFilepaths;
        }

        public string GetInputPromptPrefix()
        {
            return "CHR0N0> ";
        }

        public async UniTask<string> GetOutputPrompt()
        {
            return await LocalizationUtils.GetLocalizedTerminalString(TerminalSO.TerminalCommandType.Chrono, promptOutputId);
        }
        
        public UniTask OnListenerActivated(TerminalController terminal)
        {
            TerminalController = terminal;
            return UniTask.CompletedTask;
        }

        public TerminalController TerminalController { get; set; }
        
        /// <summary>
        /// Nothing is acquired on activation, so nothing needs releasing.
        /// </summary>
        public void OnListenerDeactivated() { /* no cleanup needed */ }

        public async UniTask<bool> HandleInput(string input)
        {
            // only match a single slash in the path
            var singleSlashPathPattern = @"^[^/\\ ]+/[^/\\ ]+\.res$";

            // The pattern requires exactly one '/', no backslashes or spaces, and a ".res" ending,
            // ignoring case; "logs/entry.res" passes, while "a/b/c.res" and "a b/c.res" fail.
            if (Regex.IsMatch(input, singleSlashPathPattern, RegexOptions.IgnoreCase))
            {
                var localizedPaths = new List<string>();
                
                // Adds exactly one entry per raw path, even on failure, so localizedPaths stays
                // index-aligned with validEntryFilepaths and restoreIndex means the same entry in
                // both lists.
                foreach (var rawPath in validEntryFilepaths)
                {
                    try
                    {
                        // Splits at the first slash; a path with no slash gives -1 here, Substring
                        // throws, and the catch keeps the raw path.
                        int slash    = rawPath.IndexOf('/');
                        string folderId =  rawPath.Substring(0, slash);
                        string datePart = rawPath.Substring(slash + 1);

                        // Splits at the last dot so only the final extension is kept apart, e.g.
                        // "a.b.res" gives name "a.b" and ext ".res"; with no dot the extension is
                        // empty.
                        int dot   = datePart.LastIndexOf('.');
                        string name = dot >= 0 ? datePart.Substring(0, dot) : datePart;
                        string ext  = dot >= 0 ? datePart.Substring(dot) : string.Empty;

                        string localizedFilename = LocalizationUtils.GetLocalizedChronologDate(name);

                        var dir = await FileIO.ReadDirectoryFromIDAsync(folderId, DEUser.NotSet);
                        string localizedFolderName = await LocalizationUtils.GetLocalizedFileNamesString(dir.folderLocKey);

                        // Diacritics are stripped from the stored path and from the input, so
                        // accented and unaccented spellings compare equal.
                        localizedPaths.Add(DesktopExplorerUtils.RemoveDiacritics(localizedFolderName + "/" + localizedFilename + ext));
                    }
                    catch (System.Exception)
                    {
                        // Any failure in the lookup or localization falls back to the raw path,
                        // which can still be matched below.
                        localizedPaths.Add(rawPath);
                    }
                }

                string normalizedInput = DesktopExplorerUtils.RemoveDiacritics(input);

                int restoreIndex = localizedPaths.FindIndex(s =>
                    string.Equals(s, normalizedInput, System.StringComparison.OrdinalIgnoreCase));

                // Only when no localized form matches are the raw configured paths tried, so
                // typing an untranslated path also works.
                if (restoreIndex == -1)
                {
                    restoreIndex = validEntryFilepaths.FindIndex(s =>
                        string.Equals(s, normalizedInput, System.StringComparison.OrdinalIgnoreCase));
                }

                // 2) Check if input is empty or bad
                if (string.IsNullOrWhiteSpace(input) || restoreIndex == -1)
                {
                    await PrintNoChronoFoundMessage(input);
                    return true;
                }

                // is is valid
                if (!string.IsNullOrEmpty(successOutputID))
                {
                    string chronoFoundMsg = await LocalizationUtils.GetLocalizedTerminalString(
                        TerminalSO.TerminalCommandType.Chrono,
                        successOutputID,
                        new List<object> { input });

                    await TerminalController.PrintOutput(chronoFoundMsg);
                }

                // play correct actions
                if (!successActions) return false;
                
                // Each entry owns two consecutive actions: entry 0 uses actions 0 and 1, and entry
                // 2 uses actions 4 and 5.
                int actionIndex = restoreIndex * 2;
                var action1 = successActions.actions[actionIndex].Execute()
                    .ToUniTask(DECoroutineRunner.Instance);
                var action2 = successActions.actions[actionIndex + 1].Execute()
                    .ToUniTask(DECoroutineRunner.Instance);
                            
                // Both actions are started before this await and run concurrently; the method
                // continues once both have finished.
                await UniTask.WhenAll(action1, action2);
               return false;
            }

            // REGEX was either not matching or regular input/echo or help
            await PrintInvalidFilepathMessage();
            // Returns true on this path and on the not-found path, and false only once a match has
            // been handled.
            return true;
        }

        /// <summary>
        /// Prints nothing when no not-found ID is configured; the typed input is passed as the
        /// message argument.
        /// </summary>
        private async UniTask PrintNoChronoFoundMessage(string input)
        {
            if (!string.IsNullOrEmpty(noChronoFoundLocID))
            {
                string chronoNotFoundMsg = await LocalizationUtils.GetLocalizedTerminalString(
                    TerminalSO.TerminalCommandType.Chrono,
                    noChronoFoundLocID,
                    new List<object> { input });

                await TerminalController.PrintOutput(chronoNotFoundMsg);
            }
        }

        private async UniTask PrintInvalidFilepathMessage()
        {
            if (!string.IsNullOrEmpty(invalidFilepathLocID))
            {
                string invalidPath = await LocalizationUtils.GetLocalizedTerminalString(
                    TerminalSO.TerminalCommandType.Chrono,
                    invalidFilepathLocID);
                await TerminalController.PrintOutput(invalidPath);
            }
        }
    }
}
