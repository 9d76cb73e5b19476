/*
 * Moves the tower to the serialized section. It finds the tower window, fades out toward that
 * section, clears the terminal, navigates to the section, fades back in and turns tower input on.
 * Each async step is awaited as a coroutine, so these steps run strictly in order.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Program.Tower;

namespace Progress.Actions.Tower
{
    public class DETowerNavigateToSceneAction : DEAction
    {
        private readonly string towerFilepath = "soft_Tower";
        [UnityEngine.SerializeField] private DETowerSection towerSection;

        public DEActionId ActionId => DEActionId.NavigateToTowerScene;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            // Both the tower controller and the terminal controller are read from this window's
            // components.
            var towerWindowController = Windows.DEWindowManager.Instance.GetWindow(towerFilepath);
            var towerController = towerWindowController.GetComponent<TowerController>();
            var towerTerminalController = towerWindowController.GetComponent<Program.Terminal.TerminalController>();

            var towerSceneNavigationController = Program.Tower.Navigation.TowerSceneNavigationController.Instance;

            yield return towerController.TransitionFadeOut(towerSection).ToCoroutine();
            towerTerminalController.ClearTerminal();

            yield return towerSceneNavigationController.NavigateToTowerSection(towerSection).ToCoroutine();
            yield return towerController.TransitionFadeIn(false).ToCoroutine();
            // Input is enabled only after the fade-in has completed.
            towerController.SetTowerInputState(true);
        }
    }
}
