/*
 * Factory asset for the Chrono Restore terminal listener. It collects localization keys for each
 * response, the accepted file paths and the actions to run on success, and passes them into a new
 * ChronoRestoreCmdListener on every CreateListener call. The interface version forwards to the
 * public typed one.
 */
using System.Collections.Generic;
using OS;
using Progress;
using Program.Terminal;
using Program.Terminal.CommandListeners;
using SODefinitions.Puzzle;
using UnityEngine;

namespace SODefinitions.TerminalSO
{
  [CreateAssetMenu(fileName = "ChronoRestoreCmdListenerSO", menuName = "Terminal/Listeners/Chrono Restore", order = 10)]
    public class ChronoRestoreCmdListenerSO : ScriptableObject, ITerminalCmdListenerSO
    {
        [Tooltip("Localization key for initial prompt message")]
        [SerializeField] private string initialPromptOutputId;
        [Tooltip("Localization key for valid filepath but no chrono found input message")]
        [SerializeField] private string validFilepathNoChronoFoundOutputID;
        [Tooltip("Loc key for Invalid filepath found")]
        [SerializeField] private string invalidFilepathOutputID;
        [Tooltip("Localization key for success message")]
        [SerializeField] private string successOutputID;
        [SerializeField] private List<string> validFilePaths;
        [SerializeField] private ActionContainer onSuccessActions;
        
        public ChronoRestoreCmdListener CreateListener()
        {
            // Argument order differs from field order: the success actions go second, ahead of the
            // no-chrono, invalid-path and success keys.
            return new ChronoRestoreCmdListener(initialPromptOutputId, onSuccessActions, validFilepathNoChronoFoundOutputID, invalidFilepathOutputID, successOutputID, validFilePaths);
        }
        
        public string GetListenerInstanceFilepath()
        {
            // Returns the fixed path "soft_Terminal"; this asset has no inspector field for the
            // path.
            return "soft_Terminal";
        }

        ITerminalCommandListener ITerminalCmdListenerSO.CreateListener()
        {
            return CreateListener();
        }
    }
}
