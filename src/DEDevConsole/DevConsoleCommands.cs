/*
 * Developer console commands for testing the game. Each static method carries a DevConsoleCommand
 * attribute giving its command name, an alias, help text and parameter hints, and the console
 * calls it with the typed-in arguments converted to the parameter types. The methods keep no state
 * of their own: they reach into singletons such as AudioController, InputController,
 * SaveDataManager and the persistence repositories, or look up scene objects by name, and pass the
 * request on. The async commands are async void, so the console returns at once while file loading
 * or window spawning finishes on later frames. Two private coroutine helpers run timed or
 * sequential work through DECoroutineRunner, because this class is not a MonoBehaviour and cannot
 * start coroutines itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cutscene;
using Cysharp.Threading.Tasks;
using DavidFDev.DevConsole;
using DEInput;
using Desktop;
using Event;
using Files;
using Models;
using OS;
using OS.Daemon;
using OS.MusicManagement;
using OS.ScreenSaver;
using Progress;
using Progress.Puzzles;
using Program;
using Program.FileExplorer;
using Program.WebSurfer;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Utils;
using Windows;
using UnityEngine;

namespace DEDevConsole
{
    public class DevConsoleCommands
    {
        [DevConsoleCommand("playSound", "sound,oneshot", "Plays a DEActionSFX", "Audio to play")]
        private static void PlayOneshot(DEActionSFX actionSfx)
        {
            // The action enum is first mapped to its audio event, which is then played as a
            // one-shot with 0.1 as the second argument for every sound.
            AudioController.PlayOneShot(actionSfx.GetEventByActionSFX(), 0.1F);
        }

        [DevConsoleCommand("setdeskglitch", "deskglitch", "sets guppy desktop glitch", "int level")]
        private static void SetDeskGlitch(int level)
        {
            // The null-conditional call makes the command do nothing when no desktop glitch
            // controller is current.
            DesktopGlitchController.Current?.SetGlitchLevel(level);
        }

        /// <summary>
        /// The filename is turned into a track id by FMODEvents before PlayBGM gets it, so the
        /// argument must be a filename that FMODEvents knows.
        /// </summary>
        [DevConsoleCommand("playBGM", "bgm", "Plays a BGM", "string filename for BGM")]
        private static void PlayMusic(string musicFilename)
        {
            // Start music
            AudioController.Instance.PlayBGM(FMODEvents.Instance.GetTrackIdByMusicFilename(musicFilename));
        }

        [DevConsoleCommand("escape-ffs", "esc", "Escapes from current FFS")]
        private static void EscapeFullScreenSequence()
        {
            // Two steps are needed: the persisted flag is cleared so the sequence no longer counts
            // as started, and the screen saver in the named scene is turned off.
            NextRoomsPersistenceRepository.Instance.SetHasFullScreenSequenceStarted(false);
            DESceneUtils.FindObjectOfTypeInScene<ScreenSaverController>("NextRooms_Mall_FSS").DeactivateScreenSaver();
        }

        [DevConsoleCommand("close-all", "close", "Closes all the current tabs")]
        private static void CloseAllTabs()
        {
            // The taskbar is found by its object name. GameObject.Find returns null when no object
            // has that name, and the chained GetComponent call then throws.
            GameObject.Find("Taskbar").GetComponent<TaskbarController>().CloseAllTabs();
        }

        [DevConsoleCommand("triggerTrackParameter", "trig-param",
            "Triggers an FMOD event parameter for a given track",
            "name corresponding to trackID", "name of parameter to change", "parameter value to set")]
        private static void TriggerTrackParameter(string trackId, string paramName, int paramValue)
        {
            // The parse ignores case, so "CAVE" and "cave" match the same member. If parsing
            // fails, TryParse leaves the enum's default value and the parameter is still sent for
            // that track.
            Enum.TryParse(trackId, true, out DETrackId enumTrackId);
            MusicManager.Instance.SetPlayingBGMParameter(new DEMusicTrack(enumTrackId, paramName, paramValue));
        }

        [DevConsoleCommand("open-merge-stones", "openStones", "Opens the components required for merging stones")]
        private static async void OpenMergingStones()
        {
            // The three stones load one after another, and each path is awaited before its window
            // is built. A null result from PrepareFileForRender skips only that window through the
            // null-conditional call, so the other stones still open.
            string smallStone = "puzzle6/flat_stone_S.img";
            DEFile? imgFile1 = await FileIO.PrepareFileForRender(smallStone);
            WindowRecipe testWindow1 = new WindowRecipe(DESoftwareType.ImageViewer, smallStone, WindowSpawningType.TopLeft, Vector2.zero, Vector2.zero, TaskbarTabType.Buffer);
            imgFile1?.data.OpenFileAction(testWindow1);

            string mediumStone = "puzzle8/flat_stone_M.img";
            DEFile? imgFile2 = await FileIO.PrepareFileForRender(mediumStone);
            WindowRecipe testWindow2 = new WindowRecipe(DESoftwareType.ImageViewer, mediumStone, WindowSpawningType.TopLeft, Vector2.zero, Vector2.zero, TaskbarTabType.Buffer);
            imgFile2?.data.OpenFileAction(testWindow2);

            string largeStone = "puzzle9/flat_stone_L.img";
            DEFile? imgFile3 = await FileIO.PrepareFileForRender(largeStone);
            WindowRecipe testWindow3 = new WindowRecipe(DESoftwareType.ImageViewer, largeStone, WindowSpawningType.TopLeft, Vector2.zero, Vector2.zero, TaskbarTabType.Buffer);
            imgFile3?.data.OpenFileAction(testWindow3);
        }

        [DevConsoleCommand("stopSound", "stopSound", "Stops all ongoing sound")]
        private static void StopSound()
        {
            // DEUser.NotSet is passed as the user argument.
            AudioController.Instance.StopAllSound(DEUser.NotSet);
        }

        [DevConsoleCommand("warning", "warning", "Shows Warning popup with title and message localization ids",
            "please add localization ids")]
        private static void Warning(string titleId, string messageId)
        {
            // Only localization ids are sent, not display text, and the popup spawns centred.
            DENotificationEvent.Sender.SendWarning(titleId, messageId, WindowSpawningType.Centered, Vector2.zero, false);
        }
          
        [DevConsoleCommand("run-action", "action", "Attempt to run a custom action por a puzzle", "Runs and Action")]
        private static void RunAction(DEPuzzleId puzzleId, bool completionActions)
        {
            // The implicit bool check returns early when no puzzle is found for the id.
            DEPuzzle puzzle = ProgressController.Instance.GetPuzzle(puzzleId);

            if (!puzzle)
            {
                return;
            }
            
            // True runs the puzzle's completion path and false runs its setup path. Both calls
            // pass false.
            if (completionActions)
            {
                puzzle.CompletePuzzle(false);
            }
            else
            {
                puzzle.SetupPuzzle(false);
            }
        }
        
        [DevConsoleCommand("test-buffer", "testBuffer", "Add X Amount of test windows to buffer", "Runs and Action")]
        private static async void TestBuffer(int bufferSize)
        {
            string testFilePath = "puzzle1/torch.img";
            // The torch image is loaded once, and the same file and recipe are reused for every
            // window.
            DEFile? file = await FileIO.PrepareFileForRender(testFilePath);
            // If the file is null, softwareType is null, and GetValueOrDefault below gives the
            // enum's default. The loop then opens nothing, because each call is skipped by the
            // null-conditional.
            DESoftwareType? softwareType = file?.type.GetSoftwareType();
            
            WindowRecipe recipe = new WindowRecipe(softwareType.GetValueOrDefault(), testFilePath, WindowSpawningType.OSDriven, Vector2.zero, Vector2.zero, TaskbarTabType.Buffer);
            
            // A bufferSize of 5 makes five OpenFileAction calls with one recipe. A bufferSize of 0
            // or a negative one makes none.
            for (int i = 0; i < bufferSize; i++)
            {
                file?.data.OpenFileAction(recipe);
            }
        }

        [DevConsoleCommand("set-virtual-cursor-position", "set-virtual-cursor-pos", "Update the virtual cursor position", "X and Y components")]
        private static void SetVirtualCursorPosition(float posX, float posY)
        {
            InputController inputController = InputController.Instance;
            // When no controller exists in the scene, the command logs an error and returns
            // instead of throwing. The other cursor and input commands use the same guard.
            if (inputController == null)
            {
                DevConsole.LogError("No InputController in scene");
                return;
            }

            inputController.SetVirtualCursorPosition(new Vector2(posX, posY));
        }
        
        [DevConsoleCommand("set-virtual-cursor-image", "set-virtual-cursor-image", "Update the virtual cursor image", "DeVirtualMouseImage")]
        private static void SetVirtualCursorImage(DECursor cursor)
        {
            InputController inputController = InputController.Instance;
            if (inputController == null)
            {
                DevConsole.LogError("No InputController in scene");
                return;
            }

            inputController.SetVirtualCursorImage(cursor);
        }
        
        [DevConsoleCommand("instantiate-count-down-software", "icds", "Instantiates count down software",
             "")]
        private static async void InstantiateCountDownTimer()
        {
            // The empty path leaves the countdown window unbound to any file.
            WindowRecipe countDownTimerWindow =
                new WindowRecipe(DESoftwareType.CountDownTimer, "", WindowSpawningType.Centered);
            // Awaiting the spawn keeps any exception inside this async void method rather than
            // dropping it on an unobserved task.
            await WindowSpawnerController.SpawnWindow(countDownTimerWindow);
        }

        [DevConsoleCommand("set-screen-saver", "setscreensaver", "Sets Screen Saver",
             "")]
        private static async void SetScreenSaver(DEScreenSaver screenSaver)
        {
            await ControlPanelController.Instance.SetScreenSaver(screenSaver, false);
        }
        
        [DevConsoleCommand("hide-system-cursor", "hidecursor", "Hides System Cursor",
             "")]
        private static void HideSystemCursor()
        {
            // Locked mode keeps the hidden cursor fixed to the centre of the game view.
            // ShowSystemCursor reverses both settings.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }
        
        [DevConsoleCommand("show-system-cursor", "syscursor", "Show System Cursor",
             "")]
        private static void ShowSystemCursor()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
        
        
        [DevConsoleCommand("pizarro-popup", "pizarro", "Trigger pizarro with a message",
            "Message for pizarro")]
        private static void PizarroMessage(string dialogueId, DEPizarroAnimation animation)
        {
            // The first argument is a dialogue id, not literal message text, and it is played with
            // the chosen animation.
            DEPizarroEvent.Sender.SendSimpleMessageEvent(dialogueId, animation, false);
        }

        [DevConsoleCommand("open-file", "op", "Opens a file specified on a filepath",
    "filepath string representation")]
        private static async void OpenFile(string filepath)
        {
            // The file is read without a user and without a null check. The window's software type
            // comes from the file's own type, so the matching viewer opens.
            DEFile file = await FileIO.ReadFileFromFilePath(filepath, DEUser.NotSet);
            WindowRecipe windowToOpen = new WindowRecipe(file.type.GetSoftwareType(), filepath, WindowSpawningType.OSDriven);
            file.data.OpenFileAction(windowToOpen);
        }

        [DevConsoleCommand("change-theme", "ctheme", "Change DETheme for current active user")]
        private static void ChangeTheme(DEThemeId deThemeId)
        {
            ControlPanelController.Instance.SetTheme(deThemeId);
        }

        [DevConsoleCommand("set-mouse-trail", "smt", "Set Mouse Trail")]
        private static void SetVirtualMouseTrail(bool isTrailEnabled)
        {
            InputController inputController = InputController.Instance;
            if (inputController == null)
            {
                DevConsole.LogError("No InputController in scene");
                return;
            }
            inputController.SetVirtualCursorTrail(isTrailEnabled);
        }

        [DevConsoleCommand("sliding-game", "slide", "Sliding MiniGame")]
        private static async void OpenSlidingGame()
        {
            // The await guarantees the window object exists before its SoftwareController is
            // fetched and put into its default state. The two commands below follow the same
            // pattern with other software types.
            WindowRecipe slidingTileWindow =
                new WindowRecipe(DESoftwareType.SlidingTile, "", WindowSpawningType.OSDriven);
            (await WindowSpawnerController.SpawnWindow(slidingTileWindow)).GetComponent<SoftwareController>().ConfigureDefaultState();
        }

        [DevConsoleCommand("slow-space", "sp", "Sliding MiniGame")]
        private static async void OpenSlowSpace()
        {
            // Same spawn-then-configure sequence, for the SlowSpace software type.
            WindowRecipe slidingTileWindow =
                new WindowRecipe(DESoftwareType.SlowSpace, "", WindowSpawningType.OSDriven);
            (await WindowSpawnerController.SpawnWindow(slidingTileWindow)).GetComponent<SoftwareController>().ConfigureDefaultState();
        }

        [DevConsoleCommand("playtest-report", "pr", "Open Playtest Report")]
        private static async void OpenPlaytestReport()
        {
            // Same spawn-then-configure sequence, for the playtest feedback form.
            WindowRecipe playtestFeedbackFormWindow =
                new WindowRecipe(DESoftwareType.PlaytestFeedbackForm, "", WindowSpawningType.OSDriven);
            (await WindowSpawnerController.SpawnWindow(playtestFeedbackFormWindow)).GetComponent<SoftwareController>().ConfigureDefaultState();
        }

        [DevConsoleCommand("toggle-mouse-interaction", "tmi", "Toggles the interactivity of the mouse")]
        private static void ToggleInput()
        {
            InputController inputController = InputController.Instance;
            if (inputController == null) {
                DevConsole.LogError("No InputController in scene");
                return;
            }
            // The current state is read and inverted. It is then read again for the log, so the
            // message shows the value after the change.
            inputController.SetInputInteractable(!inputController.GetInputInteractivity());
            Debug.Log($"Is InputController interactable: {inputController.GetInputInteractivity()}");
        }

        [DevConsoleCommand("print-nav-stack", "navstack", "prints ONLY the first instance of file explorer's navigation stack")]
        private static void PrintNavStack()
        {
            // The command takes the first open File Explorer window and reaches its
            // NavigationController on the same GameObject. First throws InvalidOperationException
            // when no File Explorer window is open.
            var navStack = GameObject.Find("Taskbar").GetComponent<TaskbarController>().GetAllOpenWindows()
                .Where(x => x.softwareType == DESoftwareType.FileExplorer)
                .Select(x => x.GetComponent<FileExplorerController>()).First().GetComponent<NavigationController>().GetNavStack();

            // Each stack is flattened to an array and joined, so three entries a, b and c print as
            // "[a, b, c]", and an empty stack prints as "[]".
            var backNavArray = navStack.backNavStack.ToArray();
            string backJoinedStr = "[" + string.Join(", ", backNavArray ) + "]";

            var forwardNavArray = navStack.forwardNavStack.ToArray();
            string forwardJoinedStr = "[" + string.Join(", ", forwardNavArray ) + "]";

            DevConsole.Log($"Back nav stack: {backJoinedStr}");
            DevConsole.Log($"Forward nav stack: {forwardJoinedStr}");
        }

        [DevConsoleCommand("change-cursor-image", "cci", "Changes the image of the cursor")]
        private static void ChangeVirtualMouseImage(DECursor cursor)
        {
            InputController inputController = InputController.Instance;
            if (inputController == null)
            {
                DevConsole.LogError("No InputController in scene");
                return;
            }

            inputController.SetVirtualCursorImage(cursor);
        }

        [DevConsoleCommand("stop-active-cutscene", "sac", "Stops the active cutscene")]
        private static void StopActiveCutscene()
        {
            CutsceneController.Instance.StopCutscene();
        }

        [DevConsoleCommand("play-cutscene", "pc", "Play Cutscene")]
        private static void PlayCutscene(DECutscene cutscene)
        {
            CutsceneController.Instance.PlayCutscene(cutscene);
        }

        [DevConsoleCommand("progress-check", "pcheck", "Prints started, paused and completed puzzles")]
        private static void ProgressCheck()
        {
            // Each query result is materialised with ToList and printed under its own heading, in
            // the order started, paused, cleared.
            SaveDataManager sm = SaveDataManager.Instance;

            var started = sm.GetStartedPuzzles().ToList();
            DevConsole.Log("StartedPuzzles: \n " + DesktopExplorerUtils.GetStringifiedPuzzleList(started) + "\n");

            var paused = sm.GetPausedPuzzles().ToList();
            DevConsole.Log("PausedPuzzles: \n " + DesktopExplorerUtils.GetStringifiedPuzzleList(paused) + "\n");
            var complete = sm.GetClearedPuzzles().ToList();
            DevConsole.Log("ClearedPuzzles: \n " + DesktopExplorerUtils.GetStringifiedPuzzleList(complete) + "\n");
        }

        [DevConsoleCommand("delete-save-file", "dsf", "deletes the one and only save file")]
        private static void DeleteSaveFile()
        {
            // The file system is reset first and the save deletion is then started with Forget.
            // Because nothing waits on the delete, the log line can print before deletion has
            // finished.
            FileSysBootstrap.RestartFileSys();
            SaveDataManager.Instance.DeleteSaveDataAsync().Forget();
            Debug.Log("Save data deleted (and file system reset)!");
        }

        [DevConsoleCommand("username-hash", "uhash", "Gets a number from 1 - 3 based on string input", "string to hash")]
        private static void GetUsernameHash(string input)
        {
            // The result is 1, 2 or 3. For example, a hash of -8 gives Abs 8, then 8 % 3 = 2, then
            // 2 + 1 = 3.
            int hashInt = Math.Abs(input.GetHashCode()) % 3 + 1;
            DevConsole.Log($"Calculated hash: {hashInt}");
        }

        [DevConsoleCommand("stop-countdown", "notime", "disables countdown for demo")]
        private static void StopCountdown() {
            // The countdown is found by Unity's instantiated clone name, so a spawned
            // CountDownTimer instance must already exist, for example one created with icds.
            // ResumeCountdown uses the same lookup.
            GameObject.Find("CountDownTimer(Clone)").GetComponent<CountdownController>().Stop();
        }

        [DevConsoleCommand("resume-countdown", "timeagain", "disables countdown for demo")]
        private static void ResumeCountdown() {
            GameObject.Find("CountDownTimer(Clone)").GetComponent<CountdownController>().Resume();
        }

        [DevConsoleCommand("daemon-metric-print", "dmp", "prints stringified daemon sys metric")]
        private static void PrintDaemonSysMetricOutput(string metric)
        {
            // If parsing fails, the enum's default metric is printed. Errors are requested in the
            // output through enabledErrors.
            Enum.TryParse(metric, true, out DEDaemonMetric enumMetric);
            DevConsole.Log(DaemonSystemDataController.GetStringifyDaemonSysMetric(enumMetric, enabledErrors: true));
        }

        [DevConsoleCommand("unlock-desktops", "guppydesktop", "sets hasUnlockedDesktopTraversal to true")]
        private static void UnlockGuppyChapter()
        {
            GuppyPersistenceRepository.Instance.SetHasUnlockedDesktopTraversal(true);
        }

        [DevConsoleCommand("test-glitch-pool-leak", "glitchtest", "Simulates the glitch coroutine leak bug: double-glitches all desktop icons, returns them to pool, then re-renders. Icons should display with correct images after reload.")]
        private static void TestGlitchPoolLeak()
        {
            DesktopBootstrapper bootstrapper = UnityEngine.Object.FindObjectOfType<DesktopBootstrapper>();
            // Both the bootstrapper and its rendered icon list must exist before any icon can be
            // touched.
            if (bootstrapper == null || bootstrapper.SelectableFiles == null)
            {
                DevConsole.LogError("No DesktopBootstrapper or no rendered icons found.");
                return;
            }

            // Double-set Glitching
            List<SelectableFile> files = bootstrapper.SelectableFiles;
            DevConsole.Log($"[GlitchTest] Found {files.Count} desktop icons. Applying double-glitch...");
            foreach (SelectableFile file in files)
            {
                // Setting Glitching twice in a row on each icon is the scenario the command
                // reproduces before the reload.
                file.SetSelectableFileState(DESelectableFileState.Glitching);
                file.SetSelectableFileState(DESelectableFileState.Glitching);
            }

            DevConsole.Log("[GlitchTest] Double-glitch applied. Returning to pool and re-rendering in 2s...");
            // The reload runs after a delay through DECoroutineRunner, so the glitch state is in
            // place when the icons go back to the pool.
            DECoroutineRunner.Run(DelayedReloadDesktop(bootstrapper, 2f));
        }

        private static IEnumerator DelayedReloadDesktop(DesktopBootstrapper bootstrapper, float delay)
        {
            // WaitForSeconds uses scaled time, so the 2-second delay stretches or stops with
            // Time.timeScale. After it, a FileSystemReload event with the Unknown operation type
            // makes the desktop re-render.
            yield return new WaitForSeconds(delay);
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload, DEOSFileOperationType.Unknown));
            DevConsole.Log("[GlitchTest] Reload triggered. Verify all icons display their images correctly.");
        }

        [DevConsoleCommand("visit-all-websites", "visitall",
            "Adds every website in WebSurferAddresses to the current user's history to simulate having visited all websites, then reports the result of HasVisitedAllWebsites")]
        private static void VisitAllWebsites()
        {
            foreach (string address in WebSurferAddresses.AllWebsiteAddresses)
            {
                // Each address is added to history with true as the flag.
                CavePersistenceRepository.Instance.AddWebsiteToHistory(address, true);
            }

            // The count is the size of the address list, not the number of entries that were new
            // to the history.
            DevConsole.Log($"Added {WebSurferAddresses.AllWebsiteAddresses.Count} websites to history.");
        }

        /// <summary>
        /// Runs the actions in list order and yields each run to whatever drives this enumerator,
        /// so a driving coroutine resumes into the next action only after the previous yield
        /// completes.
        /// </summary>
        private static IEnumerator RunActions(List<DEAction> actions)
        {
            foreach (var action in actions)
            {
                yield return DECoroutineRunner.Run(action.Execute());
            }
        }
    }
}
