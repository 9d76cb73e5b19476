using System.Collections;
using Audio;
using Cysharp.Threading.Tasks;
using OS;
using OS.Daemon;
using Progress;
using Progress.Actions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Windows;

namespace Program.Terminal.CommandActions
{
    /// <summary>
    /// Executes terminal output for the "confront fear" command action for the tower terminal.
    /// </summary>
    public class DETowerConfrontFearTerminalOutputAction : DEAction
    {
        public DEActionId ActionId => DEActionId.TowerConfrontFearTerminalOutput;
        public bool IsDebugIgnorable => true;

        private readonly string initTowerFilepath = "desktop/desktopExplorer.nsh";

        /// <summary>
        /// Cutscene coroutine. It locks input and puts the tower terminal into cutscene mode. It
        /// then prints alternating glitch bursts with shrinking pauses, repeats the hijack line
        /// eight times, and loads the AdminPSOD scene.
        /// </summary>
        public IEnumerator Execute()
        {
            WindowController towerWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Tower);

            if (!towerWindow)
            {
                Debug.LogWarning("DEInitTowerAction: Terminal window not found!");
                yield break;
            }
        
            DEInput.InputController.Instance.SetInputInteractable(false);
            TerminalController terminalController = towerWindow.GetComponent<TerminalController>();
            if (!terminalController)
            {
                Debug.LogError($"DEInitTowerAction - ITerminalTowerListener not found in filepath {initTowerFilepath}");
                yield break;
            }
            if(terminalController.IsTerminalInCutsceneMode()) yield break; // Don't interrupt an external cutscene, presumably this scene is just loading for a debug session!
            
            // Start of cutscene!
            terminalController.DisableInputPrompt();
            terminalController.EnableCutsceneMode();

            // Pauses go 2, 1.7, 1.445 and so on. The loop ends once the pause falls to 0.1 or
            // below, which gives 19 bursts and about 12.7 seconds of waiting in total.
            float delay = 2;
            bool firstMsg = true;
                        
            // Initial Glitchy Text Sequence
            while (delay > 0.1f)
            {
                yield return (firstMsg ? LocalizationUtils.GetLocalizedGenericTerminalString("CMD_Tower_TerminalOutputBurst1") : LocalizationUtils.GetLocalizedGenericTerminalString("CMD_Tower_TerminalOutputBurst2")).ContinueWith(text => terminalController.PrintOutput(text));
                yield return new WaitForSeconds(delay);
                delay *= 0.85f;
                firstMsg = !firstMsg;
            }
            int finalPrintCount = 0;
            AudioController.PlayOneShot(FMODEvents.Instance.glitch4, 0.1f);
            // Must call quite early due to print delay.
            PostProcessingVFXController.Instance.TriggerHorizontalGlitchDistortionWithDuration(0.5f);
                        
            // Final hijack message sequence
            while (finalPrintCount < 8)
            {
                yield return LocalizationUtils.GetLocalizedGenericTerminalString("CMD_Tower_InterludeHijack3").ContinueWith(text => terminalController.PrintOutput(text));
                // The scene load is requested only after the eighth hijack line, and the loop
                // still finishes that pass.
                if (++finalPrintCount == 8)
                {
                    DESceneUtils.LoadScene(DEScene.AdminPSOD);
                }
                // Input is given back inside the loop, so it is already enabled while the
                // remaining hijack lines print.
                DEInput.InputController.Instance.SetInputInteractable(true);
                yield return new WaitForSeconds(0.05f); // Terminal typing delay happens on the message, so keep this quite low.
            }
        }
    }
}
