/*
 * Turns a parsed terminal command into localized printed output and runs the actions attached to
 * it. SetCurrentValidParameters must be awaited first. It stores the parameter assets for the
 * current terminal plus each command's help parameter, and pairs each with its localized text so
 * typed arguments can be matched back to an ID. InterpretCommand then takes the first word of the
 * arguments and resolves it to a parameter. It picks the empty, wrong or matching output ID,
 * prints it, and runs the command's base actions (not on a wrong argument). For a matched
 * parameter it also runs the parameter's own actions, then raises a terminal event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Event;
using Progress;
using Sirenix.Utilities;
using SODefinitions.Puzzle;
using SODefinitions.TerminalSO;
using UnityEngine;
using Utils;

namespace Program.Terminal
{
    /// <summary>
    /// Determines what output gets sent to terminal based on input
    /// </summary>
    public class TerminalInterpreter : MonoBehaviour
    {
        /// <summary>
        /// Number of commands help lists before it appends moreHelpCmdSO; morehelp lists the rest
        /// from this index on. With 5 listable commands and a limit of 3, help shows 3 plus the
        /// morehelp entry and morehelp shows the remaining 2.
        /// </summary>
        [SerializeField] private int helpCommandOutputLimit = 3;
        [SerializeField] private TerminalController terminalController;
        [SerializeField] private TerminalCommandSO moreHelpCmdSO;
        /// <summary>
        /// Set by SetCurrentValidParameters and read by every argument lookup, so that call must
        /// have completed before InterpretCommand or GetParameterIDFromLocalizedParameterString
        /// runs.
        /// </summary>
        private List<TerminalParameterSO> currentTerminalParameters;
        /// <summary>
        /// One entry per item in currentTerminalParameters, holding its ID and localized string in
        /// the same order.
        /// </summary>
        private List<LocalizedTerminalParameter> currentLocalizedParameters;

        /// <summary>
        /// An empty output ID returns an empty string without any lookup. For the help command,
        /// when FetchHelpAliases yields a non-blank alias line, it is appended after a newline
        /// below the localized help text; otherwise only the localized text is returned.
        /// </summary>
        private async Task<string> GetLocalizedInterpreterText(TerminalCommandType commandType, string outputId, IList<object> args = null, TerminalParameterSO helpParam = null)
        {
            if (outputId == string.Empty) return "";

            if (commandType == TerminalCommandType.Help)
            {
                string commandAliasOutput = await FetchHelpAliases(commandType, helpParam);
                if (!commandAliasOutput.IsNullOrWhitespace()) return await LocalizationUtils.GetLocalizedTerminalString(commandType, outputId, args) + "\n" + commandAliasOutput;
            }

            return await LocalizationUtils.GetLocalizedTerminalString(commandType, outputId, args);
        }

        /// <summary>
        /// Returns an empty string when there is no help parameter, it has no command asset, or
        /// that command has a blank alias loc ID, so GetLocalizedInterpreterText then shows no
        /// alias line.
        /// </summary>
        private async UniTask<string> FetchHelpAliases(TerminalCommandType commandType, TerminalParameterSO helpParam)
        {
            if (!helpParam || !helpParam.commandSO || helpParam.commandSO.cmdAliasLocId.IsNullOrWhitespace()) return "";

            string initialAliasString = await LocalizationUtils.GetCommandAliasLocalizedString(helpParam);
            if (initialAliasString == helpParam.commandSO.cmdAliasLocId) return ""; // alias string exists but no aliases have been fetched yet, do not show

            return await LocalizationUtils.GetFormattedTerminalCommandAliasString(helpParam, initialAliasString); // aliases have been fetched, show "Can be used as: A / B / C"
        }

        /// <summary>
        /// Resolves the typed argument to a parameter asset for this command. It returns the asset
        /// with its output ID when the parameter has an output for the command. It returns the
        /// asset with an empty output when the parameter only has an action for the command. It
        /// returns null when nothing matches or the parameter supports neither.
        /// </summary>
        private TerminalParameterSO ValidCommandParameterExists(TerminalCommandType command, string inputParameter, out string output)
        {
            LocalizedTerminalParameter localizedParameter = currentLocalizedParameters.FirstOrDefault((x) => x.Matches(inputParameter));
            // The null check sits inside the lambda so an unmatched argument yields null instead
            // of throwing; if several assets share an ID, the first one in the list wins.
            TerminalParameterSO parameterSO = currentTerminalParameters.FirstOrDefault((x) => localizedParameter != null && x.parameterID == localizedParameter.ParameterId);

            if (!parameterSO)
            {
                output = null;
                return null;
            }

            // An output entry takes precedence over an action entry: when both exist, the output
            // ID is returned here.
            if (parameterSO.CommandOutputs.TryGetValue(command, out output))
            {
                return parameterSO;
            }

            // The null-conditional plus "== true" treats a missing action dictionary the same as
            // no action for this command.
            if (parameterSO.CommandActions?.TryGetValue(command, out _) == true)
            {
                output = ""; // we use this for EDGE CASE TERMIANLS where parameters can trigger actions without needing output (such as reload)
                return parameterSO;
            }

            return null;
        }

        /// <summary>
        /// Appends each command's non-null helpParameterSO after the given parameters so arguments
        /// like the name of another command resolve for help.
        /// </summary>
        public async UniTask SetCurrentValidParameters(List<TerminalCommandSO> currentCommands, List<TerminalParameterSO> parameterList)
        {
            List<TerminalParameterSO> parameterHelpList = currentCommands.Select(x => x.helpParameterSO).Where(helpParam => helpParam).ToList();
            List<TerminalParameterSO> fullParameterList = parameterList.Concat(parameterHelpList).ToList();
            currentTerminalParameters = fullParameterList;

            // All parameter strings are localized concurrently; WhenAll returns results in input
            // order, so index i here matches index i of currentTerminalParameters.
            LocalizedTerminalParameter[] localizedParameters = await UniTask.WhenAll(currentTerminalParameters.Select(async (x) => {
                string localizedString = await LocalizationUtils.GetLocalizedTerminalParameterString(x.parameterID);
                return new LocalizedTerminalParameter(x.parameterID, localizedString);
            }).ToList());

            currentLocalizedParameters = localizedParameters.ToList();
        }

        /// <summary>
        /// When isTowerNavigationOverride is true and the argument is valid, output and base
        /// actions still run, but parameter actions and the final event are skipped.
        /// </summary>
        public async UniTask InterpretCommand(TerminalCommand command, bool isTowerNavigationOverride = false)
        {
            // Only the first word counts and it is lower-cased, so "Open Docs now" becomes "open".
            string argument = GetArgument(command.Arguments);
            // Looked up before branching because its result also feeds the event sent at the end,
            // including in the empty-argument branch.
            TerminalParameterSO validParameter = ValidCommandParameterExists(command.CommandType, argument, out string outputID);

            // No argument supplied
            if (argument == string.Empty)
            {
                // Morehelp without any further commands prints the "no help commands" output
                List<TerminalCommandSO> moreHelpCommands = GetMoreHelpCommands();
                // In the non-morehelp case the command's empty-argument output ID is formatted
                // with GetCommandOutputArgument, for example the help listing built from the
                // current commands.
                string output = command.CommandType == TerminalCommandType.Morehelp && moreHelpCommands.Count == 0
                                ? await ConstructHelpOutput(null)
                                : await GetLocalizedInterpreterText(command.CommandType, command.CommandSO.GetEmptyArgumentOutputID(), await GetCommandOutputArgument(command.CommandType));

                // PrintOutputAndResetPrompt is async void and not awaited, so the base actions
                // start without waiting for printing to finish.
                PrintOutputAndResetPrompt(output);
                await RunBaseCommandActions(command.CommandSO);
            }
            // Invalid/Wrong argument
            else if (!validParameter)
            {
                // The typed argument (or the current time for Time) is passed as the format value,
                // and no actions run for a wrong argument.
                string wrongOutput = await GetLocalizedInterpreterText(command.CommandType, command.CommandSO.wrongArgumentOutputID, GetCommandParameterOutputArgument(command.CommandType, argument, true));
                PrintOutputAndResetPrompt(wrongOutput);
            }
            else
            {
                string argumentOutput = await GetLocalizedInterpreterText(command.CommandType, outputID, GetCommandParameterOutputArgument(command.CommandType, argument), validParameter);
                PrintOutputAndResetPrompt(argumentOutput);
                await RunBaseCommandActions(command.CommandSO);

                // Returning here also skips the DETerminalEvent sent at the end of the method.
                if (isTowerNavigationOverride) return; // HACK: Do not trigger nav actions when explicitly overriding (talking to navigation terminal listeners)

                await RunCommandParameterActions(command.CommandType, validParameter);
            }

            // Sent for empty, wrong and matched arguments alike; the parameter ID is an empty
            // string whenever no parameter matched.
            DETerminalEvent.Sender.SendInterpretedValidCommand(command.CommandType, validParameter ? validParameter.parameterID : "");
        }

        /// <summary>
        /// Uses the same localized matching as ValidCommandParameterExists. Null or empty input is
        /// returned unchanged, and no match logs a warning and returns an empty string.
        /// </summary>
        public string GetParameterIDFromLocalizedParameterString(string parameterString)
        {
            if (string.IsNullOrEmpty(parameterString)) return parameterString;
            LocalizedTerminalParameter localizedTerminalParameter = currentLocalizedParameters.FirstOrDefault((x) => x.Matches(parameterString));
            if (localizedTerminalParameter?.ParameterId != null) return localizedTerminalParameter.ParameterId;

            Debug.LogWarning($"TerminalInterpreter - found no matching current parameter for parameterString {parameterString}");
            return string.Empty;
        }

        /// <summary>
        /// Callers continue immediately; the prompt is reset only after the awaited print
        /// completes, and nothing happens if the controller reference is missing.
        /// </summary>
        private async void PrintOutputAndResetPrompt(string output)
        {
            if (!terminalController) return;
            await terminalController.PrintOutput(output);
            terminalController.ResetPrompt();
        }

        private static string GetArgument(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;
            // Splits on spaces only and drops empty entries, so repeated spaces are ignored.
            string[] parts = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return string.Empty;
            return parts[0].ToLowerInvariant();
        }

        /// <summary>
        /// Supplies format values for empty-argument output; types not listed get null, meaning the
        /// localized text is used without format values.
        /// </summary>
        private async Task<IList<object>> GetCommandOutputArgument(TerminalCommandType type)
        {
            switch (type)
            {
                case TerminalCommandType.Bootcopy:
                    return new object[] { "        ____  ____                 \n  ___  / __ \\/ __/                 \n / _ \\/ /_/ /\\ \\                   \n/_//_/\\____/___/     _           __\n/_  __/__ ______ _  (_)__  ___ _/ /\n / / / -_) __/  ' \\/ / _ \\/ _ `/ / \n/_/  \\__/_/ /_/_/_/_/_//_/\\_,_/_/  \n                                   " };

                case TerminalCommandType.Help:
                    string helpOutput = await ConstructHelpOutput(GetHelpCommands());
                    return new object[] { helpOutput };
                case TerminalCommandType.Morehelp:
                    string moreHelpOutput = await ConstructHelpOutput(GetMoreHelpCommands());
                    return new object[] { moreHelpOutput };

                case TerminalCommandType.Time:
                    // InvariantCulture keeps the time string from changing with the system locale.
                    return new object[] { SaveDataManager.Instance.GetCurrentDateTime().ToString(System.Globalization.CultureInfo.InvariantCulture) };

                default:
                    return null;
            }
        }

        private IList<object> GetCommandParameterOutputArgument(TerminalCommandType type, string parameter, bool isWrongArgument = false)
        {
            // For Time the typed parameter is replaced by the current time; every other type
            // formats with the parameter as typed.
            if (type == TerminalCommandType.Time) return new object[] { SaveDataManager.Instance.GetCurrentDateTime().ToString(System.Globalization.CultureInfo.InvariantCulture) };
            return new object[] { parameter };
        }

        /// <summary>
        /// Builds one localized help line per command, each on its own line. A null or empty list
        /// yields the CMD_Base_NoHelpCmds text instead. Passing no help parameter means no alias
        /// line is added, and TrimEnd drops the trailing newline from the last AppendLine.
        /// </summary>
        private async Task<string> ConstructHelpOutput(List<TerminalCommandSO> commandSOs)
        {
            System.Text.StringBuilder outputBuilder = new();
            if (commandSOs != null && commandSOs.Count > 0)
            {
                foreach (TerminalCommandSO command in commandSOs)
                {
                    string output = await GetLocalizedInterpreterText(TerminalCommandType.Help, command.helpOutputID);
                    outputBuilder.AppendLine(output);
                }
            } else
            {
                string noHelpCmdsOutput = await GetLocalizedInterpreterText(TerminalCommandType.Help, "CMD_Base_NoHelpCmds");
                outputBuilder.AppendLine(noHelpCmdsOutput);
            }

            return outputBuilder.ToString().TrimEnd();
        }


        private List<TerminalCommandSO> GetHelpCommands()
        {
            List<TerminalCommandSO> currentCommands = new List<TerminalCommandSO>(terminalController.GetCurrentTerminalCommands());
            // Also drops commands flagged not to appear in help, so the limit counts only listable
            // commands.
            currentCommands.RemoveAll(x => x.commandType == TerminalCommandType.Morehelp || !x.shouldAppearInHelpCommand); // remove morehelp since its an exception
            // When the count equals the limit, the morehelp entry is not appended.
            return currentCommands.Count <= helpCommandOutputLimit ? currentCommands : currentCommands.Take(helpCommandOutputLimit).Append(moreHelpCmdSO).ToList();
        }

        private List<TerminalCommandSO> GetMoreHelpCommands()
        {
            List<TerminalCommandSO> currentCommands = new List<TerminalCommandSO>(terminalController.GetCurrentTerminalCommands());
            currentCommands.RemoveAll(x => x.commandType == TerminalCommandType.Morehelp || !x.shouldAppearInHelpCommand); // remove morehelp since its an exception
            // Skipping the first helpCommandOutputLimit entries excludes what help already shows;
            // the result is empty when there are no more than the limit, which leads
            // InterpretCommand to the no-help text.
            return currentCommands.Skip(helpCommandOutputLimit).ToList().Where(x => x.shouldAppearInHelpCommand).ToList(); // More commands exist
        }

        /// <summary>
        /// Starts every action in the command's container as a coroutine on DECoroutineRunner and
        /// waits for all of them together; a command without a container does nothing.
        /// </summary>
        private async UniTask RunBaseCommandActions(TerminalCommandSO commandSO)
        {
            if (!commandSO.commandActionContainer)
            {
                return;
            }
            await UniTask.WhenAll(commandSO.commandActionContainer.actions.Select(action => action.Execute().ToUniTask(DECoroutineRunner.Instance)).ToList());
        }

        /// <summary>
        /// Uses the container registered for this command type on the parameter; a missing entry
        /// leaves actionContainer null and nothing runs.
        /// </summary>
        private async UniTask RunCommandParameterActions(TerminalCommandType command, TerminalParameterSO parameterSO)
        {
            if (parameterSO.CommandActions == null || parameterSO.CommandActions.Count == 0) return;
            parameterSO.CommandActions.TryGetValue(command, out ActionContainer actionContainer);

            if (!actionContainer)
            {
                return;
            }
            await UniTask.WhenAll(actionContainer.actions.Select(action => action.Execute().ToUniTask(DECoroutineRunner.Instance)).ToList());
        }
    }
}
