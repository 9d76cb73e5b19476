/*
 * Editor-created factory asset that hands the terminal a new AdminDEInstallCmdListener, built with
 * no arguments, and reports the terminal instance path set in the inspector.
 */
using Cysharp.Threading.Tasks;
using Program.Terminal;
using Program.Terminal.CommandListeners;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;

namespace SODefinitions.TerminalSO
{
    [CreateAssetMenu(fileName = "AdminDEInstallCmdListenerSO", menuName = "Terminal/Listeners/Admin DE Install Shell", order = 10)]
    public class AdminDEInstallCmdListenerSO : ScriptableObject, ITerminalCmdListenerSO
    {
        [SerializeField] private string terminalInstanceFilepath;
        
        private AdminDEInstallCmdListener CreateListener()
        {
            return new AdminDEInstallCmdListener();
        }

        public string GetListenerInstanceFilepath()
        {
            return terminalInstanceFilepath;
        }

        /// <summary>
        /// Explicit interface implementation forwards to the private typed factory, so the concrete
        /// type is only reachable inside the class.
        /// </summary>
        ITerminalCommandListener ITerminalCmdListenerSO.CreateListener()
        {
            return CreateListener();
        }
    }
}
