/*
 * Runs the terminal's tower-initialization command as a coroutine. It first waits for all
 * localized output lines to load, then finds the terminal window at a fixed desktop path and
 * prints a timed sequence of configuration lines with beeps. It records in the tower save data
 * that the tower was initialized and installed, and announces the command. It then spawns a
 * centered tower window, opens its main menu, closes the original terminal, and titles and focuses
 * the new window. Finally it prints the start lines and enables input in the tower's own terminal.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Progress;
using Progress.Actions;
using Program.Tower;
using SODefinitions.Tower;
using UnityEngine;
using Windows;

namespace Program.Terminal.CommandActions
{
    public class DEInitTowerAction : DEAction
    {
        public DEActionId ActionId => DEActionId.InitTower;
        public bool IsDebugIgnorable => true;
        
        /// <summary>
        /// Localized lines filled by PreloadOutputLoc; Execute reads them only after that load has
        /// completed, so they are null before then.
        /// </summary>
        private string towerConfig1;
        private string towerConfig2;
        private string towerConfig3;
        private string towerConfig4;
        private string towerConfig5;
        private string towerConfig6;
        private string towerResult1;
        private string towerResult2;
        private string startTower1;
        private string startTower2;

        /// <summary>
        /// Path of the terminal window that Execute looks up at the start and closes once the tower
        /// window has been spawned.
        /// </summary>
        private readonly string initTowerFilepath = "desktop/desktopExplorer.nsh";
        
        /// <summary>
        /// Fetches each line in turn from the InitTower terminal table and stores it in its field:
        /// six config lines, two result lines and two start lines.
        /// </summary>
        private async UniTask PreloadOutputLoc()
        {
            SODefinitions.TerminalSO.TerminalCommandType commandType = SODefinitions.TerminalSO.TerminalCommandType.InitTower;
            towerConfig1 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_1");
            towerConfig2 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_2");
            towerConfig3 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_3");
            towerConfig4 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_4");
            towerConfig5 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_5");
            towerConfig6 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_6");
            towerResult1 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_Result1");
            towerResult2 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "NSH_Tower_Config_Result2");
            startTower1 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "Start_Tower_1");
            startTower2 = await Utils.LocalizationUtils.GetLocalizedTerminalString(commandType, "Start_Tower_2");
        }
        
        public IEnumerator Execute()
        {
            // The UniTask is turned into a Task so the coroutine can poll IsCompleted every frame;
            // printing starts only after this, so the fields are set by then.
            Task preloadTask = PreloadOutputLoc().AsTask();
            yield return new WaitUntil(() => preloadTask.IsCompleted);
            WindowController window = Windows.DEWindowManager.Instance.GetWindow(initTowerFilepath);
            if (!window)
            {
                Debug.LogWarning("DEInitTowerAction: Terminal window not found!");
        	    yield break;
            }
            TerminalController terminalController = window.GetComponent<TerminalController>();

            if (!terminalController)
            {
                Debug.LogError("DEInitTowerAction - ITerminalTowerListener not found in filepath " + initTowerFilepath);
                yield break;

            }
            terminalController.DisableInputPrompt();

            WindowController towerWindowController = null;
            string localizedName = "";

            // If this terminal is already in a cutscene, the command stops here without printing
            // anything.
            if (terminalController.IsTerminalInCutsceneMode())
            {
                yield break;
            }
            
            // Read before the flag is set below, so a first run gets the two 2-second pauses and
            // later runs skip them.
            bool hasInitTower = Progress.SaveData.Tower.TowerPersistenceRepository.Instance.GetHasInitializedTowerPreviously();
        	terminalController.EnableCutsceneMode();
        	yield return terminalController.PrintOutput(towerConfig1);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	// Pauses between lines are 0.05, 0.1 and 0.2 seconds. On a first run the two
        	// hasInitTower-dependent waits add 4 seconds, plus the fixed 1 second after the last
        	// line.
        	yield return new WaitForSeconds(0.05f);
        	yield return terminalController.PrintLoadingOutput(towerConfig2, 2f, 0.2f, towerResult1);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	yield return new WaitForSeconds(hasInitTower ? 0f : 2f);
        	yield return terminalController.PrintOutput(towerConfig3);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	yield return new WaitForSeconds(0.1f);
        	yield return terminalController.PrintLoadingOutput(towerConfig4, 2f, 0.2f, towerResult2);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	yield return new WaitForSeconds(0.2f);
        	yield return terminalController.PrintLoadingOutput(towerConfig5, 1.8f, 0.2f, towerResult2);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	yield return new WaitForSeconds(hasInitTower ? 0f : 2f);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	yield return terminalController.PrintOutput(towerConfig6);
        	
        	yield return new WaitForSeconds(1f);

        	// Both flags are written only on a first run; later runs leave the stored values
        	// untouched.
        	if (!hasInitTower)
        	{
        		Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetHasInitializedTowerPreviously(true);
        		Progress.SaveData.Tower.TowerPersistenceRepository.Instance.SetHasInstalledTower(true);
        	}

        	// Listeners learn that InitTower was sent after the printed sequence and the save
        	// writes, but before the tower window exists.
        	DETerminalEvent.Sender.NotifyDidSendCommand(SODefinitions.TerminalSO.TerminalCommandType.InitTower);

            towerWindowController = null;
            // towerWindowController is reset and filled only through the callback, so the check
            // below ends the action when no window arrives.
            yield return WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Tower,"soft_Tower",WindowSpawningType.Centered),
                result => { towerWindowController = result; }).ToCoroutine();
        
            if (!towerWindowController)
            {
                Debug.LogError("DEInitTowerAction: Unable to spawn Tower");
                yield break;
            }

            TowerController towerController = towerWindowController.GetComponent<TowerController>();

            TerminalController towerTerminalController = towerWindowController.GetComponent<TerminalController>();

        	towerTerminalController.DisableInputPrompt();

            // The tower is set to its main menu before the old terminal closes and before the new
            // window is titled and focused.
            towerController.SetupTower(DETowerSection.MainMenu);
        	
        	window.CloseWindow();

        	localizedName = "";
        	// The title is copied out through ContinueWith because a coroutine cannot await;
        	// SetupAndFocusWindow then uses it.
        	yield return Utils.LocalizationUtils.GetLocalizedSoftwareString("Tower_Title")
        		.ContinueWith(result => localizedName = result).ToCoroutine();
            
            towerWindowController.SetupAndFocusWindow(localizedName, DESoftwareType.Tower, "soft_Tower", towerController);
        	// The tower terminal gets its own prompt. Its input stays disabled until both start
        	// lines are printed and the fade-in is done.
        	towerTerminalController.SetInputPromptText("T>");
        	yield return towerTerminalController.PrintOutput(startTower1);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	yield return towerController.fadeController.FadeIn();
        	yield return towerTerminalController.PrintOutput(startTower2);
        	AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
        	yield return new WaitForSeconds(0.3f);

        	towerTerminalController.EnableInputPrompt();
            yield return new WaitForEndOfFrame();
        }
    }
}
