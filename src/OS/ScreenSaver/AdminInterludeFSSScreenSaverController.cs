/*
 * Plays a full-screen sequence when the screen saver is shown, and stays locked while the admin
 * interlude cutscene has started but has not been seen. Escaping clears the started flag, awaits
 * switching the chosen screen saver to Text, and then deactivates this one.
 */
using Cysharp.Threading.Tasks;
using DEInput;
using OS.FullScreenSequence.Main;
using Progress.Actions;
using Progress.SaveData.Tower;
using UnityEngine;
using UnityEngine.InputSystem;

namespace OS.ScreenSaver
{
    public class AdminInterludeFSSScreenSaverController : ScreenSaverController
    {
        [SerializeField] private SequenceData postMallSequence;
        [SerializeField] private bool allowEscape = true;
        [SerializeField] private FullScreenSequenceManager fullScreenSequenceManager;
        private PlayerControls mallControls;

        public async UniTask EscapeFullScreenSequence(InputAction.CallbackContext context)
        {
            // Cleared first, so IsLockedInScreenSaver returns false from here on.
            TowerPersistenceRepository.Instance.SetHasAdminInterludeCutsceneStarted(false);

            await new DESetScreenSaverAction
            {
                screenSaver = DEScreenSaver.Text
            }.Execute().ToUniTask();

            DeactivateScreenSaver();
        }

        public override bool IsLockedInScreenSaver()
        {
            return TowerPersistenceRepository.Instance.HasAdminInterludeCutsceneStarted() && !TowerPersistenceRepository.Instance.GetHasSeenAdminInterludeCutscene();
        }

        public override async void ActivateScreenSaver()
        {
            base.ActivateScreenSaver();
            // Runs after the base call has shown the screen saver objects and stamped its start
            // time.
            await fullScreenSequenceManager.PlaySequence(postMallSequence);
        }
    }
}
