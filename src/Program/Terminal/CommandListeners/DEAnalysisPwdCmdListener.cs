/*
 * Accepts a single fixed password in the terminal and runs the configured success actions when it
 * is entered. The wrong-password text is localized once, during activation, and reused for every
 * failed attempt, so HandleInput relies on activation having finished first. Wrong input prints
 * that text, plays a failure sound and returns true. Correct input runs the actions, or logs an
 * error if none are set, and returns false.
 */
using UnityEngine;
using SODefinitions;
using Puzzle = SODefinitions.Puzzle;
using TerminalSO = SODefinitions.TerminalSO;
using Audio;
using Utils;
using Cysharp.Threading.Tasks;

namespace Program.Terminal.CommandListeners
{
    public class DEAnalysisPwdCmdListener : ITerminalCommandListener
    {
        private readonly string promptOutputId;
        private readonly Puzzle.ActionContainer successActions;
        private readonly string invalidInputOutputID;

        private readonly string deAnalysisPassword = "GOLDENRATIO";

        /// <summary>
        /// Remains null until OnListenerActivated finishes loading it.
        /// </summary>
        private string wrongPasswordOutput;
        
        public DEAnalysisPwdCmdListener(
            string promptOutputId,
            Puzzle.ActionContainer successActions,
            string invalidOutputID)
        {
            this.promptOutputId = promptOutputId;
            this.successActions = successActions;
            invalidInputOutputID = invalidOutputID;
        }

        public string GetInputPromptPrefix()
        {
            return "DEANALYSIS> ";
        }

        public async UniTask<string> GetOutputPrompt()
        {
            return await LocalizationUtils.GetLocalizedTerminalString(TerminalSO.TerminalCommandType.DEAnalysisPwd, promptOutputId);
        }

        public TerminalController TerminalController { get; set; }
        
        public async UniTask OnListenerActivated(TerminalController terminal)
        {
            TerminalController = terminal;

            wrongPasswordOutput = await LocalizationUtils.GetLocalizedTerminalString(TerminalSO.TerminalCommandType.DEAnalysisPwd, invalidInputOutputID);
        }

        public void OnListenerDeactivated() { /* no cleanup needed */ }

        public async UniTask<bool> HandleInput(string input)
        {
            // Compare the password case-insensitively.
            if (!string.Equals(input, deAnalysisPassword, System.StringComparison.OrdinalIgnoreCase))
            {
                // Wrong password
                await TerminalController.PrintOutput(wrongPasswordOutput);
                
                AudioController.PlayOneShot(FMODEvents.Instance.terminalFailure, 0.1f);
                
                return true;
            }
            
            // We have the correct password
            if (!successActions)
            {
                Debug.LogError("No actions configured for success on DEAnalysisPwd");
                return false;
            }
            
            await successActions.RunActionsAsUniTask();
            return false;
        }
    }
}
