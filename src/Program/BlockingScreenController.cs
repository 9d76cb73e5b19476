/*
 * Drives a full-screen blocking overlay. Its canvas sort order is set from outside. A click on it
 * plays a warning sound, then shakes and highlights the window it was configured with. Its image
 * alpha can be faded with a tween or set at once. ConfigureBlockingScreen needs Awake to have run
 * first, since it uses the WindowController found there.
 */
using Audio;
using UnityEngine;
using UnityEngine.UI;
using Windows;
using DG.Tweening;

namespace Program
{
    public class BlockingScreenController : DEScreenObject
    {
        [SerializeField] private Canvas  localCanvas;
        [SerializeField] private Image   blockingScreenImage; // assign in inspector
        public bool IsCutsceneBlockingScreen { get; private set; }
        
        private WindowController windowController;
        private WindowController blockingWindow;
        private GameObject highlightGameObject;

        void Awake()
        {
            // ConfigureBlockingScreen relies on this component being found on the same GameObject.
            TryGetComponent(out windowController);
        }
        
        public override void SetCanvasOrderInLayer(int sortOrder)
        {
            localCanvas.sortingOrder = sortOrder;
        }

        public override FocusableType FocusableType => FocusableType.BlockingScreen;

        /// <summary>
        /// Configures the blocking screen window
        /// </summary>
        public void ConfigureBlockingScreen(WindowController blockingWindowController)
        {
            blockingWindow = blockingWindowController;
            windowController.FinalizeFirstTimeSpawning();
        }

        public void SetCutsceneBlockingScreen(bool isCutsceneBlockingScreen)
        {
            IsCutsceneBlockingScreen = isCutsceneBlockingScreen;
        }

        /// <summary>
        /// Handles clicking on the blocking screen
        /// </summary>
        public void HandleBlockingClick()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.alertWarning);
            // The null-conditional calls mean a click before ConfigureBlockingScreen only plays
            // the sound.
            blockingWindow?.ShakeWindow();
            blockingWindow?.HighlightFocus();
        }

        public void UpdateBlockingScreenAlpha(float newAlpha, float animTime, System.Action onComplete = null)
        {
            // With no image assigned, this returns without calling onComplete.
            if (!blockingScreenImage) return;

            var col = blockingScreenImage.color;
            // With animTime above zero, only alpha tweens, RGB is kept, and onComplete fires when
            // the tween ends. With zero or a negative time, alpha is set at once and onComplete is
            // called synchronously.
            if (animTime > 0)
            {
                blockingScreenImage.DOColor(new Color(col.r, col.g, col.b, newAlpha), animTime)
                    .OnComplete(() => onComplete?.Invoke());
            }
            else
            {
                col.a = newAlpha;
                blockingScreenImage.color = col;
                onComplete?.Invoke();
            }
        }
    }
}
