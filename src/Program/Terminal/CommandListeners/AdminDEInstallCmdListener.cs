/*
 * Plays a fixed, non-interactive terminal sequence as soon as the listener is activated, then
 * closes the terminal. Activation stores the terminal and turns on its input cutscene mode. It
 * then prints six localized lines in order, each followed by a beep and a short pause. Finally it
 * closes the terminal instance. Typed input is not used: HandleInput and GetOutputPrompt return
 * fixed results.
 */
using Audio;
using Cysharp.Threading.Tasks;
using Utils;

namespace Program.Terminal.CommandListeners
{
    public class AdminDEInstallCmdListener : ITerminalCommandListener
    {
        public TerminalController TerminalController { get; set; }
        
        /// <summary>
        /// Localization keys for the six lines, looked up under the AdminDEInstaller command type
        /// and printed in numeric order.
        /// </summary>
        private readonly string output1 = "NSH_DEInstall_Output1";
        private readonly string output2 = "NSH_DEInstall_Output2";
        private readonly string output3 = "NSH_DEInstall_Output3";
        private readonly string output4 = "NSH_DEInstall_Output4";
        private readonly string output5 = "NSH_DEInstall_Output5";
        private readonly string output6 = "NSH_DEInstall_Output6";
        
        /// <summary>
        /// Ignores the input and always returns true.
        /// </summary>
        public UniTask<bool> HandleInput(string input)
        {
            return UniTask.FromResult(true);
        }

        public string GetInputPromptPrefix()
        {
            return "DE_MODULE_MGR> ";
        }

        public UniTask<string> GetOutputPrompt()
        {
            return UniTask.FromResult("");
        }

        public async UniTask OnListenerActivated(TerminalController terminal)
        {
            TerminalController = terminal;
            // Cutscene mode is switched on before any output so that the sequence below plays
            // without the player typing into the terminal.
            TerminalController.ToggleTerminalInputCutsceneMode(true);

            // Each step fetches its string, prints it, and waits for the print to finish before
            // beeping, so each beep follows the text it belongs to.
            var localOut1 = await LocalizationUtils.GetLocalizedTerminalString(SODefinitions.TerminalSO.TerminalCommandType.AdminDEInstaller, output1);
            await TerminalController.PrintOutput(localOut1);
            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
            // Pauses 0.05 seconds between lines, so six lines take about 0.3 seconds of added
            // delay on top of the print and lookup time.
            await UniTask.WaitForSeconds(0.05f);

            var localOut2 = await LocalizationUtils.GetLocalizedTerminalString(SODefinitions.TerminalSO.TerminalCommandType.AdminDEInstaller, output2);
            await TerminalController.PrintOutput(localOut2);
            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
            await UniTask.WaitForSeconds(0.05f);

            var localOut3 = await LocalizationUtils.GetLocalizedTerminalString(SODefinitions.TerminalSO.TerminalCommandType.AdminDEInstaller, output3);
            await TerminalController.PrintOutput(localOut3);
            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
            await UniTask.WaitForSeconds(0.05f);

            var localOut4 = await LocalizationUtils.GetLocalizedTerminalString(SODefinitions.TerminalSO.TerminalCommandType.AdminDEInstaller, output4);
            await TerminalController.PrintOutput(localOut4);
            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
            await UniTask.WaitForSeconds(0.05f);

            var localOut5 = await LocalizationUtils.GetLocalizedTerminalString(SODefinitions.TerminalSO.TerminalCommandType.AdminDEInstaller, output5);
            await TerminalController.PrintOutput(localOut5);
            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
            await UniTask.WaitForSeconds(0.05f);

            var localOut6 = await LocalizationUtils.GetLocalizedTerminalString(SODefinitions.TerminalSO.TerminalCommandType.AdminDEInstaller, output6);
            await TerminalController.PrintOutput(localOut6);
            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
            await UniTask.WaitForSeconds(0.05f);
            
            // Runs only after the last line and pause have completed, so the whole sequence is
            // shown before the terminal closes.
            TerminalController.CloseTerminalInstance();
        }

        /// <summary>
        /// Nothing is undone here, including the cutscene mode set during activation.
        /// </summary>
        public void OnListenerDeactivated()
        {
            
        }
    }
}
