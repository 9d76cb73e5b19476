/*
 * Defines a terminal command as an Odin-serialized asset: its type, localization keys for the
 * command word, aliases, help and error replies, a top-bar prefix and placeholder, UI visibility
 * flags and the actions it triggers. The async getters resolve those keys through
 * LocalizationUtils when display text is needed, and GetCommandAliases turns one localized string
 * into a list of accepted words. TerminalCommandHelper separately maps each command type to a
 * fixed key, and most types get an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SODefinitions.Puzzle;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace SODefinitions.TerminalSO
{
    [CreateAssetMenu(fileName = "TerminalCommandSO", menuName = "Terminal/Command", order = 1)]
    public class TerminalCommandSO : SerializedScriptableObject
    {
        [SerializeField] public TerminalCommandType commandType;
        [SerializeField] public string cmdStringLocId;
        [SerializeField] public string cmdAliasLocId;
        [SerializeField] public bool shouldAppearInHelpCommand;
        [SerializeField] public string helpOutputID;
        /// <summary>
        /// Parameter asset used for this command's help output; TerminalParameterSO can in turn
        /// point to a command through its commandSO field.
        /// </summary>
        [SerializeField] public TerminalParameterSO helpParameterSO;
        [SerializeField] public string emptyArgumentOutputID;
        [SerializeField] public string wrongArgumentOutputID;
        [SerializeField] public string placeholderStringID;
        /// <summary>
        /// Keeps values that were saved under the old field name topBarPrefix when assets load.
        /// </summary>
        [FormerlySerializedAs("topBarPrefix")]
        [SerializeField] public string topBarPrefixLocID;
        [SerializeField] public bool isUnlockable; // Means player can't use command by default, has to find a node to unlock
        [SerializeField] public bool hideFromButtons; // Don't show command among command buttons in the UI
        [SerializeField] public ActionContainer commandActionContainer;
        
        /// <summary>
        /// Virtual so that a command can pick its empty-argument reply from game state, as the
        /// chessboard exit command does; the base returns the serialized key unchanged.
        /// </summary>
        public virtual string GetEmptyArgumentOutputID()
        {
            return emptyArgumentOutputID;
        }

        public async UniTask<string> GetCommandTopBarPrefix()
        {
            return await LocalizationUtils.GetLocalizedTerminalString(topBarPrefixLocID);
        }

        public async UniTask<string> GetLocalizedCommandType()
        {
            return await LocalizationUtils.GetLocalizedTerminalString(cmdStringLocId);
        }
        
        public async UniTask<List<string>> GetCommandAliases()
        {
            var localized = await LocalizationUtils.GetLocalizedTerminalString(cmdAliasLocId);
            // Commas and spaces both separate aliases and empty pieces are dropped, so "ls, dir
            // list" becomes ["ls", "dir", "list"]; an alias therefore can never contain a space.
            return localized.Split(new[] {',', ' '}, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
    
    public static class TerminalCommandHelper
    {
        /// <summary>
        /// Maps a command type to a fixed localization key; Turn and DEPRECATED_Turnright share
        /// "CMD_turn", and types with no key yield an empty string.
        /// </summary>
        public static string GetTerminalCommandString(TerminalCommandType commandType)
        {
            // A value outside the listed cases, such as a newly added enum member, throws
            // ArgumentOutOfRangeException, so each new command type needs an arm here.
            return commandType switch
            {
                TerminalCommandType.Unknown => string.Empty,
                TerminalCommandType.Bootcopy => string.Empty,
                TerminalCommandType.Help => "CMD_help",
                TerminalCommandType.Yell => string.Empty,
                TerminalCommandType.Chant => string.Empty,
                TerminalCommandType.Morehelp => string.Empty,
                TerminalCommandType.Uninstall => string.Empty,
                TerminalCommandType.Clear => string.Empty,
                TerminalCommandType.Time => string.Empty,
                TerminalCommandType.InitTower => string.Empty,
                TerminalCommandType.Use => "CMD_use",
                TerminalCommandType.Look => "CMD_look",
                TerminalCommandType.Back => string.Empty,
                TerminalCommandType.Go => "CMD_go",
                TerminalCommandType.Feel => "CMD_feel",
                TerminalCommandType.Chrono => string.Empty,
                TerminalCommandType.DEAnalysisPwd => string.Empty,
                TerminalCommandType.DEAnalysis => string.Empty,
                TerminalCommandType.Start => string.Empty,
                TerminalCommandType.Story => "CMD_story",
                TerminalCommandType.Turn => "CMD_turn",
                TerminalCommandType.DEPRECATED_Turnright => "CMD_turn",
                TerminalCommandType.DEPRECATED_MoveForward => "CMD_moveforward",
                TerminalCommandType.InterludeHijack1 => string.Empty,
                TerminalCommandType.InterludeHijack2 => string.Empty,
                TerminalCommandType.Confront => string.Empty,
                TerminalCommandType.Exit => string.Empty,
                TerminalCommandType.AdminRedactedAnalysis => string.Empty,
                TerminalCommandType.MaxRedactedAnalysis => string.Empty,
                TerminalCommandType.HalibutRedactedAnalysis => string.Empty,
                TerminalCommandType.MaxAdminUnlock => string.Empty,
                TerminalCommandType.AdminDEInstaller => string.Empty,
                _ => throw new System.ArgumentOutOfRangeException(nameof(commandType), commandType, null)
            };
        }
    }
}
