/*
 * Factory asset for a menu-driven terminal listener: the inspector holds a flat list of menu nodes
 * plus the id of the node to start from, and CreateListener passes them, with the shell start
 * message key, into a new DEUninstallerMenuCmdListener.
 */
using System.Collections.Generic;
using OS;
using Program.Terminal;
using Program.Terminal.CommandListeners;
using SODefinitions.Puzzle;
using UnityEngine;

namespace SODefinitions.TerminalSO
{
    [CreateAssetMenu(fileName = "AdminRedactedCmdListenerSO", menuName = "Terminal/Listeners/Admin Redacted Analysis Menu", order = 12)]
    public class DEUninstallerCmdListenerSO : ScriptableObject, ITerminalCmdListenerSO
    {
        [Tooltip("The ID of the root node to start from")]
        [SerializeField] private string rootNodeId = "ROOT";
    
        [Tooltip("All menu nodes in the tree")]
        [SerializeField] private List<MenuNode> menuNodes = new();
        [SerializeField] private string shellStartOutputLocId;
        [SerializeField] private string terminalInstanceFilepath;
        [SerializeField] private ActionContainer onSuccessActions;
    
        /// <summary>
        /// Public and already typed as the interface, so it satisfies ITerminalCmdListenerSO
        /// without an explicit forwarding method.
        /// </summary>
        public ITerminalCommandListener CreateListener()
        {
            return new DEUninstallerMenuCmdListener(menuNodes, rootNodeId, shellStartOutputLocId);
        }
        
        public string GetListenerInstanceFilepath()
        {
            return terminalInstanceFilepath;
        }
    }
}
