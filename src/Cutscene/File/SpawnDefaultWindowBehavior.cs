/*
 * Opens a software window once per timeline playback. The hasExecuted flag is cleared in
 * OnGraphStart and set on the first OnBehaviourPlay. The spawn then runs as a fire-and-forget
 * UniTask. It reuses an existing unique-instance window or spawns a new one from a recipe. It
 * applies closability and focus, and records the new window's GameObject on CutsceneController.
 */
namespace Cutscene.File
{
    using Cysharp.Threading.Tasks;
    using Program;
    using UnityEngine;
    using UnityEngine.Playables;
    using Windows;

    public class SpawnDefaultWindowBehavior : PlayableBehaviour
    {
        public float posX;
        public float posY;
        public DESoftwareType softwareType;
        public string windowTitle;
        public WindowSpawningType windowSpawningType;
        public bool RemoveCloseButtons;
        /// <summary>
        /// Per-instance guard. OnBehaviourPlay can fire again when a paused graph resumes, and
        /// without this flag each resume would spawn another window.
        /// </summary>
        private bool hasExecuted = false;

        public override void OnGraphStart(Playable playable)
        {
            hasExecuted = false; // Reset for each playback
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info){
            if (hasExecuted)
            {
                Debug.Log($"[SpawnDefaultWindowBehavior] Already executed, skipping for {softwareType}");
                return;
            }
            
            hasExecuted = true;
            Debug.Log($"[SpawnDefaultWindowBehavior] Spawning window for {softwareType}");
            // Forget means the timeline keeps playing without waiting for the spawn. Errors inside
            // SpawnWindowAsync are caught and logged there, not passed back to the timeline.
            SpawnWindowAsync().Forget();
        }

        private async UniTaskVoid SpawnWindowAsync()
        {
            try
            {

                var techFilepath = softwareType.DefaultFilepath();
                var windowRecipe = new WindowRecipe(softwareType,
                    techFilepath,
                    windowSpawningType,
                    new Vector2(posX, posY));

                // Only a window flagged IsUniqueInstance is reused. A non-unique existing window
                // still leads to a fresh spawn below.
                var existingWindow = DEWindowManager.Instance.GetWindow(softwareType);

                // Check if a window already exists with my filepath, and if so don't proceed.
                if (existingWindow != null && existingWindow.IsUniqueInstance)
                {
                    existingWindow.SetWindowClosable(!RemoveCloseButtons);
                    existingWindow.FocusWindow(false);
                    return;
                }

                // SpawnWindow may return null. In that case configuration, closability and the
                // LastSpawnedCutsceneGameObject update are all skipped.
                var newWindow = await WindowSpawnerController.SpawnWindow(windowRecipe);

                if (newWindow != null)
                {
                    var softwareController = newWindow.GetComponent<SoftwareController>();
                    if (softwareController != null)
                    {
                        softwareController.ConfigureDefaultState();
                    }

                    newWindow.SetWindowClosable(!RemoveCloseButtons);
                    newWindow.FocusWindow(false);

                    // Set only for newly spawned windows, never for the reused window in the
                    // early-return path above.
                    CutsceneController.LastSpawnedCutsceneGameObject = newWindow.gameObject;
                    
                }

                // Logged even when SpawnWindow returned null.
                Debug.Log($"[SpawnDefaultWindowBehavior] Successfully spawned {softwareType}");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[SpawnDefaultWindowBehavior] Error spawning window: {ex}");
            }
        }
    }
}
