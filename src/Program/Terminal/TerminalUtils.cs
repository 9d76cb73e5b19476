/*
 * Parsing helpers for typed terminal input. One splits a line into a command word and the rest.
 * The other resolves a word to a command asset by its localized name or its aliases, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SODefinitions.TerminalSO;
using Utils;

namespace Program.Terminal
{
    public static class TerminalUtils
    {
        /// <summary>
        /// Runs of spaces collapse and case is kept: "  open   a  b" gives ("open", "a b"); blank
        /// input gives two empty strings.
        /// </summary>
        public static (string command, string rest) GetCommandString(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return (string.Empty, string.Empty);
            string[] parts = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return (string.Empty, string.Empty);
            return (parts[0], string.Join(" ", parts.Skip(1)));
        }


        /// <summary>
        /// Checks commands in list order, the localized name before the aliases, and returns the
        /// first hit; null or empty input and no match both return null.
        /// </summary>
        public static async UniTask<TerminalCommandSO> FindCommandByLocalizedInput(string input, List<TerminalCommandSO> availableCommands)
        {
            if (string.IsNullOrEmpty(input)) return null; 

            foreach (TerminalCommandSO commandSO in availableCommands)
            {
                if (await IsMatch(input, commandSO.cmdStringLocId)) return commandSO;
                List<string> commandAliases = await commandSO.GetCommandAliases();

                if (commandAliases.Count >= 1)
                {
                    // Aliases are compared as returned by GetCommandAliases, case-insensitively,
                    // without going through IsMatch.
                    if (commandAliases.Any((aliasId) => string.Equals(input, aliasId, System.StringComparison.OrdinalIgnoreCase))) return commandSO;
                }
            }

            return null;
        }

        private static async UniTask<bool> IsMatch(string input, string locId)
        {
            // A command with an empty loc ID never matches by name, though its aliases are still
            // checked.
            if (string.IsNullOrEmpty(locId)) return false;
            string localizedCommand = await LocalizationUtils.GetLocalizedTerminalString(locId);
            return string.Equals(input, localizedCommand, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
