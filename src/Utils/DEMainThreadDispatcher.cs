using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Main-thread anchor of the OS. Initialize must be called from the main thread (OSBootstrapper does it first thing),
    /// so that its GameObject is never created from a worker thread.
    /// </summary>
    public class DEMainThreadDispatcher : MonoBehaviour
    {
        private static DEMainThreadDispatcher instance;

        public static void Initialize()
        {
            // Repeat calls do nothing while the instance lives. A destroyed instance tests false,
            // so a new one is created.
            if (instance) return;

            var go = new GameObject("DEMainThreadDispatcher");
            // Kept across scene loads, so one anchor lasts the whole session.
            DontDestroyOnLoad(go);
            instance = go.AddComponent<DEMainThreadDispatcher>();
        }
    }
}
