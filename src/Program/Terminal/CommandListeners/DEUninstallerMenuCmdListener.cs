/*
 * Shell menu that loads a localized prompt prefix before starting the base menu and shows it in
 * green. Activation fetches the prefix first and only then hands the terminal to the base class.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Program.Terminal.CommandListeners
{
    public class DEUninstallerMenuCmdListener : GenericShellMenuCmdListener
    {
        private string inputPromptPrefix;

        public DEUninstallerMenuCmdListener(List<MenuNode> nodes, string rootNodeId,
            string startOutputLocId) : base(nodes, rootNodeId, startOutputLocId)
        {
        }

        public override string GetInputPromptPrefix()
        {
            // Until activation has loaded the prefix, the field is null and the result is
            // "<color=green>></color> ".
            return "<color=green>" + inputPromptPrefix + "></color> ";
        }

        public override async UniTask OnListenerActivated(TerminalController terminal)
        {
            // Loaded before the base activation runs, so the prefix is set before the menu starts.
            inputPromptPrefix = await Utils.LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_Uninstall_PromptPrefix");
            
            await base.OnListenerActivated(terminal);
        }
    }
}
