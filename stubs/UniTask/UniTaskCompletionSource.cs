// Stand-in for UniTask's completion sources: a UniTask completed by hand.
namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly Promise promise = new Promise();

        public UniTask Task => new UniTask(promise);
        /// <summary>
        /// Only a result can be set, unlike UniTask's source, which also has TrySetException and
        /// TrySetCanceled.
        /// </summary>
        public bool TrySetResult() => promise.TrySetResult();
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly Promise<T> promise = new Promise<T>();

        public UniTask<T> Task => new UniTask<T>(promise);
        public bool TrySetResult(T result) => promise.TrySetResult(result);
    }
}
