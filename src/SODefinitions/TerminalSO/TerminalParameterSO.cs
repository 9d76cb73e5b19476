/*
 * Describes a terminal command argument as an asset, with per-command output keys and action
 * containers. LocalizedTerminalParameter turns a comma-separated localized string into a list of
 * aliases and matches player input against them case-insensitively; GetMainAlias takes the first
 * alias without building the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Progress;
using Sirenix.OdinInspector;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;

namespace SODefinitions.TerminalSO
{
    [CreateAssetMenu(fileName = "TerminalParameterSO", menuName = "Terminal/Parameter", order = 1)]
    public class TerminalParameterSO : SerializedScriptableObject
    {
        [SerializeField] public string parameterID;
        /// <summary>
        /// Odin stores these dictionaries through SerializedScriptableObject; Unity's own
        /// serializer would not.
        /// </summary>
        [SerializeField] public Dictionary<TerminalCommandType, string> CommandOutputs;
        [SerializeField] public bool isCommandParameter;
        [SerializeField] public TerminalCommandSO commandSO;
        [SerializeField] public Dictionary<TerminalCommandType, ActionContainer> CommandActions;
    }
    
    public class LocalizedTerminalParameter
    {
        public readonly string ParameterId;
        public readonly IReadOnlyList<string> LocalizedAliases;
        private const char AliasSeparator = ',';

        public LocalizedTerminalParameter(string parameterId, string localizedParameter)
        {
            ParameterId = parameterId;
            LocalizedAliases = ParseAliases(localizedParameter);
        }

        public bool Matches(string input)
        {
            // Ordinal, case-insensitive and exact: "DOOR" matches "door", but "door " with a
            // trailing space does not, because the input is not trimmed.
            return LocalizedAliases.Any(t => t.Equals(input, StringComparison.OrdinalIgnoreCase));
        }

        private static List<string> ParseAliases(string localizedParameter)
        {
            var aliases = new List<string>();
            
            if (string.IsNullOrWhiteSpace(localizedParameter))
            {
                return aliases;
            }
            
            var splitAliases = localizedParameter.Split(AliasSeparator);
            
            aliases.AddRange(
                splitAliases
                    .Select(@alias => @alias.Trim())
                    .Where(trimmed => !string.IsNullOrEmpty(trimmed))
            );
            return aliases;
        }

        public static string GetMainAlias(string localizedParameter)
        {
            if (string.IsNullOrWhiteSpace(localizedParameter))
            {
                // Null or whitespace input is returned as it is, so null stays null.
                return localizedParameter;
            }
    
            int commaIndex = localizedParameter.IndexOf(AliasSeparator);
    
            if (commaIndex >= 0)
            {
                // "Door, gate" gives "Door"; a leading comma, as in ",door", gives an empty
                // string.
                return localizedParameter.Substring(0, commaIndex).Trim();
            }

            return localizedParameter.Trim();
        }
    }
}
