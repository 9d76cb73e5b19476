/*
 * Admin-unlock shell that reuses the generic menu walk over the nodes it is given and adds its own
 * prompt: a localized prefix followed by ">".
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Utils;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;
using Windows;

namespace Program.Terminal.CommandListeners
{
    public class MaxAdminUnlockCmdListener : GenericShellMenuCmdListener
    {
        private string inputPromptPrefix;

        public MaxAdminUnlockCmdListener(List<MenuNode> nodes, string rootNodeId, string startOutputId) : base(nodes, rootNodeId, startOutputId)
        {
			
        }

        public override string GetInputPromptPrefix()
        {
	        // For example, a prefix of "ADMIN" gives "ADMIN>"; before activation the prefix is
	        // null and the result is ">".
	        return inputPromptPrefix + ">";
        }

        public override async UniTask OnListenerActivated(TerminalController terminal)
        {
	        // Loaded before base activation, so the prefix is set before the root node is shown
	        // and input begins.
	        inputPromptPrefix = await LocalizationUtils.GetLocalizedTerminalString(TerminalSO.TerminalCommandType.MaxAdminUnlock, "CMD_Shell_AdminUnlocked_PromptPrefix");
            await base.OnListenerActivated(terminal);
        }
    }
}
