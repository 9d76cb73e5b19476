using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace Utils
{
    /// <summary>
    /// Awaitable forms of the engine's asynchronous scene operations.
    /// </summary>
    public static class AsyncOperationExtensions
    {
        /// <summary>
        /// Cancelling the token ends the await. Unity's scene operation itself cannot be cancelled
        /// and keeps loading.
        /// </summary>
        public static async UniTask LoadSceneAsync(string sceneName, LoadSceneMode mode, CancellationToken cancellationToken = default)
        {
            await SceneManager.LoadSceneAsync(sceneName, mode).ToUniTask(cancellationToken: cancellationToken);
        }
    }
}
