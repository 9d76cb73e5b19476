/*
 * Scripted transition that takes the tower from the main hall to the seventh floor. It first loads
 * 27 localized terminal strings into fields, then locks the tower window and moves the camera to
 * the main hall center. Next it fades out and prints the strings in five batches with timed
 * pauses, a sound and post-processing glitch toggles, clearing the terminal between batches.
 * Finally it stops the tower music, navigates to the seventh floor section, sends a track trigger
 * event, fades in and turns tower input on. Execute waits for PreloadOutputLoc before anything
 * else, because every batch reads the fields it fills.
 */
using Cutscene;
using Cysharp.Threading.Tasks;
using OS.Daemon;
using OS.MusicManagement;
using Program;
using Program.Tower;
using Program.Tower.Navigation;

namespace Progress.Actions.Tower
{
    public class DETowerNavigateToF7Action : DEAction
    {
        /// <summary>
        /// Localized lines filled by PreloadOutputLoc and null until it finishes. The f2 to f6
        /// prefixes group them into the five batches printed between terminal clears: 4, 6, 7, 6
        /// and 4 lines.
        /// </summary>
        private string f2TerminalOutput1;
        private string f2TerminalOutput2;
        private string f2TerminalOutput3;
        private string f2TerminalOutput4;
        private string f3TerminalOutput1;
        private string f3TerminalOutput2;
        private string f3TerminalOutput3;
        private string f3TerminalOutput4;
        private string f3TerminalOutput5;
        private string f3TerminalOutput6;
        private string f4TerminalOutput1;
        private string f4TerminalOutput2;
        private string f4TerminalOutput3;
        private string f4TerminalOutput4;
        private string f4TerminalOutput5;
        private string f4TerminalOutput6;
        private string f4TerminalOutput7;
        private string f5TerminalOutput1;
        private string f5TerminalOutput2;
        private string f5TerminalOutput3;
        private string f5TerminalOutput4;
        private string f5TerminalOutput5;
        private string f5TerminalOutput6;
        private string f6TerminalOutput1;
        private string f6TerminalOutput2;
        private string f6TerminalOutput3;
        private string f6TerminalOutput4;

        public DEActionId ActionId => DEActionId.NavigateToF7;
        public bool IsDebugIgnorable => true;

        /// <summary>
        /// Key passed to the window manager to find the tower window, whose components supply the
        /// tower and terminal controllers.
        /// </summary>
        private readonly string towerFilepath = "soft_Tower";
        /// <summary>
        /// Main hall node ids compared against the current navigation node to decide which moves
        /// reach the center.
        /// </summary>
        private readonly string mainHallEntranceNodeId = "mainHall_entrance";
        private readonly string mainHallCenterNodeId = "mainHall_center";
        private readonly string mainHallPortraitRoomNodeId = "mainHall_portraitRoomEntrance";
        private readonly string mainHallOrbRoomNodeId = "mainHall_orbRoomEntrance";

        /// <summary>
        /// Awaits each lookup in turn, so the strings load one after another. Keys
        /// F7TransitionOutput1 to 27 map in order onto the fields; for example, key 5 fills
        /// f3TerminalOutput1 and key 24 fills f6TerminalOutput1.
        /// </summary>
        private async Cysharp.Threading.Tasks.UniTask PreloadOutputLoc()
        {
            f2TerminalOutput1 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput1");
            f2TerminalOutput2 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput2");
            f2TerminalOutput3 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput3");
            f2TerminalOutput4 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput4");
            
            f3TerminalOutput1 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput5");
            f3TerminalOutput2 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput6");
            f3TerminalOutput3 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput7");
            f3TerminalOutput4 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput8");
            f3TerminalOutput5 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput9");
            f3TerminalOutput6 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput10");
            
            f4TerminalOutput1 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput11");
            f4TerminalOutput2 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput12");
            f4TerminalOutput3 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput13");
            f4TerminalOutput4 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput14");
            f4TerminalOutput5 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput15");
            f4TerminalOutput6 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput16");
            f4TerminalOutput7 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput17");
            
            f5TerminalOutput1 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput18");
            f5TerminalOutput2 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput19");
            f5TerminalOutput3 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput20");
            f5TerminalOutput4 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput21");
            f5TerminalOutput5 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput22");
            f5TerminalOutput6 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput23");
            
            f6TerminalOutput1 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput24");
            f6TerminalOutput2 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput25");
            f6TerminalOutput3 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput26");
            f6TerminalOutput4 = await Utils.LocalizationUtils.GetLocalizedTerminalString("F7TransitionOutput27");
        }

