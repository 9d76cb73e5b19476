/*
 * String helpers for numbered placeholder substitution, wrapping comma-separated aliases in <cmd>
 * tags, and removing one pair of enclosing braces.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Matches only a whole string wrapped in one brace pair with no braces inside, so "{name}"
        /// yields "name" and "{a{b}}" is returned unchanged.
        /// </summary>
        private static readonly Regex SurroundingBracesRegex = new(@"^\{([^{}]*)\}$", RegexOptions.Compiled);

        public static string ReplaceArgs(this string input, string[] args)
        {
            for (var i = 0; i < args.Length; i++)
            {
                // Builds "{%1}" for i=0, so args[0] replaces every "{%1}" in the input.
                var placeholder = string.Format(@"{{%{0}}}", i + 1);
                input = input.Replace(placeholder, args[i]);
            }

            return input;
        }

        public static string FormatCommandAliases(this string aliases)
        {
            return string.Join(", ", aliases
                .Split(',')
                .Select(cmd => $"<cmd>{cmd.Trim()}</cmd>"));
        }

        public static string StripSurroundingBraces(this string word)
        {
            var match = SurroundingBracesRegex.Match(word);
            return match.Success ? match.Groups[1].Value : word;
        }
    }
}
