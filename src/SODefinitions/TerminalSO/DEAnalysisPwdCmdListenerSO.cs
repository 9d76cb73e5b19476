/*
 * Factory asset for the DE Analysis password listener: CreateListener builds a new
 * DEAnalysisPwdCmdListener from the prompt key, the success actions and the invalid-input key, and
 * GetListenerInstanceFilepath returns the terminal instance path set in the inspector. The typed
 * factory is private, so other code reaches it only through the ITerminalCmdListenerSO interface.
 */
using OS;
using Progress;
using Program.Terminal;
using Program.Terminal.CommandListeners;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;

namespace SODefinitions.TerminalSO
{
    [CreateAssetMenu(fileName = "DEAnalysisCmdListenerSO", menuName = "Terminal/Listeners/DE Analysis", order = 10)]
    public class DEAnalysisPwdCmdListenerSO : ScriptableObject, ITerminalCmdListenerSO
    {
        [Tooltip("Localization key for initial prompt message")]
        [SerializeField] private string promptOutputId;
        [Tooltip("Localization key for invalid input message")]
        [SerializeField] private string invalidInputOutputID;
        [Tooltip("Localization key for success message")]
        [SerializeField] private string successOutputID;
        [SerializeField] private ActionContainer onSuccessActions;
        [SerializeField] private string terminalInstanceFilepath;
        
        private DEAnalysisPwdCmdListener CreateListener()
        {
            // Builds a new listener on every call; the asset itself keeps no listener.
            return new DEAnalysisPwdCmdListener(promptOutputId, onSuccessActions, invalidInputOutputID);
        }

        public string GetListenerInstanceFilepath()
        {
            return terminalInstanceFilepath;
        }

        ITerminalCommandListener ITerminalCmdListenerSO.CreateListener()
        {
            return CreateListener();
        }
    }
}