        public System.Collections.IEnumerator Execute()
        {
            // AsTask exposes IsCompleted so WaitUntil can poll it each frame. A faulted preload
            // also counts as completed, so any fields not yet filled stay null.
            var preloadTask = PreloadOutputLoc().AsTask();
            yield return new UnityEngine.WaitUntil(() => preloadTask.IsCompleted);
            
            var towerWindowController = Windows.DEWindowManager.Instance.GetWindow(towerFilepath);
            var towerController = towerWindowController.GetComponent<TowerController>();
            // Interaction is disabled and closing is blocked before any movement, so the player
            // cannot act during the transition. Tower input is turned on again as the last step.
            towerController.DisableInteraction();
            towerWindowController.SetCanCloseWindow(false);
            
            // move to the center node from the entrance, portraitRoomEntrance or orbRoomEntrance
            var currentNavigationState = Program.Tower.Navigation.TowerRoomNavigationController.Instance.GetCurrentNavigationState();
            // From the entrance, a single MoveForward reaches the center.
            if (currentNavigationState.currentNodeId == mainHallEntranceNodeId)
            {
                yield return Program.Tower.Navigation.TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
            }
            else if (currentNavigationState.currentNodeId == mainHallCenterNodeId)
            {
                //do nothing
            }
            else if (currentNavigationState.currentNodeId == mainHallPortraitRoomNodeId)
            {
                // From the portrait room entrance it takes a forward move then a right turn. The
                // orb room branch mirrors this with a left turn. Each move is awaited before the
                // next begins.
                yield return Program.Tower.Navigation.TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
                yield return Program.Tower.Navigation.TowerRoomNavigationController.Instance.TurnRight().ToCoroutine();
            }
            else if (currentNavigationState.currentNodeId == mainHallOrbRoomNodeId)
            {
                yield return Program.Tower.Navigation.TowerRoomNavigationController.Instance.MoveForward().ToCoroutine();
                yield return Program.Tower.Navigation.TowerRoomNavigationController.Instance.TurnLeft().ToCoroutine();
            }
            else
            {
                // Any other node only logs an error, and the rest of the sequence still runs from
                // the current position.
                UnityEngine.Debug.LogError("Calling DECameraNavigateToOrbRoomAction from an invalid position");
            }
            
            // GetComponent on the same window is called again below for terminalController, so
            // clears and prints act on the same terminal component.
            var towerTerminalController = towerWindowController.GetComponent<Program.Terminal.TerminalController>();
            var towerSceneNavigationController = TowerSceneNavigationController.Instance;
            

            // The fade-out targets the seventh floor and must complete before the terminal is
            // cleared and the first batch prints.
            yield return towerController.TransitionFadeOut(DETowerSection.SeventhFloor).ToCoroutine();
            towerTerminalController.ClearTerminal();
            
            var terminalController = towerWindowController.GetComponent<Program.Terminal.TerminalController>();
            
            // glitch effect to terminal output
            yield return terminalController.PrintOutput(f2TerminalOutput1);
            yield return terminalController.PrintOutput(f2TerminalOutput2);
            // The glitch3 one-shot and erratic chromatic aberration start between the second and
            // third lines of the first batch. The aberration stays on until it is switched off
            // during the f5 batch.
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.glitch3, 0.1f);
            PostProcessingVFXController.Instance.SetErraticChromaticAberrationActive(true);
            yield return terminalController.PrintOutput(f2TerminalOutput3);
            yield return new UnityEngine.WaitForSeconds(0.1f);
            yield return terminalController.PrintOutput(f2TerminalOutput4);
            
