/*
 * Opens a terminal shell window that runs a startup command. A loading cursor and a 0.8 second
 * pause precede spawning; the window is marked as a unique instance and, in NoCloseMode, cannot be
 * closed. The startup command is sent only after the terminal controller reports its Awake as
 * completed.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using OS;
using Program;
using Program.Terminal;
using Utils;
using Windows;

namespace Models {
    public class DENosShell : DEFileData {
        public string StartupCommand;
        public bool NoCloseMode;

        public DENosShell(string startupCommand, bool noCloseMode) {
            StartupCommand = startupCommand;
            NoCloseMode = noCloseMode;
        }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            windowRecipe.SoftwareType = DESoftwareType.Terminal;
            windowRecipe.Filepath = file.GetFilepath();

            InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
            await UniTask.Delay(TimeSpan.FromSeconds(0.8f));

            var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
            windowController.SetUniqueInstance(true);

            InputController.Instance.SetVirtualCursorImage(DECursor.Default);

            return await ConfigureTerminalShell(windowController);
        }

        private async Task<WindowController> ConfigureTerminalShell(WindowController windowController) {
            // Closable is the inverse of NoCloseMode, e.g. NoCloseMode true gives a window with
            // closing disabled.
            windowController.SetWindowClosable(!NoCloseMode);

            var terminalController = windowController.GetComponent<TerminalController>();
            terminalController.ConfigureSoftwareFile(file);

            windowController.SetupAndFocusWindow(file.filename, DESoftwareType.Terminal, file.GetFilepath());

            // Waiting on AwakeCompleted keeps the command from reaching a controller that has not
            // finished initializing.
            await terminalController.AwakeCompleted;
            await terminalController.ConfigureWithStartupStringCommand(StartupCommand);

            return windowController;
        }
    }
}
