/*
 * Pause menu for full-screen sequences. Enabling or disabling its GameObject sets the manager's
 * visibility flag and pauses or resumes player control. The public methods are for buttons and
 * hide the menu through the manager.
 */
namespace Cutscene.FullScreenSequence
{
    using OS.FullScreenSequence.Main;
    using OS.FullScreenSequence.UI;
    using OS.ScreenSaver;
    using UnityEngine;

    public class PauseMenuController : MonoBehaviour
    {
        [SerializeField] private FullScreenSequenceManager fssManager;
        [SerializeField] MaxSequenceScreenSaverController maxSequenceScreenSaverController;
        [SerializeField] SafeModeFSSScreenSaverController safeModeFssScreenSaverController;
        [SerializeField] AdminInterludeFSSScreenSaverController adminInterludeFssScreenSaverController;
        /// <summary>
        /// The flag and player control are tied to the GameObject's active state, so any path that
        /// activates or deactivates the menu keeps them in step.
        /// </summary>
        private void OnEnable()
        {
            fssManager.isCutscenePauseMenuVisible = true;
            fssManager.PausePlayerControllable();
        }

        private void OnDisable()
        {
            fssManager.isCutscenePauseMenuVisible = false;
            fssManager.ResumePlayerControllable();
        }

        public void ClosePauseMenu()
        {
            fssManager.HidePauseMenu();
        }

        /// <summary>
        /// Like ClosePauseMenu, this only asks the manager to hide the menu.
        /// </summary>
        public async void ExitFullScreenSequence() {
            fssManager.HidePauseMenu();
        }
    }
}
