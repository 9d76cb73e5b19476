/*
 * Keeps one scene-wide instance that spawns text boxes under a container and tracks them in a
 * list. activeTextController points to the newest box until that box is flushed or cleared, and
 * typing checks and skips go only to it. Boxes whose recipe asks to flush are destroyed flushDelay
 * seconds after they finish typing, and CleanupAllFloatingText destroys them all.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace OS.FullScreenSequence.UI
{
    /// <summary>
    /// Spawns the floating text boxes of the full-screen sequences and keeps track of the one being typed.
    /// </summary>
    public class FSSFloatingTextManager : MonoBehaviour
    {
        public static FSSFloatingTextManager Instance { get; private set; }

        [SerializeField] private FSSFloatingTextController floatingTextPrefab;
        [SerializeField] private RectTransform floatingTextContainer;
        [SerializeField] private float flushDelay = 2f;

        public FSSFloatingTextController activeTextController { get; private set; }

        private readonly List<FSSFloatingTextController> spawnedTextControllers = new();

        private void Awake()
        {
            // A second manager destroys its own GameObject, leaving the first one as Instance.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance, so a destroyed duplicate does not wipe
            // it.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void SpawnFloatingText(FSSFloatingTextRecipe recipe)
        {
            FSSFloatingTextController textController = Instantiate(floatingTextPrefab, floatingTextContainer);
            spawnedTextControllers.Add(textController);
            activeTextController = textController;

            if (recipe.FlushAfterComplete)
            {
                // Subscribed before ShowText starts, so a finish during that call is not missed;
                // the lambda captures this one box.
                textController.OnTypewriterFinished += () => FlushAfterDelay(textController).Forget();
            }

            textController.ShowText(recipe).Forget();
        }

        public bool IsTextTyping()
        {
            return activeTextController && activeTextController.IsTyping;
        }

        public void SkipActiveTypewriter()
        {
            if (activeTextController)
            {
                activeTextController.SkipTypewriter();
            }
        }

        public void CleanupAllFloatingText()
        {
            spawnedTextControllers.ForEach(textController =>
            {
                if (textController)
                {
                    Destroy(textController.gameObject);
                }
            });
            spawnedTextControllers.Clear();
            activeTextController = null;
        }

        private async UniTaskVoid FlushAfterDelay(FSSFloatingTextController textController)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(flushDelay));
            // Skips boxes already destroyed or already removed by CleanupAllFloatingText, so each
            // box is destroyed once.
            if (!textController || !spawnedTextControllers.Remove(textController))
            {
                return;
            }

            Destroy(textController.gameObject);
            // A newer box stays active; only the flushed box is cleared.
            if (activeTextController == textController)
            {
                activeTextController = null;
            }
        }
    }
}