            // Every batch ends with a 0.3 second wait and a terminal clear, giving five screens of
            // text. Pauses inside a batch are 0.1 or 0.2 seconds.
            yield return new UnityEngine.WaitForSeconds(0.3f);
            towerTerminalController.ClearTerminal();
            
            yield return terminalController.PrintOutput(f3TerminalOutput1);
            yield return terminalController.PrintOutput(f3TerminalOutput2);
            yield return terminalController.PrintOutput(f3TerminalOutput3);
            yield return terminalController.PrintOutput(f3TerminalOutput4);
            yield return new UnityEngine.WaitForSeconds(0.2f);
            yield return terminalController.PrintOutput(f3TerminalOutput5);
            // The sharpen noise artifact turns on before the last f3 line and stays on until after
            // the last f6 line.
            PostProcessingVFXController.Instance.SetSharpenNoiseArtifactActive(true);
            yield return terminalController.PrintOutput(f3TerminalOutput6);
            
            yield return new UnityEngine.WaitForSeconds(0.3f);
            towerTerminalController.ClearTerminal();
            
            yield return terminalController.PrintOutput(f4TerminalOutput1);
            yield return new UnityEngine.WaitForSeconds(0.1f);
            yield return terminalController.PrintOutput(f4TerminalOutput2);
            yield return terminalController.PrintOutput(f4TerminalOutput3);
            yield return terminalController.PrintOutput(f4TerminalOutput4);
            yield return new UnityEngine.WaitForSeconds(0.1f);
            yield return terminalController.PrintOutput(f4TerminalOutput5);
            yield return terminalController.PrintOutput(f4TerminalOutput6);
            yield return terminalController.PrintOutput(f4TerminalOutput7);
            
            yield return new UnityEngine.WaitForSeconds(0.3f);
            towerTerminalController.ClearTerminal();
            
            yield return terminalController.PrintOutput(f5TerminalOutput1);
            yield return terminalController.PrintOutput(f5TerminalOutput2);
            // Chromatic aberration ends here, after running from the first batch into the f5
            // batch.
            PostProcessingVFXController.Instance.SetErraticChromaticAberrationActive(false);
            yield return terminalController.PrintOutput(f5TerminalOutput3);
            yield return terminalController.PrintOutput(f5TerminalOutput4);
            yield return new UnityEngine.WaitForSeconds(0.2f);
            yield return terminalController.PrintOutput(f5TerminalOutput5);
            yield return terminalController.PrintOutput(f5TerminalOutput6);
            
            yield return new UnityEngine.WaitForSeconds(0.3f);
            towerTerminalController.ClearTerminal();

            yield return terminalController.PrintOutput(f6TerminalOutput1);
            // Mega glitch starts during the final batch and stays on through the music stop,
            // section navigation and fade-in. It is cleared only after TransitionFadeIn completes.
            PostProcessingVFXController.Instance.SetMegaGlitchActive(true);
            yield return terminalController.PrintOutput(f6TerminalOutput2);
            yield return terminalController.PrintOutput(f6TerminalOutput3);
            yield return new UnityEngine.WaitForSeconds(0.1f);
            yield return terminalController.PrintOutput(f6TerminalOutput4);
            PostProcessingVFXController.Instance.SetSharpenNoiseArtifactActive(false);
            
            yield return new UnityEngine.WaitForSeconds(0.3f);
            towerTerminalController.ClearTerminal();
            
            // stop the tower music track
            MusicManager.Instance.StopSoftwareTrack(DESoftwareType.Tower);

            // travel to F7
            yield return towerSceneNavigationController.NavigateToTowerSection(DETowerSection.SeventhFloor).ToCoroutine();
            // Sent after the seventh floor section has loaded and before the fade-in starts.
            Event.DETrackTriggerEvent.Sender.SendTrackTriggerEvent();
            yield return towerController.TransitionFadeIn(false).ToCoroutine();
            PostProcessingVFXController.Instance.SetMegaGlitchActive(false);
            
            // Turns tower input on as the final step, once fade-in has finished and every effect
            // switched on above is off again.
            towerController.SetTowerInputState(true);
        }
    }
}
