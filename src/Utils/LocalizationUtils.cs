/*
 * Resolves display text, dates and sprites for the currently selected Unity Localization locale.
 * Most public methods choose a string table and pass the key to one of two private lookups. The
 * table is a fixed name, or is derived from a software type, a terminal command type or an output
 * id. GetLocalizedStringNoArgs reads the stored entry text, while GetLocalizedStringWithArgs has
 * the string database format the entry with positional arguments. A missing table or entry is
 * logged and answered with the key itself rather than an empty string. The date helpers rebuild
 * the locale's short date pattern with two-digit day and month, and the sprite loaders read images
 * from a localized asset table.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Program;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.Core.Parsing;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Utils
{
    /// <summary>
    /// Stateless: the only fields are constant table names, so every result depends only on the
    /// arguments, the table contents and the globally selected locale, and methods can be called in
    /// any order.
    /// </summary>
    public static class LocalizationUtils
    {
        // Constants
        private const string OSAlertsTableReference = "OS_Alerts";
        /// <summary>
        /// Each constant names a string table collection that is looked up through
        /// LocalizationSettings.StringDatabase; if a collection is renamed, lookups against it log
        /// an error and return the raw key.
        /// </summary>
        private const string OSMiscTableReference = "OS_misc_contents";
        private const string NextRoomsDialoguesTableReference = "nextrooms_dialogues";
        private const string TerminalCommandOutputTableReference = "TerminalCommandOutput";
        private const string TerminalHelpCommandOutputTableReference = "TerminalHelpCommandOutput";
        private const string StorytellerLocalizationTable = "stp_contents";
        private const string FullScreenSequenceTableReference = "full_screen_sequences";
        private const string FileNamesTableReference = "file_names";
        private const string SoftwareTableReference = "Software";
        private const string ChronologTableReference = "chronolog_contents";
        private const string WebSurferTableReference = "Websurfer_contents";
        private const string CreditsTableReference = "Credits";
        /// <summary>
        /// This is an asset table, not a string table, and the sprite and sprite atlas loaders at
        /// the end of the class read from it.
        /// </summary>
        private const string IMAGE_ASSETS_TABLE = "ImageFiles";
        /// <summary>
        /// Compared case-insensitively with the second underscore-separated segment of an output
        /// id, to send Use, Look and Feel output to the generic tower command table.
        /// </summary>
        private const string GlobalTowerLocationString = "Tower";
        private const string TerminalTowerCommandOutputTableReference = "TerminalTowerCommandOutput";
        private const string TowerMainMenuTableReference = "";
        /// <summary>
        /// Serves the Outside, FirstFloor, SeventhFloor and TowerGuppy sections, and the tower room
        /// and Storyteller description helpers also read it directly.
        /// </summary>
        private const string TowerInteractablesTableReference = "TerminalTowerInteractables";
        private const string TerminalParameterTableReference = "TerminalParameters";

        /// <summary>
        /// The table wrappers here all split on the argument list in the same way. A null list
        /// reads the stored entry as is, while any non-null list, even an empty one, goes through
        /// the formatting lookup.
        /// </summary>
        public static async UniTask<string> GetLocalizedNotificationString(string id, IList<object> args = null)
        {
            if (args == null)
                return await GetLocalizedStringNoArgs(OSAlertsTableReference, id);

            return await GetLocalizedStringWithArgs(OSAlertsTableReference, id, args);
        }

        public static async UniTask<string> GetLocalizedChronologString(string id, IList<object> args = null)
        {
            if (args == null)
                return await GetLocalizedStringNoArgs(ChronologTableReference, id);

            return await GetLocalizedStringWithArgs(ChronologTableReference, id, args);
        }

        /// <summary>
        /// Credits keys never take arguments, so this wrapper always reads the stored entry without
        /// formatting.
        /// </summary>
        public static async UniTask<string> GetLocalizedCreditsString(string id)
        {
            return await GetLocalizedStringNoArgs(CreditsTableReference, id);
        }

        /// <summary>
        /// Declared as an extension on string, so a caller can write
        /// key.GetLocalizedWebSurferString() directly on the id.
        /// </summary>
        public static async UniTask<string> GetLocalizedWebSurferString(this string id, IList<object> args = null)
        {
            if (args == null) return await GetLocalizedStringNoArgs(WebSurferTableReference, id);

            return await GetLocalizedStringWithArgs(WebSurferTableReference, id, args);
        }
        
        public static async UniTask<string> GetLocalizedSoftwareString(string id, IList<object> args = null)
        {
            if (args == null) return await GetLocalizedStringNoArgs(SoftwareTableReference, id);

            return await GetLocalizedStringWithArgs(SoftwareTableReference, id, args);
        }
        
        public static async UniTask<string> GetLocalizedNextRoomsString(string id, IList<object> replacements = null)
        {
            if (replacements == null)
                return await GetLocalizedStringNoArgs(NextRoomsDialoguesTableReference, id);

            return await GetLocalizedStringWithArgs(NextRoomsDialoguesTableReference, id, replacements);
        }

        public static async UniTask<string> GetLocalizedFullScreenSequenceString(string id,
            IList<object> replacements = null)
        {
            if (replacements == null)
                return await GetLocalizedStringNoArgs(FullScreenSequenceTableReference, id);

            return await GetLocalizedStringWithArgs(FullScreenSequenceTableReference, id, replacements);
        }

        /// <summary>
        /// The input must match month-day-year exactly, so "03-07-2024" is always 7 March 2024
        /// whatever the locale, and any other shape makes ParseExact throw a FormatException.
        /// </summary>
        public static string GetLocalizedChronologDate(string chronlogDate)
        {
            DateTime date = DateTime.ParseExact(chronlogDate, "MM-dd-yyyy", CultureInfo.InvariantCulture);
            // The selected locale's code must be a culture that .NET recognises, because new
            // CultureInfo throws for an unknown name.
            CultureInfo culture = new CultureInfo(LocalizationSettings.SelectedLocale.Identifier.Code);
            string dateTimeFormat = culture.DateTimeFormat.ShortDatePattern;
            dateTimeFormat = EnsureLeadingZeros(dateTimeFormat);
            // Only slashes in the formatted text become dashes. With a short pattern of
            // "M/d/yyyy", padding gives "MM/dd/yyyy", which produces "03/07/2024" and then
            // "03-07-2024". A culture that separates with dots keeps its dots.
            return date.ToString(dateTimeFormat, culture).Replace("/", "-");
        }

        /// <summary>
        /// Same flow as the Chronolog date but with a two-digit year, so "03-07-24" takes its
        /// century from the invariant calendar's two-digit-year rule before it is reformatted in
        /// the locale's pattern.
        /// </summary>
        public static string GetLocalizedRoomieDate(string roomieDate)
        {
            DateTime date = DateTime.ParseExact(roomieDate, "MM-dd-yy", CultureInfo.InvariantCulture);
            CultureInfo culture = new CultureInfo(LocalizationSettings.SelectedLocale.Identifier.Code);
            string dateTimeFormat = culture.DateTimeFormat.ShortDatePattern;
            dateTimeFormat = EnsureLeadingZeros(dateTimeFormat);
            return date.ToString(dateTimeFormat, culture).Replace("/", "-");
        }

        public static string GetLocalizedFileDate(string fileDate)
        {
            // Slashes are turned into dashes before parsing, so both "03/07/2024" and "03-07-2024"
            // are accepted. Unlike the Chronolog and roomie helpers, the output keeps the
            // culture's own separator.
            DateTime date = DateTime.ParseExact(fileDate.Replace('/', '-'), "MM-dd-yyyy", CultureInfo.InvariantCulture);
            CultureInfo culture = new CultureInfo(LocalizationSettings.SelectedLocale.Identifier.Code);
            string dateTimeFormat = EnsureLeadingZeros(culture.DateTimeFormat.ShortDatePattern);
            return date.ToString(dateTimeFormat, culture);
        }

        public static bool TryParsePersistedDateTime(string value, out DateTime result)
        {
            // Null or empty input skips the parser and returns false with result set to
            // default(DateTime).
            if (string.IsNullOrEmpty(value))
            {
                result = default;
                return false;
            }

            // Parsing uses invariant rules, so the outcome does not depend on the player's locale.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// Pads day and month, so 7 March 2024 in a culture with pattern "d.M.yyyy" becomes
        /// "07.03.2024".
        /// </summary>
        public static string GetLocalizedDateShortDate(DateTime datetime)
        {
            CultureInfo culture = new CultureInfo(LocalizationSettings.SelectedLocale.Identifier.Code);
            string dateTimeFormat = culture.DateTimeFormat.ShortDatePattern;
            dateTimeFormat = EnsureLeadingZeros(dateTimeFormat);
            return datetime.ToString(dateTimeFormat, culture);
        }

        public static string GetLocalizedDateShortDateTime(DateTime datetime)
        {
            CultureInfo culture = new CultureInfo(LocalizationSettings.SelectedLocale.Identifier.Code);
            string dateTimeFormat = culture.DateTimeFormat.ShortDatePattern;
            // The date part follows the padded locale pattern with a fixed 24-hour time appended,
            // so "MM/dd/yyyy HH:mm" gives "03/07/2024 14:05".
            dateTimeFormat = EnsureLeadingZeros(dateTimeFormat);
            // Return final format combining date and time in invariant culture
            return datetime.ToString(dateTimeFormat + " HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pads single-letter day and month specifiers to two digits, so "M/d/yyyy" becomes
        /// "MM/dd/yyyy". The lookarounds leave existing runs such as "dd", "ddd" or "MM" untouched.
        /// </summary>
        private static string EnsureLeadingZeros(string pattern)
        {
            // Only replace single d/M that appear as standalone specifiers (not part of "dd" or "MM")
            pattern = Regex.Replace(pattern, @"(?<!d)d(?!d)", "dd");
            // The match is case-sensitive, so lowercase m (minutes) is never widened by this step.
            pattern = Regex.Replace(pattern, @"(?<!M)M(?!M)", "MM");
            return pattern;
        }

        public static async UniTask<string> GetLocalizedFileNamesString(string id, IList<object> replacements = null)
        {
            if (replacements == null)
                return await GetLocalizedStringNoArgs(FileNamesTableReference, id);

            return await GetLocalizedStringWithArgs(FileNamesTableReference, id, replacements);
        }

        public static async UniTask<string> GetLocalizedOSString(string id, IList<object> replacements = null)
        {
            if (replacements == null)
                return await GetLocalizedStringNoArgs(OSMiscTableReference, id);

            return await GetLocalizedStringWithArgs(OSMiscTableReference, id, replacements);
        }

        /// <summary>
        /// Only Storyteller maps to a table here, and any other software type throws
        /// ArgumentOutOfRangeException before any lookup runs.
        /// </summary>
        public static async UniTask<string> GetSoftwareLocalizedString(Program.DESoftwareType softwareType, string id,
            IList<object> replacements = null)
        {
            string softwareRef;
            switch (softwareType)
            {
                case Program.DESoftwareType.Storyteller:
                    softwareRef = StorytellerLocalizationTable;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(softwareType), softwareType, null);
            }

            return await GetSoftwareLocalizedString(softwareRef, id, replacements);
        }

        /// <summary>
        /// All title keys live in the Software table. StorytellerSourceCode reuses the NotePage
        /// title key, so both show the same localized title, and unlisted types throw.
        /// </summary>
        public static async UniTask<string> GetLocalizedSoftwareName(DESoftwareType softwareType)
        {
            string softwareLocalizationId;
            switch (softwareType)
            {
                case Program.DESoftwareType.ImageViewer:
                    softwareLocalizationId = "ImageViewer_Title";
                    break;
                case Program.DESoftwareType.NotePage:
                    softwareLocalizationId = "NotePage_Title";
                    break;
                case Program.DESoftwareType.Sketchy:
                    softwareLocalizationId = "Sketchy_Title";
                    break;
                case Program.DESoftwareType.Chronolog:
                    softwareLocalizationId = "Chronolog_Title";
                    break;
                case Program.DESoftwareType.Storyteller:
                    softwareLocalizationId = "StoryTeller_Title";
                    break;
                case Program.DESoftwareType.StorytellerSourceCode:
                    softwareLocalizationId = "NotePage_Title";
                    break;
                case Program.DESoftwareType.Browser:
                    softwareLocalizationId = "WebSurfer_Title";
                    break;
                case Program.DESoftwareType.ColorLens:
                    softwareLocalizationId = "ColorLens_Title";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(softwareType), softwareType, null);
            }

            return await GetLocalizedStringNoArgs(SoftwareTableReference, softwareLocalizationId);
        }

        /// <summary>
        /// Takes a table name directly; the enum overload above resolves its table and then ends up
        /// here.
        /// </summary>
        public static async UniTask<string> GetSoftwareLocalizedString(string tableReference, string id,
            IList<object> replacements = null)
        {
            if (replacements == null) return await GetLocalizedStringNoArgs(tableReference, id);

            return await GetLocalizedStringWithArgs(tableReference, id, replacements);
        }

        /// <summary>
        /// Picks the output table from the command type and then looks up outputID in it. Help
        /// commands use the help table and movement and story commands use the tower table. Use,
        /// Look and Feel use a table derived from outputID, and system commands use the general
        /// output table.
        /// </summary>
        public static async UniTask<string> GetLocalizedTerminalString(TerminalSO.TerminalCommandType commandType,
            string outputID, IList<object> args = null)
        {
            string commandTableRef;
            switch (commandType)
            {
                case TerminalSO.TerminalCommandType.Help:
                case TerminalSO.TerminalCommandType.Morehelp:
                    commandTableRef = TerminalHelpCommandOutputTableReference;
                    break;
                case TerminalSO.TerminalCommandType.InitTower:
                case TerminalSO.TerminalCommandType.Back:
                case TerminalSO.TerminalCommandType.Go:
                case TerminalSO.TerminalCommandType.Start:
                case TerminalSO.TerminalCommandType.Story:
                case TerminalSO.TerminalCommandType.Turn:
                case TerminalSO.TerminalCommandType.DEPRECATED_Turnright:
                case TerminalSO.TerminalCommandType.DEPRECATED_MoveForward:
                case TerminalSO.TerminalCommandType.InterludeHijack1:
                case TerminalSO.TerminalCommandType.InterludeHijack2:
                case TerminalSO.TerminalCommandType.Confront:
                case TerminalSO.TerminalCommandType.Exit:
                case TerminalSO.TerminalCommandType.FakeLeft:
                case TerminalSO.TerminalCommandType.FakeRight:
                    commandTableRef = TerminalTowerCommandOutputTableReference;
                    break;
                case TerminalSO.TerminalCommandType.Use:
                case TerminalSO.TerminalCommandType.Look:
                case TerminalSO.TerminalCommandType.Feel:
                    // An id whose second segment is "Tower" resolves to the tower command output
                    // table, while a segment naming a mapped tower section resolves to the
                    // interactables table.
                    commandTableRef = GetLocalizationTableForTowerSection(outputID);
                    break;

                // Unique case for the returned CommandOP's since they are not linked to a tower location.
                case TerminalSO.TerminalCommandType.Unknown:
                case TerminalSO.TerminalCommandType.Bootcopy:
                case TerminalSO.TerminalCommandType.Yell:
                case TerminalSO.TerminalCommandType.Chant:
                case TerminalSO.TerminalCommandType.Uninstall:
                case TerminalSO.TerminalCommandType.Clear:
                case TerminalSO.TerminalCommandType.Time:
                case TerminalSO.TerminalCommandType.Chrono:
                case TerminalSO.TerminalCommandType.DEAnalysisPwd:
                case TerminalSO.TerminalCommandType.DEAnalysis:
                case TerminalSO.TerminalCommandType.AdminRedactedAnalysis:
                case TerminalSO.TerminalCommandType.MaxRedactedAnalysis:
                case TerminalSO.TerminalCommandType.HalibutRedactedAnalysis:
                case TerminalSO.TerminalCommandType.MaxAdminUnlock:
                case TerminalSO.TerminalCommandType.AdminDEInstaller:
                    commandTableRef = TerminalCommandOutputTableReference;
                    break;
                // Any command type not listed above throws before a lookup is attempted.
                default:
                    throw new ArgumentOutOfRangeException(nameof(commandType), commandType, null);
            }

            if (args == null)
                return await GetLocalizedStringNoArgs(commandTableRef, outputID);


            return await GetLocalizedStringWithArgs(commandTableRef, outputID, args);
        }

        /// <summary>
        /// The key comes from the parameter's command definition, so both the parameter and its
        /// commandSO must be set for the member access to succeed.
        /// </summary>
        public static async UniTask<string> GetCommandAliasLocalizedString(
            TerminalSO.TerminalParameterSO terminalParameter)
        {
            return await GetLocalizedStringNoArgs(TerminalCommandOutputTableReference,
                terminalParameter.commandSO.cmdAliasLocId);
        }

        public static async UniTask<string> GetFormattedTerminalCommandAliasString(
            TerminalSO.TerminalParameterSO terminalParameter, string commandAliasLocalizedArg)
        {
            if (!terminalParameter)
                Debug.LogError(
                    "LocalizationUtils.GetLocalizedTerminalCommandAliasString - Fetching command alias string without a TerminalParameterSO");

            if (!terminalParameter.commandSO)
                Debug.LogError(
                    "LocalizationUtils.GetLocalizedTerminalCommandAliasString - Fetching command alias string from parameter without a configured CommandSO");

            // Only commandAliasLocalizedArg shapes the output. It is formatted and passed as the
            // single positional argument of the help table's CMD_Base_Aliases entry.
            string parameterAliasesLabel = commandAliasLocalizedArg.FormatCommandAliases();
            return await GetLocalizedStringWithArgs(TerminalHelpCommandOutputTableReference,
                "CMD_Base_Aliases",
                new object[]
                {
                    parameterAliasesLabel
                });
        }

        /// <summary>
        /// The key is the string that TerminalCommandHelper returns for the command type, read with
        /// no arguments from the general command output table.
        /// </summary>
        public static async UniTask<string> GetLocalizedTerminalCommandString(
            TerminalSO.TerminalCommandType commandType)
        {
            return await GetLocalizedStringNoArgs(TerminalCommandOutputTableReference,
                SODefinitions.TerminalSO.TerminalCommandHelper.GetTerminalCommandString(commandType));
        }

        /// <summary>
        /// A call with a single argument binds to this overload rather than the one below, because
        /// C# prefers the candidate that needs no default value. Both overloads read the same
        /// table.
        /// </summary>
        public static async UniTask<string> GetLocalizedTerminalString(string id)
        {
            return await GetLocalizedStringNoArgs(TerminalCommandOutputTableReference, id);
        }

        public static async UniTask<string> GetLocalizedGenericTerminalString(string id)
        {
            // Unlike the overloads around it, this reads from the tower command output table.
            return await GetLocalizedStringNoArgs(TerminalTowerCommandOutputTableReference, id);
        }

        public static async UniTask<string> GetLocalizedTerminalString(string id, IList<object> replacements = null)
        {
            if (replacements == null)
                return await GetLocalizedStringNoArgs(TerminalCommandOutputTableReference, id);

            return await GetLocalizedStringWithArgs(TerminalCommandOutputTableReference, id, replacements);
        }

        /// <summary>
        /// Derives the table for Use, Look and Feel output from the second underscore-separated
        /// segment of the id. With fewer than two segments it logs and returns an empty table name.
        /// The text "Tower" in any case selects the generic tower table, and any other segment is
        /// resolved to a tower section and mapped.
        /// </summary>
        private static string GetLocalizationTableForTowerSection(string outputId)
        {
            string[] split = outputId.Split('_');

            if (split.Length < 2)
            {
                Debug.LogError("Error - LocalizationUtils.GetLocalizationTableForTowerSection " +
                               "invalid outputID format " + outputId);
                return "";
            }

            // Unique format, fetched from global isntead of specific tower location.
            if (GlobalTowerLocationString.Equals(split[1], StringComparison.OrdinalIgnoreCase))
            {
                return TerminalTowerCommandOutputTableReference;
            }

            // Runs before the "Any" check, so the reflection lookup happens for that segment too
            // and its result is then overwritten.
            Program.Tower.DETowerSection towerSection = GetTowerSection(split[1]);
            // Exception for the weird ANY_PrintToTerminal case.
            if (split[1] == "Any")
            {
                // Unlike the "Tower" check, this comparison is case-sensitive, so only exactly
                // "Any" is routed through Outside to the interactables table.
                towerSection = Program.Tower.DETowerSection.Outside;
            }

            // Any section value without a case here throws ArgumentOutOfRangeException instead of
            // returning a table.
            switch (towerSection)
            {
                case Program.Tower.DETowerSection.MainMenu:
                    return TowerMainMenuTableReference;
                case Program.Tower.DETowerSection.Unknown:
                    Debug.LogError("Error - LocalizationUtils.GetLocalizationTableForTowerSection " +
                                   "unable to find a tower section on lookupfor outputID " + outputId);
                    return "";
                case Program.Tower.DETowerSection.Outside:
                case Program.Tower.DETowerSection.FirstFloor:
                case Program.Tower.DETowerSection.SeventhFloor:
                case Program.Tower.DETowerSection.TowerGuppy:
                    return TowerInteractablesTableReference;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static async UniTask<string> GetLocalizedTowerRoomString(string id, IList<object> args = null)
        {
            if (args == null)
            {
                return await GetLocalizedStringNoArgs(TowerInteractablesTableReference, id);
            }

            return await GetLocalizedStringWithArgs(TowerInteractablesTableReference, id, args);
        }

        public static async UniTask<string> GetLocalizedTerminalParameterString(string paramId)
        {
            // The result is upper-cased with the current culture's rules, and that includes the
            // raw key returned when the lookup falls back.
            string result = await GetLocalizedStringNoArgs(TerminalParameterTableReference, paramId);
            return result.ToUpper();
        }

        public static async UniTask<string> GetMainLocalizedTerminalParameterString(string paramId)
        {
            // The upper-cased localized parameter text is handed to GetMainAlias, and whatever
            // that returns is the result.
            return TerminalSO.LocalizedTerminalParameter.GetMainAlias(await GetLocalizedTerminalParameterString(paramId));
        }

        public static async UniTask<string> GetLocalizedStorytellerTowerInteractionDescriptionString(string id)
        {
            // An empty id returns a single space without any lookup. A null args list still goes
            // through the formatting lookup, not the stored-entry read.
            if (id == "") return " ";

            return await GetLocalizedStringWithArgs(TowerInteractablesTableReference, id, null);
        }

        /// <summary>
        /// Returns the entry text as stored, without argument formatting. A null or whitespace id
        /// returns the marker "BAD_LOCALIZATION_KEY". A missing table, a missing entry or a blank
        /// value returns the id itself, so the key appears on screen instead of nothing.
        /// </summary>
        private static async UniTask<string> GetLocalizedStringNoArgs(string tableReference, string id)
        {
            if (id.IsNullOrWhitespace())
            {
                Debug.LogWarning($"Cannot Find: {id} in table {tableReference}.");
                return "BAD_LOCALIZATION_KEY";
            }

            StringTable stringTable =
                await LocalizationSettings.StringDatabase.GetTableAsync(new TableReference(tableReference));

            // Uses Unity object truthiness, so a null or destroyed table counts as missing.
            if (!stringTable)
            {
                Debug.LogError($"[Localization] Table '{tableReference}' not found.");
                return id;
            }

            // GetEntry yields null for an unknown key, so the pattern match fails and the id is
            // returned.
            if (!(stringTable.GetEntry(id) is StringTableEntry entry))
            {
                Debug.LogWarning($"[Localization] Entry '{id}' not found in table '{tableReference}'.");
                return id;
            }

            return entry.Value.IsNullOrWhitespace() ? id : entry.Value;
        }

        /// <summary>
        /// Has the string database format the entry with positional arguments ({0}, {1}) and apply
        /// the project's locale fallback settings. A null result logs a warning and returns the id.
        /// Any exception caught while loading or formatting is logged and also answered with the
        /// id.
        /// </summary>
        private static async UniTask<string> GetLocalizedStringWithArgs(string tableReference, string id,
            IList<object> args)
        {
            try
            {
                AsyncOperationHandle<string> handle =
                    LocalizationSettings.StringDatabase.GetLocalizedStringAsync(tableReference, id, args,
                        fallbackBehavior: FallbackBehavior.UseProjectSettings);
                // Awaiting the handle's task is where load or formatting exceptions surface, and
                // the catch below turns them into the id.
                string localizedValue = await handle.Task;

                if (localizedValue == null)
                {
                    Debug.LogWarning($"[Localization] Entry '{id}' not found in table '{tableReference}'.");
                    return id;
                }

                return localizedValue;
            }
            catch (Exception e)
            {
                Debug.LogError(
                    $"[Localization] Failed to load '{id}' from table '{tableReference}'. Exception: {e}");
                return id;
            }
        }

        /// <summary>
        /// Wraps the dictionary as the single argument, so placeholders in the entry can name its
        /// keys. The formatted text then goes through NormalizeWhitespace, a step the positional
        /// variant does not take.
        /// </summary>
        private static async UniTask<string> GetLocalizedStringWithNamedArgs(string tableReference, string id,
            IDictionary<string, object> namedArgs)
        {
            try
            {
                AsyncOperationHandle<string> handle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
                    tableReference, id, new object[] { namedArgs },
                    fallbackBehavior: FallbackBehavior.UseProjectSettings);
                string localizedValue = await handle.Task;

                if (localizedValue == null)
                {
                    Debug.LogWarning($"[Localization] Entry '{id}' not found in table '{tableReference}'.");
                    return id;
                }

                return NormalizeWhitespace(localizedValue);
            }
            catch (Exception e)
            {
                Debug.LogError(
                    $"[Localization] Failed to load '{id}' from table '{tableReference}'. Exception: {e}");
                return id;
            }
        }

        /// <summary>
        /// Finds the enum member whose EnumMember attribute Value equals the text, ignoring case.
        /// Fields without the attribute, such as the enum's backing value field, are filtered out.
        /// When nothing matches, FirstOrDefault yields the enum's zero value.
        /// </summary>
        private static Program.Tower.DETowerSection GetTowerSection(string towerSectionString)
        {
            return typeof(Program.Tower.DETowerSection)
                .GetFields()
                .Select(field => new
                    { field, attribute = field.GetCustomAttribute<EnumMemberAttribute>() })
                .Where(a =>
                    a.attribute != null &&
                    a.attribute.Value.Equals(towerSectionString, StringComparison.OrdinalIgnoreCase))
                .Select(a => (Program.Tower.DETowerSection)a.field.GetValue(null))
                .FirstOrDefault();
        }

        /// <summary>
        /// Normalize whitespace issues in localized strings (removes double spaces, spaces before punctuation, etc.)
        /// </summary>
        private static string NormalizeWhitespace(string input)
        {
            // Remove multiple spaces
            string normalized = Regex.Replace(input, @"\s+", " ");
    
            // Remove space before punctuation (comma, period, exclamation, question mark, etc.)
            normalized = Regex.Replace(normalized, @"\s+([.,!?;:])", "$1");
    
            // Ensure single space after punctuation if there's text following
            normalized = Regex.Replace(normalized, @"([.,!?;:])\s*", "$1 ");
    
            // Trim any leading/trailing whitespace
            normalized = normalized.Trim();
    
            // Tracing "Hi ,  there!Bye ": collapsing gives "Hi , there!Bye ", removing the space
            // before the comma gives "Hi, there!Bye ", spacing after punctuation gives "Hi, there!
            // Bye ", and trimming gives "Hi, there! Bye". Newlines and tabs are collapsed into
            // spaces too.
            return normalized;
        }

        /// <summary>
        /// Requests one sprite for the current locale from the image asset table. Once the handle
        /// completes, any status other than Succeeded is logged and answered with null.
        /// </summary>
        public static async UniTask<Sprite> LoadLocalizedSpriteAsync(string localizationKey)
        {
            // Get the localized sprite asset reference
            AsyncOperationHandle<Sprite> loadOperation =
                LocalizationSettings.AssetDatabase.GetLocalizedAssetAsync<Sprite>(IMAGE_ASSETS_TABLE, localizationKey);

            // Wait until the operation completes
            await loadOperation.ToUniTask();

            if (loadOperation.Status == AsyncOperationStatus.Succeeded)
            {
                return loadOperation.Result;
            }
            else
            {
                Debug.LogError($"Failed to load localized sprite with key: {localizationKey}");
                return null;
            }
        }

        /// <summary>
        /// Loads a SpriteAtlas for the key and returns all of its sprites. A completed handle that
        /// did not succeed and a succeeded handle with no atlas both reach the same error log and
        /// null return.
        /// </summary>
        public static async UniTask<Sprite[]> LoadAllLocalizedSpritesAsync(string localizationKey)
        {
            // Get the localized sprite asset reference
            AsyncOperationHandle<SpriteAtlas> loadOperation =
                LocalizationSettings.AssetDatabase.GetLocalizedAssetAsync<SpriteAtlas>(IMAGE_ASSETS_TABLE,
                    localizationKey);

            // Wait until the operation completes
            await loadOperation.ToUniTask();

            if (loadOperation.Status == AsyncOperationStatus.Succeeded)
            {
                SpriteAtlas result = loadOperation.Result;
                if (result)
                {
                    // GetSprites fills the array it is given, so the array is pre-sized to the
                    // atlas's sprite count, and an atlas with no sprites gives an empty array.
                    Sprite[] sprites = new Sprite[result.spriteCount];
                    result.GetSprites(sprites);
                    return sprites;
                }
            }

            Debug.LogError($"Failed to load sprite sheet with key: {localizationKey}");
            return null;
        }

        /// <summary>
        /// Starts every load before awaiting any of them. WhenAll then returns the sprites in the
        /// same order as the keys, and an empty key array gives an empty result.
        /// </summary>
        public static async UniTask<Sprite[]> LoadLocalizedSpritesAsync(string[] localizationKeys)
        {
            UniTask<Sprite>[] loadTasks = new UniTask<Sprite>[localizationKeys.Length];

            for (int i = 0; i < localizationKeys.Length; i++)
            {
                loadTasks[i] = LoadLocalizedSpriteAsync(localizationKeys[i]);
            }

            return await UniTask.WhenAll(loadTasks);
        }
    }
}
