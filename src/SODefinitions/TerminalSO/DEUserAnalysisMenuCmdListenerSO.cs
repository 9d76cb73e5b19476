/*
 * Factory asset for the DE user analysis menu listener, configured with a node list, a starting
 * node id defaulting to "ROOT", a start message key and the terminal instance path. Each
 * CreateListener call builds a new DEUserAnalysisMenuCmdListener from the first three.
 */
using System.Collections.Generic;
using OS;
using Program.Terminal;
using Program.Terminal.CommandListeners;
using SODefinitions.Puzzle;
using UnityEngine;

namespace SODefinitions.TerminalSO
{
    [CreateAssetMenu(fileName = "DEUserAnalysisMenuCmdListenerSO", menuName = "Terminal/Listeners/DE User Analysis Menu", order = 12)]
    public class DEUserAnalysisMenuCmdListenerSO : ScriptableObject, ITerminalCmdListenerSO
    {
        [Tooltip("The ID of the root node to start from")]
        [SerializeField] private string rootNodeId = "ROOT";
    
        [Tooltip("All menu nodes in the tree")]
        [SerializeField] private List<MenuNode> menuNodes = new();
        [SerializeField] private string startOutputId;
        [SerializeField] private string terminalInstanceFilepath;
        [SerializeField] private ActionContainer onSuccessActions;
    
        /// <summary>
        /// Implicitly implements the interface method, returning the listener as
        /// ITerminalCommandListener.
        /// </summary>
        public ITerminalCommandListener CreateListener()
        {
            return new DEUserAnalysisMenuCmdListener(menuNodes, rootNodeId, startOutputId);
        }
        
        public string GetListenerInstanceFilepath()
        {
            return terminalInstanceFilepath;
        }
    }
}
