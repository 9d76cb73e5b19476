/*
 * Opens the NextRooms mall as a single window: an existing mall window is focused and returned,
 * otherwise a centered one is spawned under a loading cursor and set up either from saved
 * navigation data or from this file's starting scene.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using OS;
using Program;
using Program.Mall;
using Program.Terminal;
using Progress;
using Progress.SaveData;
using Progress.SaveData.NextRooms;
using Utils;
using Windows;

namespace Models {
    public class DEMall : DEFileData {
        public DEScene startingScene;

        public DEMall(DEScene startingScene) {
            this.startingScene = startingScene;
        }

        protected override async Task<WindowController> OnOpenFile(WindowRecipe windowRecipe) {
            windowRecipe.SoftwareType = DESoftwareType.Mall;
            windowRecipe.Filepath = file.GetFilepath();
            windowRecipe.SpawningType = WindowSpawningType.Centered;

            // Checked before spawning so a second open never creates a duplicate mall window.
            var maybeNextRooms = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            if (maybeNextRooms) {
                maybeNextRooms.FocusWindow();
                return maybeNextRooms;
            }

            // finally restores the default cursor even when spawning or setup throws.
            try {
                InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
                var windowController = await WindowSpawnerController.SpawnWindow(windowRecipe);
                return await ConfigureNextRooms(windowController);
            }
            finally {
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }
        }

        private async UniTask<WindowController> ConfigureNextRooms(WindowController windowController) {
            var mallController = windowController.GetComponent<NextRoomWindowController>();
            var mallNavigationData = NextRoomsPersistenceRepository.Instance.GetNavigationData();
            // Saved navigation data wins over startingScene and also supplies the spawn point;
            // without it the starting scene is used with an empty spawn point id.
            if (mallNavigationData is not null) {
                // InitializeMall is awaited before SetupMall for the same scene.
                await mallController.InitializeMall(mallNavigationData.startingScene);
                await mallController.SetupMall(mallNavigationData.startingScene, mallNavigationData.spawnPointId);
            }
            else {
                await mallController.InitializeMall(startingScene);
                await mallController.SetupMall(startingScene, "");
            }

            var title = await LocalizationUtils.GetLocalizedSoftwareString("NextRooms_Title");
            windowController.SetupAndFocusWindow(title, DESoftwareType.Mall, "soft_NextRooms", mallController);

            return windowController;
        }
    }
}
