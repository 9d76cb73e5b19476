/*
 * Starts the desktop once scene bootstrapping has finished, either straight from Awake or from the
 * completion event, then waits up to three seconds for the icon pool before choosing between the
 * admin interlude full-screen sequence and the normal desktop reveal. The remaining public methods
 * are called from outside. They fire hashed triggers on the attached Animator, make the blackout
 * image fully opaque, or reshow the screensaver when a transition ends while one is meant to be
 * showing.
 */
using Cysharp.Threading.Tasks;
using System;
using Audio;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Utils;
using UnityEngine;
using UnityEngine.UI;

namespace OS.ScreenSaver {
    public class ScreenSaverTransitioner : MonoBehaviour {
        [SerializeField] private Image blackoutImage;

        private Animator animator;

        // Initialize Base Animator States
        private static readonly int InitializeDesktop = Animator.StringToHash("InitializeDesktop");
        private static readonly int BlackoutDesktopAnim = Animator.StringToHash("BlackoutDesktop");
        private static readonly int ChangeFrom = Animator.StringToHash("ChangeFrom");

        /// <summary>
        /// Both orders are handled. If bootstrapping completed before this object woke, the event
        /// will not fire again for it, so the handler is called directly; otherwise it subscribes.
        /// </summary>
        private void Awake() {
            TryGetComponent(out animator);
            if (SceneBootstrapper.HasBootstrapCompleted) {
                OnDesktopInitialized();
            }
            else {
                SceneBootstrapper.OnBootstrapComplete += OnDesktopInitialized;
            }
        }

        private void OnDestroy() {
            // Unsubscribing is harmless when the direct path was taken, and it stops the static
            // event from calling into a destroyed object.
            SceneBootstrapper.OnBootstrapComplete -= OnDesktopInitialized;
        }

        private async void OnDesktopInitialized() {
            try {
                // A timeout only logs an error and the flow continues, so a pool that never
                // reports ready cannot hold the desktop back forever.
                await Program.FileExplorer.SelectableIconPool.Instance.HasFinishLoading().Timeout(TimeSpan.FromSeconds(3f));
            }
            catch (TimeoutException) {
                Debug.LogError("Icon pool never reported ready; proceeding to show desktop anyway.");
            }

            // All three conditions must hold: the interlude puzzle is cleared, the active scene is
            // the MaxDesktop scene, and the cutscene has not been seen. If any one fails, the
            // normal desktop is shown instead.
            if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A_2Interlude) && 
                DESceneUtils.GetCurrentActiveScene().name == DESceneUtils.GetSceneName(DEScene.MaxDesktop) && 
                !TowerPersistenceRepository.Instance.GetHasSeenAdminInterludeCutscene()) {
                await InitializeAdminInterlude();
            }
            else {
                ShowDesktop();
            }
        }

        private async UniTask InitializeAdminInterlude() {
            Debug.Log("trying to trigger cutscene");
            // The screensaver is set and awaited before the full-screen screen is triggered, so
            // the trigger acts on the interlude sequence.
            await ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.AdminInterludeFullScreenSequence, true);
            ControlPanelController.Instance.TriggerFSSScreenImmediate();
        }

        /// <summary>
        /// Custom function call to show menu if any screensaver transitions end;
        /// The Animator doesn't directly have a clean way of selecting states
        /// </summary>
        public void ScreenSaverTransitionFinish() {
            if (ControlPanelController.Instance.isScreenSaverShowing) {
                ControlPanelController.Instance.ShowScreenSaver();
            }
        }

        // ReSharper disable Unity.PerformanceAnalysis
        public void BlackoutDesktop() {
            // Instantly blackout the camera
            if (!blackoutImage) return;
            // Only alpha changes; the image keeps its RGB.
            var newColor = blackoutImage.color;
            newColor.a = 1f;
            blackoutImage.color = newColor;
        }

        public void ShowDesktop(bool muteLoginSFX = false) {
            // The login sound plays at 0.1 volume unless the caller mutes it.
            if (!muteLoginSFX) AudioController.PlayOneShot(FMODEvents.Instance.userLogin, 0.1f);
            animator.SetTrigger(InitializeDesktop);
        }

        public void TriggerChangeFrom() {
            animator.SetTrigger(ChangeFrom);
        }
    }
}
