using System.Collections;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Starts a coroutine that must not be cut short with the object that asked for it
    /// (a playable that ends, a room scene that unloads): it runs on the global DECoroutineRunner.
    /// </summary>
    public static class DEInterruptableCoroutine
    {
        /// <summary>
        /// The coroutine belongs to the global runner, so it must be stopped there, not on the
        /// caller's MonoBehaviour.
        /// </summary>
        public static Coroutine RunCoroutine(IEnumerator routine)
        {
            return DECoroutineRunner.Run(routine);
        }
    }
}
